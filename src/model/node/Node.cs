using System.Collections.Generic;
using System.Threading.Tasks;
using com.sap.nw.nwbc.model.runtime;

namespace com.sap.nw.nwbc.model.node
{
    /// <summary>
    /// A node of the navigation tree. Its children are given through Children; a subclass that
    /// loads them later overrides GetChildren.
    /// </summary>
    public class Node
    {
        public LsapiNavMode NavigationMode { get; set; }

        public bool IsHidden { get; set; }

        public bool IsRarelyUsed { get; set; }

        /// <summary>
        /// May be null, and may hold null entries.
        /// </summary>
        public IList<Node> Children { get; set; }

        public virtual Task<IList<Node>> GetChildren()
        {
            return Task.FromResult(Children);
        }
    }
}

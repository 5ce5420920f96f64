using System;
using System.Collections.Generic;

namespace com.sap.nw.nwbc.util
{
    /// <summary>
    /// Runs the first case whose type the switched object has, e.g.
    /// new TypeSwitch().Case&lt;int&gt;(i =&gt; ...).Case&lt;string&gt;(s =&gt; ...).Switch(value).
    /// </summary>
    public class TypeSwitch
    {
        private readonly List<KeyValuePair<Type, Action<object>>> _cases = new List<KeyValuePair<Type, Action<object>>>();

        public TypeSwitch Case<T>(Action<T> action)
        {
            _cases.Add(new KeyValuePair<Type, Action<object>>(typeof(T), x => action((T)x)));
            return this;
        }

        /// <summary>
        /// A null object or one that fits no case runs nothing.
        /// </summary>
        public void Switch(object value)
        {
            foreach (var entry in _cases)
            {
                if (entry.Key.IsInstanceOfType(value))
                {
                    entry.Value(value);
                    return;
                }
            }
        }
    }
}

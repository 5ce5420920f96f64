using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace com.sap.nw.nwbc.util.trace
{
    public static class Scope
    {
        /// <summary>
        /// Name ("Type.Method") of the method framesToSkip frames above the caller: 0 names the
        /// caller itself, 1 the method that called it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Current(int framesToSkip)
        {
            // Frame 0 is this method, so the caller is frame 1.
            var method = new StackFrame(framesToSkip + 1).GetMethod();
            if (method == null)
            {
                return "<unknown>";
            }
            return (method.DeclaringType == null ? "" : method.DeclaringType.Name + ".") + method.Name;
        }
    }
}

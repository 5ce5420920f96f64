using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace com.sap.nw.nwbc.util.trace
{
    /// <summary>
    /// Traces entering a scope when created and leaving it, with the time taken, when disposed:
    /// using(new Footprint(null, "id=", id)) { ... }. A null name stands for the calling method.
    /// </summary>
    public sealed class Footprint : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Footprint()
        {
            _name = Scope.Current(1);
            Log.Verbose("-> ", _name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Footprint(string name, params object[] details)
        {
            _name = name ?? Scope.Current(1);
            Log.Verbose("-> ", _name, " ", string.Concat(details ?? new object[0]));
        }

        public void Dispose()
        {
            Log.Verbose("<- ", _name, " (", _watch.ElapsedMilliseconds, " ms)");
        }
    }
}

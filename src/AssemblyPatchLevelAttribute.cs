/*
 * Assembly-level attribute holding one patch-level string, readable through PatchLevel once
 * constructed.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class AssemblyPatchLevelAttribute : Attribute
{
    public AssemblyPatchLevelAttribute(string patchLevel)
    {
        PatchLevel = patchLevel;
    }

    public string PatchLevel { get; }
}

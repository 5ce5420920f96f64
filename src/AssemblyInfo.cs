using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;
[assembly: AssemblyPatchLevel("8991b1c - [XN-11557] Table session crash")]

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(true)]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("8104.2607.6068.11593")]

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UiUtil.Tests")]

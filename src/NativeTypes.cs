using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

/// <summary>
/// Four bytes holding a GC handle as an int; the handle's target is read and set through
/// Module1.GetHandleMessage and SetHandleMessage.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct HandleSlot
{
}

/// <summary>
/// The field code's picker information; its first 4 bytes take the picked link's handle.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct fieldPickerInfo
{
}

/// <summary>
/// The native types below are only passed by pointer to the host and the C runtime, which own
/// their layout.
/// </summary>
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct textpdm_item
{
}

[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct ditem_pulldownmenuitem
{
}

[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct ditem_pulldownmenu
{
}

[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct DgnFile
{
}

[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct _EXCEPTION_POINTERS
{
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initialized
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// The module's load state; its first 4 bytes are the HandleSlot that holds the message of the
    /// stage being run.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct LanguageSupport
    {
    }

    internal class Progress
    {
        internal enum State
        {
            Starting
        }
    }

    /// <summary>
    /// Names this module, so that its method tokens can be resolved.
    /// </summary>
    internal class ThisModule
    {
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this attribute; the compiler and the runtime use it by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

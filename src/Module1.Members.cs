using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.DesignLinks;

internal partial class Module1
{
    private static TargetPickerState m_pickerState;

    [FixedAddressValueType]
    internal static bool ProcessExitListInitialized;

    [FixedAddressValueType]
    internal static bool NativeInitialized;

    [FixedAddressValueType]
    internal static bool NativeStartedByModule;

    [FixedAddressValueType]
    internal static int ModuleUsers;

    [FixedAddressValueType]
    internal static uint __exit_list_size;

    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_m;

    [FixedAddressValueType]
    internal static unsafe void** __onexitend_m;

    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;

    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static uint __native_vcclrit_reason = uint.MaxValue;

    /// <summary>
    /// The module start: runs once when the host loads the assembly.
    /// </summary>
    [ModuleInitializer]
    internal static unsafe void StartModule()
    {
        CrtImplementationDetails.LanguageSupport state;
        CrtImplementationDetails.LanguageSupport* languageSupport = CreateModule(&state);
        try
        {
            InitializeCppModule(languageSupport);
        }
        finally
        {
            FreeModuleHandle(languageSupport);
        }
    }

    /// <summary>
    /// The stages of the start, each setting the message that a failure reports.
    /// </summary>
    internal static unsafe void InitializeStages(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        FailAppDomainInit(languageSupport);
        // The app-domain state starts anew, as on the first load.
        ResetExitRegistration();
        ResetExitFlag();
        ResetInitialized();
        ResetRegisterProgress();
        ResetInitProgress();
        ResetExitProgress();
        ResetUnloadProgress();
        _initatexit_app_domain();
        RegisterUnloadEvents(languageSupport);
        ExitRegistered = 1;
        IsLoaded = true;
    }

    /// <summary>
    /// The process-wide set-up: the process exit list, then the native part; RunExitCallbacks
    /// undoes both.
    /// </summary>
    internal static void InitializeProcess()
    {
        if (!NeedsProcessInitialization())
        {
            return;
        }
        if (HasProcessExitList() && !ProcessExitListInitialized)
        {
            _initatexit_m();
            ProcessExitListInitialized = true;
        }
        if (HasNative() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            __native_startup_state = __enative_startup_state.__initialized;
            NativeInitialized = true;
            NativeStartedByModule = true;
        }
    }

    /// <summary>
    /// The module has a process exit list.
    /// </summary>
    internal static bool HasProcessExitList()
    {
        return true;
    }

    /// <summary>
    /// The module has native code, whose C runtime is ended by _cexit.
    /// </summary>
    internal static bool HasNative()
    {
        return true;
    }

    internal static unsafe void UninitializeProcess()
    {
        RunExitCallbacks(null);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref __onexitbegin_m, ref __onexitend_m);
    }

    /// <summary>
    /// Calls the list's entries from the last to the first, skipping cleared ones, then frees the
    /// list and releases the cookie reference that made it.
    /// </summary>
    private static unsafe void RunExitList(ref void** begin, ref void** end)
    {
        if (begin == null)
        {
            return;
        }
        void** first = (void**)_decode_pointer(begin);
        for (void** entry = (void**)_decode_pointer(end) - 1; entry >= first; entry--)
        {
            if (*entry != _encoded_null())
            {
                ((delegate*<void>)_decode_pointer(*entry))();
            }
        }
        Marshal.FreeHGlobal((IntPtr)first);
        begin = null;
        end = null;
        DecrementInitDepth();
    }

    internal static object GetCookieTarget()
    {
        object handle = GetCookieObject();
        return null == handle ? null : ((GCHandle)handle).Target;
    }

    internal static unsafe void SetCookieObject(object o)
    {
        ModuleCookie = GCHandle.ToIntPtr(GCHandle.Alloc(o)).ToPointer();
    }

    internal static unsafe void FreeCookieObject()
    {
        ((GCHandle)GetCookieObject()).Free();
        ModuleCookie = null;
    }

    /// <summary>
    /// The module's one picker state; with create it is made on first use.
    /// </summary>
    internal static TargetPickerState GetPickerState(bool create)
    {
        if (create && null == m_pickerState)
        {
            m_pickerState = new TargetPickerState();
        }
        return m_pickerState;
    }

    internal static ILinkTree CreateLinkTree(IList<ILinkTreeNode> nodeList)
    {
        return new LinkTree(nodeList);
    }

    internal static unsafe void CopyPointerRange(WpHTMLPointerRange* target, WpHTMLPointerRange* source)
    {
        *(long*)target = *(long*)source;
    }

    internal static unsafe void ClearPointerRange(WpHTMLPointerRange* target)
    {
        *(long*)target = 0;
    }
}

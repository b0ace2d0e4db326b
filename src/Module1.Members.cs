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
    internal static bool cd;

    [FixedAddressValueType]
    internal static bool cf;

    [FixedAddressValueType]
    internal static bool cj;

    [FixedAddressValueType]
    internal static int cg;

    [FixedAddressValueType]
    internal static uint cn;

    [FixedAddressValueType]
    internal static unsafe void** co;

    [FixedAddressValueType]
    internal static unsafe void** cp;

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
        b.LanguageSupport languageSupport;
        b.LanguageSupport* t = CreateModule(&languageSupport);
        try
        {
            InitializeCppModule(t);
        }
        finally
        {
            FreeModuleHandle(t);
        }
    }

    /// <summary>
    /// The stages of the start, each setting the message that a failure reports.
    /// </summary>
    internal static unsafe void dr(b.LanguageSupport* t)
    {
        FailAppDomainInit(t);
        // The app-domain state starts anew, as on the first load.
        ResetExitRegistration();
        ResetExitFlag();
        ResetInitialized();
        ResetRegisterProgress();
        ResetInitProgress();
        ResetExitProgress();
        ResetUnloadProgress();
        _initatexit_app_domain();
        RegisterUnloadEvents(t);
        ExitRegistered = 1;
        IsLoaded = true;
    }

    /// <summary>
    /// The process-wide set-up: the process exit list, then the native part; RunExitCallbacks
    /// undoes both.
    /// </summary>
    internal static void dc()
    {
        if (!ShouldRunCleanup())
        {
            return;
        }
        if (cz() && !cd)
        {
            _initatexit_m();
            cd = true;
        }
        if (da() && !cf && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            __native_startup_state = __enative_startup_state.__initialized;
            cf = true;
            cj = true;
        }
    }

    /// <summary>
    /// The module has a process exit list.
    /// </summary>
    internal static bool cz()
    {
        return true;
    }

    /// <summary>
    /// The module has native code, whose C runtime is ended by _cexit.
    /// </summary>
    internal static bool da()
    {
        return true;
    }

    internal static unsafe void du()
    {
        RunExitCallbacks(null);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref co, ref cp);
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

    internal static object eg()
    {
        object handle = GetCookieObject();
        return null == handle ? null : ((GCHandle)handle).Target;
    }

    internal static unsafe void ef(object o)
    {
        ModuleCookie = GCHandle.ToIntPtr(GCHandle.Alloc(o)).ToPointer();
    }

    internal static unsafe void eh()
    {
        ((GCHandle)GetCookieObject()).Free();
        ModuleCookie = null;
    }

    /// <summary>
    /// The module's one picker state; with create it is made on first use.
    /// </summary>
    internal static TargetPickerState cu(bool create)
    {
        if (create && null == m_pickerState)
        {
            m_pickerState = new TargetPickerState();
        }
        return m_pickerState;
    }

    internal static ILinkTree cw(IList<ILinkTreeNode> nodeList)
    {
        return new LinkTree(nodeList);
    }

    internal static unsafe void ey(WpHTMLPointerRange* target, WpHTMLPointerRange* source)
    {
        *(long*)target = *(long*)source;
    }

    internal static unsafe void fa(WpHTMLPointerRange* target)
    {
        *(long*)target = 0;
    }
}

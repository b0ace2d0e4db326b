/*
 * Gathers the add-in's bindings to host.dll, MSVCR80.dll and kernel32, helpers that turn a picked
 * link-tree node into an ILink, and the load and unload bookkeeping of a mixed native and managed
 * module. Loading runs through InitializeCppModule, which raises ModuleUsers and keeps a failure
 * message in a GCHandle slot so an exception is reported with the text of the last stage that set
 * it. Unloading runs through OnAppDomainUnload or HandleUnloadException, and each calls
 * UninitializeProcess only when the user count reaches zero. The FixedAddressValueType statics at
 * the end hold the shared progress flags, exit-list pointers, cookie and nesting depth.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Bentley;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.DesignLinks;

internal partial class Module1
{
    /// <summary>
    /// These three bind the runtime's pointer-encoding entry points; the exit-list heads set up by
    /// _initatexit_m and _initatexit_app_domain are stored in the form returned by _encode_pointer.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "_decode_pointer", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* pointer);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "_encode_pointer", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* _encode_pointer(void* pointer);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "_encoded_null", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// Destroys a NativeValue by zeroing its four bytes; no memory is released.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static unsafe void DestructNative(NativeValue* target)
    {
        *(int*)target = 0;
    }

    /// <summary>
    /// Copies the four bytes of source over target and hands back target.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static unsafe NativeValue* AssignNative(NativeValue* target, NativeValue* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void* Allocate(uint p0);

    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int mdlResource_loadFromStringList(sbyte* p0, uint p1,
        uint p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    public static extern unsafe int mdlDialog_textPDMItemGetInfo(textpdm_item* p0, ditem_pulldownmenuitem* p1);

    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe sbyte* MSWCharToChar(sbyte* p0, char* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe int wordlib_addMenuItem(ditem_pulldownmenuitem* p0, ditem_pulldownmenu* p1,
        sbyte* p2, sbyte* p3, int p4, int p5, uint p6);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe int wordlib_addMenuItem(ditem_pulldownmenu* p0, sbyte* p1, sbyte* p2, int p3, int p4,
        uint p5, void* p6);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    public static extern unsafe void delete(void* p0);

    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe DgnFile* mdlDgnFileObj_getMasterFile();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe void* _getFiberPtrId();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true,
        PreserveSig = true, SetLastError = true)]
    public static extern void _amsg_exit(int p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void __security_init_cookie();

    /// <summary>
    /// Unlike the Cdecl bindings around it, this binding uses StdCall; the argument is a delay in
    /// milliseconds.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// Wraps message and innerException in an InvalidOperationException and throws it, so a call
    /// here never returns normally.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ReportError(string message, Exception innerException)
    {
        throw new InvalidOperationException(message, innerException);
    }

    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void ReportMessage(string p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("host.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    public static extern void Finish();

    /// <summary>
    /// Throws an AggregateException holding whichever of original and next are non-null, in that
    /// order. Example: original null and next set gives one inner exception; both null gives an
    /// empty aggregate.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ChainException(Exception original, Exception next)
    {
        throw new AggregateException(Array.FindAll(new[] { original, next }, e => e != null));
    }

    /// <summary>
    /// The same handler is attached to both DomainUnload and ProcessExit, so it can be raised
    /// twice; OnAppDomainUnload relies on AppExitRaised to act on only the first.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void SubscribeUnload(EventHandler handler)
    {
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, PreserveSig = true,
        SetLastError = true)]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Only an ILinkTreeLeaf carries a link; a null node or any node that is not a leaf yields null
    /// rather than throwing.
    /// </summary>
    internal static ILink GetLinkFromNode(ILinkTreeNode node)
    {
        if (null == node)
        {
            return null;
        }
        var leaf = node as ILinkTreeLeaf;
        if (null == leaf)
        {
            return null;
        }
        return leaf.GetLink();
    }

    /// <summary>
    /// Turns the picker's current selection into a link handle. When selectedNodesOut holds exactly
    /// one leaf with a link, it allocates a GCHandle to that link, writes the handle's integer
    /// value into the first four bytes of fieldPickerInfo and returns 0. With no picker state or no
    /// list it also returns 0, but writes nothing.
    /// </summary>
    internal static unsafe int GetPickedLinkHandle(fieldPickerInfo* fieldPickerInfo)
    {
        TargetPickerState pickerState = GetPickerState(false);
        if (null != pickerState)
        {
            ArrayList arrayList = pickerState.selectedNodesOut;
            if (null != arrayList)
            {
                // Example: three selected nodes give Count 3, which is not 1, so 32768 comes back
                // and fieldPickerInfo is left unchanged; an empty list does the same.
                if (1 != arrayList.Count)
                {
                    return 32768;
                }
                // An entry that is not an ILinkTreeNode, or a node that GetLinkFromNode maps to
                // null, also returns 32768.
                ILinkTreeNode linkTreeNode = pickerState.selectedNodesOut[0] as ILinkTreeNode;
                if (null == linkTreeNode)
                {
                    return 32768;
                }
                ILink link = GetLinkFromNode(linkTreeNode);
                if (null == link)
                {
                    return 32768;
                }


                *(int*)fieldPickerInfo = (int)GCHandle.ToIntPtr(GCHandle.Alloc(link)).ToPointer();
                // The handle is not freed in this method, so responsibility for it passes with the
                // value written to fieldPickerInfo.
                return 0;
            }
        }
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainRunning()
    {
        // Only a dllmain reason of 1 or 0 (attach or detach) counts as running: not uint.MaxValue
        // (no call active), nor any other reason, nor a vcclrit reason other than uint.MaxValue.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return false;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return false;
        }
        if (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u)
        {
            return false;
        }
        // Example: dllmain reason 1 with vcclrit reason uint.MaxValue passes all three checks and
        // reaches this return.
        return true;
    }

    /// <summary>
    /// Always returns 0, whatever cookie points to.
    /// </summary>
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsProcessInitialization()
    {
        // Set-up is needed while the process exit list is not made, or while the native part has not
        // been initialized and native startup has not begun.
        if ((HasProcessExitList() && !ProcessExitListInitialized) || (HasNative() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            // Example: with a process exit list present but ProcessExitListInitialized false, the
            // first clause alone makes this true, whatever the native state.
            return true;
        }
        return false;
    }


    /// <summary>
    /// This and the following reset helpers each return one piece of shared load state to its
    /// start: ExitRegistered and AppExitRaised to 0, IsLoaded to false, and the four Progress
    /// fields to Starting.
    /// </summary>
    internal static void ResetExitRegistration()
    {
        ExitRegistered = 0;
    }

    /// <summary>
    /// Clearing AppExitRaised lets OnAppDomainUnload run the exit callback again on a later unload
    /// event.
    /// </summary>
    internal static void ResetExitFlag()
    {
        AppExitRaised = 0;
    }

    internal static void ResetInitialized()
    {
        IsLoaded = false;
    }

    internal static void ResetRegisterProgress()
    {
        RegisterProgress = CrtImplementationDetails.Progress.State.Starting;
    }

    internal static void ResetInitProgress()
    {
        InitProgress = CrtImplementationDetails.Progress.State.Starting;
    }

    internal static void ResetExitProgress()
    {
        ExitProgress = CrtImplementationDetails.Progress.State.Starting;
    }

    internal static void ResetUnloadProgress()
    {
        UnloadProgress = CrtImplementationDetails.Progress.State.Starting;
    }

    /// <summary>
    /// The failure text is stored before InitializeProcess is called, so if that call throws,
    /// GetHandleMessage on the same slot returns this text.
    /// </summary>
    internal static unsafe void FailAppDomainInit(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        SetHandleMessage((HandleSlot*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeProcess();
    }


    /// <summary>
    /// Sets the registration failure text first, then hooks OnAppDomainUnload to both DomainUnload
    /// and ProcessExit through SubscribeUnload.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        SetHandleMessage((HandleSlot*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        SubscribeUnload(OnAppDomainUnload);
    }

    /// <summary>
    /// Runs the app exit callback directly, without checking or changing AppExitRaised,
    /// ExitRegistered or ModuleUsers.
    /// </summary>
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Flags are cleared after the exit callback so a repeated call skips _cexit; startup state
    /// returns to uninitialized only when NativeStartedByModule was set.
    /// </summary>
    internal static unsafe int RunExitCallbacks(void* cookie)
    {
        _exit_callback();
        ProcessExitListInitialized = false;
        if (NativeStartedByModule)
        {
            // _cexit runs only when NativeStartedByModule is set, so native startup that this
            // module did not begin is left in place.
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            NativeStartedByModule = false;
        }
        // NativeInitialized is cleared on both paths, whether or not _cexit ran.
        NativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Acts only when ExitRegistered is nonzero. Interlocked.Exchange sets AppExitRaised to 1 and
    /// passes only the caller that saw 0, so when both DomainUnload and ProcessExit fire, the
    /// second finds 1 and does nothing.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        if (ExitRegistered != 0)
        {
            if (Interlocked.Exchange(ref AppExitRaised, 1) == 0)
            {
                // The count is read before the callback runs, so UninitializeProcess runs only for the last user of
                // the module, once its callback is done.
                bool lastUser = Interlocked.Decrement(ref ModuleUsers) == 0;
                _app_exit_callback();
                if (lastUser)
                {
                    UninitializeProcess();
                }
            }
        }
    }

    /// <summary>
    /// Cleanup for a failed load: it lowers ModuleUsers, runs the app exit callback and
    /// uninitializes if this was the last user. If the cleanup succeeds it returns normally. If it
    /// throws, the cleanup exception is joined with innerException in an AggregateException, so the
    /// first cause is kept; a null innerException leaves only the cleanup exception.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void HandleUnloadException(CrtImplementationDetails.LanguageSupport* languageSupport, Exception innerException)
    {
        try
        {
            bool lastUser = Interlocked.Decrement(ref ModuleUsers) == 0;
            RunAppExitCallback();
            if (lastUser)
            {
                UninitializeProcess();
            }
        }
        catch (Exception unwindException)
        {
            ChainException(innerException, unwindException);
        }
        catch
        {
            ChainException(innerException, null);
        }
    }

    /// <summary>
    /// Loading entry point: raises ModuleUsers, then runs InitializeStages. On failure it first
    /// undoes the raised count through HandleUnloadException. It then throws an
    /// InvalidOperationException carrying whatever message the handle slot holds at that moment. If
    /// the cleanup itself throws, that AggregateException propagates instead and ReportError is not
    /// reached.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void InitializeCppModule(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        bool countRaised = false;
        // Prepares the handlers of the following try ahead of time as a constrained execution
        // region.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Default text; later stages may overwrite the slot, and whichever text is present
            // when an exception arrives is the one reported.
            SetHandleMessage((HandleSlot*)languageSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in a finally block so it cannot be cut off by an asynchronous
            // abort, and countRaised records whether it took place.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ModuleUsers);
                countRaised = true;
            }
            InitializeStages(languageSupport);
        }
        catch (Exception innerException)
        {
            // The exit callback is undone only if the count was raised, keeping ModuleUsers balanced.
            if (countRaised)
            {
                HandleUnloadException(languageSupport, innerException);
            }
            ReportError(GetHandleMessage((HandleSlot*)languageSupport), innerException);
        }
        catch
        {
            if (countRaised)
            {
                HandleUnloadException(languageSupport, null);
            }
            ReportError(GetHandleMessage((HandleSlot*)languageSupport), null);
        }
    }

    /// <summary>
    /// Allocates an empty GCHandle into the first four bytes of languageSupport and returns the
    /// same pointer. It must come before SetHandleMessage or GetHandleMessage on that slot, and
    /// FreeModuleHandle releases it.
    /// </summary>
    internal static unsafe CrtImplementationDetails.LanguageSupport* CreateModule(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        AllocateHandleSlot((HandleSlot*)languageSupport);

        return languageSupport;
    }

    internal static unsafe void FreeModuleHandle(CrtImplementationDetails.LanguageSupport* languageSupport)
    {
        FreeHandleSlot((HandleSlot*)languageSupport);
    }

    /// <summary>
    /// Stores a new GCHandle with a null target in the slot as a 32-bit integer; the handle stays
    /// allocated until FreeHandleSlot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe HandleSlot* AllocateHandleSlot(HandleSlot* slot)
    {
        IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(int*)slot = (int)ptr.ToPointer();
        return slot;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the slot's integer, frees it and zeroes the slot. A second call
    /// finds 0, and converting IntPtr.Zero to a GCHandle throws InvalidOperationException.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeHandleSlot(HandleSlot* slot)
    {
        IntPtr nativeInt = new IntPtr(*(int*)slot);

        var handle = (GCHandle)nativeInt;
        handle.Free();
        *(int*)slot = 0;
    }

    /// <summary>
    /// Changes the target of the existing handle instead of allocating a new one, so each call
    /// replaces the previous message; the slot is returned unchanged.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe HandleSlot* SetHandleMessage(HandleSlot* slot, string message)
    {
        IntPtr nativeInt = new IntPtr(*(int*)slot);

        var handle = (GCHandle)nativeInt;
        handle.Target = message;
        return slot;
    }

    /// <summary>
    /// Returns the handle's current target as a string, which is null until SetHandleMessage has
    /// stored text.
    /// </summary>
    internal static unsafe string GetHandleMessage(HandleSlot* slot)
    {
        IntPtr nativeInt = new IntPtr(*(int*)slot);

        var handle = (GCHandle)nativeInt;
        return (string)handle.Target;
    }

    /// <summary>
    /// Turns a non-null ModuleCookie back into its GCHandle and returns it boxed; with no cookie
    /// the result is null.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ValueType GetCookieObject()
    {
        if (ModuleCookie != null)
        {
            return GCHandle.FromIntPtr((IntPtr)ModuleCookie);
        }
        return null;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasCookieObject()
    {
        if (GetCookieTarget() == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates and stores a fresh cookie object only when none exists, resetting InitDepth to 0
    /// first, and every call then adds one. Example: the first call goes from 0 to 1, and a second
    /// call finds the cookie and makes it 2.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void EnsureCookie()
    {
        if (!HasCookieObject())
        {
            object o = new object();
            ModuleCookie = null;
            SetCookieObject(o);
            InitDepth = 0;
        }
        InitDepth++;
    }

    /// <summary>
    /// A false result means no cookie could be made, and the exit-list set-up methods below then
    /// allocate nothing.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnsureCookie()
    {
        EnsureCookie();
        return HasCookieObject();
    }

    [DebuggerStepThrough]
    internal static void DecrementInitDepth()
    {
        // Each EnsureCookie must be matched by one call here; FreeCookieObject runs when the depth returns to 0.
        InitDepth--;
        if (InitDepth == 0)
        {
            FreeCookieObject();
        }
    }

    /// <summary>
    /// Sets up the module exit list. With a cookie it allocates 128 bytes of unmanaged memory,
    /// stores the encoded pointer as both begin and end so the list starts empty, and records a
    /// capacity of 32 entries (128 / 32 = 4 bytes each). It then returns 1; without a cookie it
    /// returns 0.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (TryEnsureCookie())
        {
            __onexitbegin_m = (void**)_encode_pointer((void*)Marshal.AllocHGlobal(128));
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same set-up as _initatexit_m for the app-domain exit list, except it returns 1 even when no
    /// cookie exists and nothing was allocated.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (TryEnsureCookie())
        {
            __onexitbegin_app_domain = (void**)_encode_pointer((void*)Marshal.AllocHGlobal(128));
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Gets the module that defines ThisModule, whose metadata ResolveFunctionPointer uses.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Reads the pointer value as a metadata method token of this module, resolves it to a method
    /// handle and returns that method's native entry point as a function pointer.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        IntPtr ptr = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();

        return (delegate*<void*>)ptr.ToPointer();
    }

    /// <summary>
    /// Stays 0 until the first unload event claims it through Interlocked.Exchange; ResetExitFlag
    /// sets it back.
    /// </summary>
    [FixedAddressValueType]
    internal static int AppExitRaised;


    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State UnloadProgress;

    [FixedAddressValueType]
    internal static bool IsLoaded;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State InitProgress;

    /// <summary>
    /// Must be nonzero for OnAppDomainUnload to do anything; ResetExitRegistration clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int ExitRegistered;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State RegisterProgress;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State ExitProgress;

    /// <summary>
    /// Capacity, in entries, of the app-domain exit list; _initatexit_app_domain sets it to 32.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Set at start-up to the same encoded pointer as the end field below, which marks the list as
    /// empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value of the cookie object; GetCookieObject turns it back into a handle when it
    /// is non-null.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* ModuleCookie;

    /// <summary>
    /// Counts nested EnsureCookie calls; DecrementInitDepth frees the cookie when the count returns
    /// to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int InitDepth;
}

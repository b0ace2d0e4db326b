/*
 * Checks that loading the assembly ran Module1's start, that unloading runs the exit lists and
 * undoes the process-wide part, and that a failing stage reports its message and cause. All facts
 * share Module1's static state and the s_calls list, so parallel runs are disabled. The unload
 * fact starts the module again so that later facts find it loaded.
 */
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleTests
{
    private static readonly List<string> s_calls = new List<string>();

    private static void First() => s_calls.Add("first");

    private static void Last() => s_calls.Add("last");

    [Fact]
    public void LoadingTheAssemblyRanTheStart()
    {
        Assert.True(Module1.IsLoaded);
        Assert.Equal(1, Module1.ExitRegistered);
        // The start counted one user and set up both exit lists, the process flags and the cookie
        // object.
        Assert.Equal(1, Module1.ModuleUsers);
        Assert.True(Module1.__onexitbegin_app_domain != null && Module1.__onexitbegin_m != null);
        Assert.True(Module1.ProcessExitListInitialized && Module1.NativeInitialized && Module1.NativeStartedByModule);
        Assert.NotNull(Module1.GetCookieTarget());
        // No DllMain call is active once the start has run; during attach it is.
        Assert.False(Module1.IsDllMainRunning());
        // The reason is put back before asserting, so a failed check cannot leave it set for other
        // facts.
        Module1.__native_dllmain_reason = 1;
        bool duringAttach = Module1.IsDllMainRunning();
        Module1.__native_dllmain_reason = uint.MaxValue;
        Assert.True(duringAttach);
        // The private field behind AppDomain.ProcessExit is read to see that OnAppDomainUnload was
        // subscribed.
        var processExit = (Delegate)typeof(AppDomain).GetField("ProcessExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
        Assert.Contains(processExit.GetInvocationList(), d => d.Method.Name == nameof(Module1.OnAppDomainUnload));
    }

    [Fact]
    public void UnloadRunsTheExitListsOnceThenEndsTheProcessPart()
    {
        Assert.True(Module1.__onexitbegin_app_domain != null);
        // Three entries go into the app-domain list: First, Last and a cleared slot, with the
        // encoded end just past them. RunExitList walks from the end back to the start and skips
        // the cleared slot, so Last runs before First. This relies on the list having room for
        // three entries.
        void** list = (void**)Module1._decode_pointer(Module1.__onexitbegin_app_domain);
        list[0] = Module1._encode_pointer((delegate*<void>)&First);
        list[1] = Module1._encode_pointer((delegate*<void>)&Last);
        list[2] = Module1._encoded_null();
        Module1.__onexitend_app_domain = (void**)Module1._encode_pointer(list + 3);

        Module1.OnAppDomainUnload(null, EventArgs.Empty);
        // The second unload finds the lists already freed, so nothing runs twice.
        Module1.OnAppDomainUnload(null, EventArgs.Empty);

        Assert.Equal(new[] { "last", "first" }, s_calls);
        Assert.True(Module1.__onexitbegin_app_domain == null && Module1.__onexitbegin_m == null);
        // The process part is undone: its flags are cleared, the native state is uninitialized and
        // the cookie handle is freed.
        Assert.False(Module1.ProcessExitListInitialized || Module1.NativeInitialized || Module1.NativeStartedByModule);
        Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
        Assert.Null(Module1.GetCookieTarget());

        // The host may load the module again.
        Module1.StartModule();
        // Starting again rebuilds the lists and flags that the other facts rely on.
        Assert.True(Module1.IsLoaded && Module1.ProcessExitListInitialized && Module1.__onexitbegin_app_domain != null);
        Assert.Equal(0, Module1.AppExitRaised);
    }

    [Fact]
    public void AFailingStageIsReportedWithItsMessageAndCause()
    {
        // A shadow copy of the add-in lacks the C runtime beside it, so loading it fails in the process-wide stage.
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ShadowCopyFiles = "true" };
        AppDomain domain = AppDomain.CreateDomain("shadow", null, setup);
        try
        {
            // Running ClearSelection in the new domain first initializes the type there. The
            // failed load surfaces as a TypeInitializationException whose inner exception carries
            // the stage message, with DllNotFoundException as its cause.
            var load = Assert.Throws<TypeInitializationException>(() => domain.DoCallBack(DesignLinkPickerManager.ClearSelection));
            var error = Assert.IsType<InvalidOperationException>(load.InnerException);
            Assert.Equal("The C++ module failed to load while attempting to initialize the default appdomain.\n", error.Message);
            Assert.IsType<DllNotFoundException>(error.InnerException);
        }
        finally
        {
            // The domain is unloaded even when an assertion fails.
            AppDomain.Unload(domain);
        }
    }
}

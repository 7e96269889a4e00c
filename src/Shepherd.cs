/*
 * Connects a native host to a WPF user interface. The static constructor registers each handler
 * under a "Shepherd." name through MarkMain.RegisterResponse, and the delegate type chosen for
 * each one fixes how the native side calls it. Handlers that take a data pointer read a struct in
 * place, so the struct layouts below must match what the native caller writes. Splash-screen
 * progress rests on two counters that the prerequisite handlers and CloseSplashScreen share.
 * AddWatcher writes a handle into its argument struct, and the native side passes that handle back
 * as _Item in later SetWatcher calls.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Luke;
using Luke.Controls;
using Luke.Utils;
using Matthew;
using Matthew.Core;
using Microsoft.Win32;

namespace Mark
{
    public static partial class Shepherd
    {
        /// <summary>
        /// Progress is shown as _CompletedPrerequisite divided by _RequiredPrerequisite. For
        /// example, 3 required and 2 completed gives 0.666.
        /// </summary>
        private static int _RequiredPrerequisite;
        private static int _CompletedPrerequisite;
        
        /// <summary>
        /// The arg parameter is not read. The method returns 0 once LukeMain.Run returns.
        /// </summary>
        public static int StartShepherd(string arg)
        {
            LukeMain.Run();

            return 0;
        }

        /// <summary>
        /// Native code writes this struct and passes a pointer to it: three pointers, then three
        /// one-byte flags. _Item is an output that AddWatcher fills in.
        /// </summary>
        public struct AddWatcherArgs
        {
            public IntPtr _Item;
            public IntPtr _Group;
            public IntPtr _Label;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean _IsInteger;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean _IsMemory;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean _IsTime;
        }
        /// <summary>
        /// A single one-byte flag. It is nonzero while the engine is locked.
        /// </summary>
        public struct ChangedLockedArgs
        {
            [MarshalAs(UnmanagedType.U1)]
            public Boolean _BeingLocked;
        }
        /// <summary>
        /// The callee gets a reference to a one-byte boolean rather than a copy of its value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_BooleanOutArg([MarshalAs(UnmanagedType.U1)] ref Boolean value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_DataArg(IntPtr ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_LaunchTick();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_NoArg();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate Boolean Fn_ShowLauncher();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_StringArg([MarshalAs(UnmanagedType.LPStr)] string value);
        /// <summary>
        /// _Item is a handle that AddWatcher produced. _Data points to an Int64 or an ANSI string,
        /// depending on which handler receives the struct.
        /// </summary>
        public struct SetWatcherArgs
        {
            public IntPtr _Item;
            public IntPtr _Data;
        }

        /// <summary>
        /// The runtime runs this once, before the first use of any Shepherd member, so none of
        /// these names is registered until the class is first touched.
        /// </summary>
        static Shepherd()
        {
            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.Launch", Launch);

            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.ConnectWebView", ConnectWebView);

            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.ConnectInterop", ConnectInterop);

            MarkMain.RegisterResponse<Fn_NoArg>("Shepherd.Close", Close);

            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.ChangedLocked", ChangedLocked);

            // -- Splash Screen.
            MarkMain.RegisterResponse<Fn_NoArg>("Shepherd.ShowSplashScreen", ShowSplashScreen);
            // Each call moves one of the two counters and redraws the progress immediately.
            MarkMain.RegisterResponse<Fn_NoArg>("Shepherd.AddPrerequisite", AddPrerequisite);
            MarkMain.RegisterResponse<Fn_NoArg>("Shepherd.CompletePrerequisite", CompletePrerequisite);
            MarkMain.RegisterResponse<Fn_StringArg>("Shepherd.LoadingHint", LoadingHint);
            MarkMain.RegisterResponse<Fn_BooleanOutArg>("Shepherd.CloseSplashScreen", CloseSplashScreen);

            // -- Watcher.
            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.SetWatcherCall", SetWatcherCall);
            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.AddWatcher", AddWatcher);
            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.SetWatcherInteger", SetWatcherInteger);
            MarkMain.RegisterResponse<Fn_DataArg>("Shepherd.SetWatcherString", SetWatcherString);
            MarkMain.RegisterResponse<Fn_NoArg>("Shepherd.UpdateWatcher", UpdateWatcher);
        }

        /// <summary>
        /// The version and branch strings are set before startup initialization. setlaunch is not
        /// read here and goes straight to the startup window.
        /// </summary>
        public static void Launch(IntPtr setlaunch)
        {
            LukeMain.Version = MarkMain.QueryLibraryInfo("VERSION");
            LukeMain.Branch = MarkMain.QueryLibraryInfo("BRANCH");

            MatthewMain.StartupInitialization();
            StartupWindow.ShowStartupWindow(setlaunch);
        }
        public static void ConnectWebView(IntPtr creation)
        {
            NativeWebInterop.Connect(creation);
        }
        public static void ConnectInterop(IntPtr lib)
        {
            NativeStubs<Interop>.Connect(lib);
        }
        /// <summary>
        /// While the engine is locked the main window takes no input.
        /// </summary>
        public static unsafe void ChangedLocked(IntPtr data)
        {
            // The struct is read in place through the native pointer. If no main window exists
            // yet, the lock change is ignored.
            var args = (ChangedLockedArgs*)data.ToPointer();
            if (GabrielWindow.WindowInstance != null)
                GabrielWindow.WindowInstance.IsEnabled = !args->_BeingLocked;
        }
        public static void Close()
        {
            Application.Current.Shutdown();
        }
        /// <summary>
        /// A nested dispatcher frame is pushed, and a Background-priority operation clears Continue
        /// to end it. Work already queued at higher priority therefore runs before the method
        /// returns 0.
        /// </summary>
        public static int Tick(string arg)
        {
            var frame = new DispatcherFrame(exitWhenRequested: true);

            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new DispatcherOperationCallback((dispframe) => {
                    ((DispatcherFrame)dispframe).Continue = false;

                    return(null);
                }),
                frame
            );

            Dispatcher.PushFrame(frame);

            return(0);
        }

        /// <summary>
        /// The division is done in double. With both counters at zero, as right after
        /// CloseSplashScreen resets them, the value passed on is NaN and no exception is thrown.
        /// </summary>
        private static void UpdateProgress()
        {
            SplashScreen.UpdateProgress(
                (double)_CompletedPrerequisite / _RequiredPrerequisite
            );
        }

        public static void ShowSplashScreen()
        {
            // An Application and a main window are created only when they are missing, so a repeat
            // call reuses the existing ones.
            if (Application.Current == null)
                MatthewMain.StartupInitialization();

            if (Application.Current.MainWindow == null)
                Application.Current.MainWindow = GabrielWindow.Construct();

            SplashScreen.Start();
            UpdateProgress();
        }

        public static void AddPrerequisite()
        {
            ++_RequiredPrerequisite;

            UpdateProgress();
        }

        public static void CompletePrerequisite()
        {
            ++_CompletedPrerequisite;

            UpdateProgress();
        }

        /// <summary>
        /// is_editing arrives as a reference to a native one-byte flag and is only read.
        /// </summary>
        public static void CloseSplashScreen(ref Boolean is_editing)
        {
            SplashScreen.Stop();

            // Resetting the counters here gives the next splash-screen session a count that starts
            // again from zero.
            _CompletedPrerequisite = 0;
            _RequiredPrerequisite = 0;

            UpdateProgress();

            if (Application.Current != null)
            {
                // When editing, loading is finished. Otherwise the main window is closed only if
                // it is the GabrielWindow instance.
                if (Application.Current.MainWindow is CoreWindow core)
                {
                    if (is_editing)
                        GabrielWindow.FinishLoading();
                    else if (core == GabrielWindow.WindowInstance)
                        core.Close();
                }

                GC.Collect();
            }
        }

        public static unsafe void AddWatcher(IntPtr data)
        {
            // _Group and _Label are read as ANSI strings.
            var args = (AddWatcherArgs*)data.ToPointer();

            var watcher = WatcherView.AddWatcher(
                Marshal.PtrToStringAnsi(args->_Group),
                Marshal.PtrToStringAnsi(args->_Label),
                args->_IsInteger,
                args->_IsMemory,
                args->_IsTime
            );

            // A normal GCHandle keeps the watcher reachable while native code holds the pointer,
            // which is written back into the caller's struct.
            args->_Item = GCHandle.ToIntPtr(GCHandle.Alloc(watcher));
        }
        public static void SetWatcherCall(IntPtr data)
        {
            // Here data is the native function pointer itself, not a pointer to a struct.
            WatcherWindow.WatcherEnabled = Marshal.GetDelegateForFunctionPointer<WatcherWindow.Fn_WatcherEnabled>(data);
        }
        public static unsafe void SetWatcherInteger(IntPtr data)
        {
            // _Data is read as a 64-bit integer.
            var args = (SetWatcherArgs*)data.ToPointer();

            (GCHandle.FromIntPtr(args->_Item).Target as Watcher).SetInteger(
                *(Int64*)args->_Data.ToPointer()
            );
        }
        public static unsafe void SetWatcherString(IntPtr data)
        {
            // The string is stored through the ValueProperty dependency property rather than
            // through a method on the watcher.
            var args = (SetWatcherArgs*)data.ToPointer();

            (GCHandle.FromIntPtr(args->_Item).Target as Watcher).SetValue(Watcher.ValueProperty,
                Marshal.PtrToStringAnsi(args->_Data)
            );
        }
        public static void UpdateWatcher()
        {
            WatcherView.Update();
        }

        public static void LoadingHint(string hint)
        {
            SplashScreen.SetLoadingHint(hint);
        }

        /// <summary>
        /// Like the other Show methods except ShowWatcher, this ignores args and always returns 0.
        /// </summary>
        public static int ShowModule(string args)
        {
            MatthewMain.ShowModule();

            return(0);
        }
        public static int ShowLog(string args)
        {
            MatthewMain.ShowLog();

            return(0);
        }
        public static int ShowConsole(string args)
        {
            MatthewMain.ShowConsole();

            return(0);
        }
        public static int ShowBake(string args)
        {
            MatthewMain.ShowBake();

            return(0);
        }
        public static int ShowMonitor(string args)
        {
            MatthewMain.ShowMonitor();

            return(0);
        }
        public static int ShowClasses(string args)
        {
            MatthewMain.ShowClasses();

            return(0);
        }
        public static int ShowWatcher(string args)
        {
            // Unlike its siblings, this returns 1 when MatthewMain.ShowWatcher reports true and 0
            // otherwise.
            if (!MatthewMain.ShowWatcher())
                return(0);

            return(1);
        }
    }
}

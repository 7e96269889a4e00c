/*
 * Holds the editor's global state (the engine bridge in Ghost and the synced asset items) and the
 * entry points the engine calls. These create the WPF Application once, focus the main view on
 * mouse presses, open tool windows by title and close them all at shutdown.
 */
using Luke.Controls;
using Matthew.Bindings;
using Matthew.Core;
using Matthew.Resources;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Matthew
{
    public static class MatthewMain
    {
        public static IGhost Ghost;
        public static List<AssetItem> AssetItems { get; private set; } = new List<AssetItem>();

        public static void ResetAssetItems(List<AssetItem> items)
        {
            // Keeps the passed list itself as the new one.
            AssetItems = items;
        }

        public static void StartupInitialization()
        {
            // OnExplicitShutdown keeps the application running when the launcher or splash screen
            // closes; it ends only on an explicit Shutdown.
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        }

        public static void OnMainViewInput(int msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case 0x0201: // WM_LBUTTONDOWN
                case 0x0204: // WM_RBUTTONDOWN
                case 0x0207: // WM_MBUTTONDOWN
                case 0x020B: // WM_XBUTTONDOWN
                    // A press of the left, right, middle or extra mouse button gives the main view
                    // keyboard focus.
                    Ghost.ConnectMainView().SetFocus();
                    break;
            }
        }

        public static void FinalizeShell()
        {
            ToolWindow.CloseAll();
        }

        public static void ShowModule() => ToolWindow.Show<ToolWindow>("Module");
        public static void ShowLog() => ToolWindow.Show<ToolWindow>("Log");
        public static void ShowConsole() => ToolWindow.Show<ToolWindow>("Console");
        public static void ShowBake() => ToolWindow.Show<ToolWindow>("Bake");
        public static void ShowMonitor() => ToolWindow.Show<ToolWindow>("Monitor");
        public static void ShowClasses() => ToolWindow.Show<ToolWindow>("Classes");

        /// <summary>
        /// False when the engine never handed the call that turns its watchers on and off.
        /// </summary>
        public static bool ShowWatcher()
        {
            // WatcherWindow calls WatcherEnabled when it opens and closes, so the window is shown
            // only when the call exists.
            if (WatcherWindow.WatcherEnabled == null)
                return false;
            ToolWindow.Show<WatcherWindow>("Watcher");
            return true;
        }
    }
}

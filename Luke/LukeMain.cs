/*
 * Holds the version and branch text used in window titles, starts the WPF message loop and
 * declares the web view contract.
 */
using System;
using System.Windows;

namespace Luke
{
    public static class LukeMain
    {
        public static string Version;
        public static string Branch;

        public static void Run()
        {
            // Needs an Application to exist already, as MatthewMain.StartupInitialization makes
            // one.
            Application.Current.Run();
        }
    }

    public interface IWebView
    {
        string Url { get; }
        IntPtr ViewId { get; }
        IntPtr ViewHandle { get; }
        void UpdateSize();
        void Navigate(string url);
    }
}

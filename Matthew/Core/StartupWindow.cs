/*
 * Shows the launcher: a text box for the project path and a default Launch button. The button
 * passes a non-blank path to the engine's callback and then closes the window.
 */
using Luke;
using Luke.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Matthew.Core
{
    /// <summary>
    /// The launcher: the user enters a project path and launches it in the engine.
    /// </summary>
    public class StartupWindow : CoreWindow
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void Fn_SetLaunch([MarshalAs(UnmanagedType.LPStr)] string path);

        public static void ShowStartupWindow(IntPtr setlaunch)
        {
            // The engine hands the callback as a raw function pointer, and the delegate marshals
            // the path to a native char string for a cdecl call.
            var launch = Marshal.GetDelegateForFunctionPointer<Fn_SetLaunch>(setlaunch);
            var window = new StartupWindow { Title = $"{LukeMain.Version} ({LukeMain.Branch})", SizeToContent = SizeToContent.Height };
            var path = new TextBox();
            // IsDefault makes Enter in the text box press Launch.
            var button = new Button { Content = "Launch", IsDefault = true };
            button.Click += (sender, e) =>
            {
                // Blank or whitespace-only text is ignored, and the window stays open.
                if (string.IsNullOrWhiteSpace(path.Text))
                    return;
                launch(path.Text);
                window.Close();
            };
            window.Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children = { new TextBlock { Text = "Project path" }, path, button }
            };
            window.Show();
        }
    }
}

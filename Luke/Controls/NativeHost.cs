/*
 * Puts a NativeInterop's engine-drawn view into the WPF tree as a child window: when WPF builds
 * the host, the interop creates its view under the parent window and the host adopts the returned
 * handle. After that, each window message, each new size and the final destroy are passed on to
 * the interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Luke.Controls
{
    /// <summary>
    /// Hosts any NativeInterop in a WPF tree.
    /// </summary>
    public class NativeHost : HwndHost
    {
        private readonly NativeInterop _Interop;

        public NativeHost(NativeInterop interop)
        {
            _Interop = interop;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            return new HandleRef(this, _Interop.CreateView(hwndParent.Handle));
        }
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            _Interop.CloseView();
        }
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            _Interop.HandleMessage(msg, wParam, lParam);
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }
        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            base.OnWindowPositionChanged(rcBoundingBox);
            // Sizes are truncated to whole pixels, so a width of 640.7 gives 640.
            _Interop.Resize((int)rcBoundingBox.Width, (int)rcBoundingBox.Height);
        }
    }
}

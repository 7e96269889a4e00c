using Luke.Utils;
using System;
using System.Runtime.InteropServices;

namespace Luke.Controls
{
    /// <summary>
    /// The engine functions that NativeInterop calls; each takes the view's window handle.
    /// </summary>
    public class Interop : NativeStubs<Interop>
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_View_SetFocus(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_View_SetSize(IntPtr handle, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_View_GetMouseScreenPoint(IntPtr handle, ref float x, ref float y);
        internal static Fn_View_SetFocus View_SetFocus;
        internal static Fn_View_SetSize View_SetSize;
        internal static Fn_View_GetMouseScreenPoint View_GetMouseScreenPoint;
    }

    /// <summary>
    /// A view that the engine draws, hosted by NativeHost: the host asks it to create its view
    /// under a parent window, hands it the window messages and sizes, and destroys it.
    /// </summary>
    public class NativeInterop
    {
        private IntPtr _View;
        private IntPtr _Handle;
        private int _Width;
        private int _Height;
        private bool _Destroyed;

        public NativeInterop(IntPtr view, IntPtr handle)
        {
            _View = view;
            _Handle = handle;
        }

        protected IntPtr GetViewId() => _View;
        protected IntPtr GetViewHandle() => _Handle;
        protected void SetViewFocus()
        {
            Interop.View_SetFocus(_Handle);
        }
        protected void UpdateViewSize()
        {
            Interop.View_SetSize(_Handle, _Width, _Height);
        }
        public void GetMouseScreenPoint(ref float x, ref float y)
        {
            Interop.View_GetMouseScreenPoint(_Handle, ref x, ref y);
        }
        /// <summary>
        /// OnDestroy runs once, whether the view is closed here or by its host.
        /// </summary>
        public void CloseView()
        {
            if (_Destroyed)
                return;
            _Destroyed = true;
            OnDestroy(_View);
        }

        internal IntPtr CreateView(IntPtr parent)
        {
            OnCreateView(parent, ref _View, ref _Handle);
            OnCreatedView();
            return _Handle;
        }
        internal void Resize(int width, int height)
        {
            _Width = width;
            _Height = height;
            UpdateViewSize();
            OnPoseChanged();
        }
        internal void HandleMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            EditorProc(msg, wParam, lParam);
        }

        protected virtual void OnCreateView(IntPtr parent, ref IntPtr view, ref IntPtr handle) { }
        protected virtual void OnCreatedView() { }
        protected virtual void OnPoseChanged() { }
        protected virtual void OnDestroy(IntPtr view) { }
        protected virtual void EditorProc(int msg, IntPtr wParam, IntPtr lParam) { }
    }
}

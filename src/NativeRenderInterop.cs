/*
 * Wraps an engine render view as a Luke NativeInterop control that exposes IRenderView. It fills
 * in a missing context handle when the view is created. On destroy, it leaves the ghost's view map
 * and destroys the engine view. All window messages are forwarded to MatthewMain's main-view
 * input.
 */
using Luke.Controls;
using Matthew;
using System;

namespace Mark
{
	internal class NativeRenderInterop : NativeInterop
        , Matthew.IRenderView
    {
        private IntPtr _CoreHandle = IntPtr.Zero;

        internal NativeRenderInterop(IntPtr view, IntPtr handle)
            : base(view, handle)
        { }

        // IRenderView
        public IntPtr ViewId => base.GetViewId();
        public IntPtr ViewHandle => base.GetViewHandle();
        void IRenderView.SetCursor(RenderViewCursor type)
        {
            NativeStubs.Windows_SetCursor.Invoke(ViewId, (int)type);
        }
        void IRenderView.SetFocus()
        {
            base.SetViewFocus();
        }
        void IRenderView.UpdateSize()
        {
            base.UpdateViewSize();
        }

        protected override void OnCreateView(IntPtr parent, ref IntPtr view, ref IntPtr handle)
        {
            // Resource views arrive with a view but no handle, so the handle is taken from the
            // engine's context for that view. The main view already comes with its handle.
            if (handle == IntPtr.Zero)
            {
                handle = NativeStubs.Editor_ViewGetContext.Invoke(view);
            }
        }
        protected override void OnDestroy(IntPtr view)
        {
            // Removed from the ghost's view map before the engine view is destroyed. A zero view
            // skips only the native destroy.
            Helium.Ghost.RemoveNativeRenderInteropView(this);
            if (view != IntPtr.Zero)
            {
                NativeStubs.Editor_DestroyView.Invoke(view);
            }
        }
        protected override void EditorProc(int msg, IntPtr wParam, IntPtr lParam)
        {
            MatthewMain.OnMainViewInput(msg, wParam, lParam);
        }
    }
}

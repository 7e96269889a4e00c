/*
 * Hosts an engine-side web view inside a Luke NativeInterop control. Connect binds the
 * NativeWebView function fields by name from the engine library and installs a factory so Luke's
 * WebView creates this class. Each instance wraps four callbacks in ResponseWrap objects.
 * OnCreateView passes their function pointers to WebView_Create in a WebViewBehavior block, and
 * OnDestroy frees them. A URL set before the view exists is held and sent by OnCreatedView.
 */
using Luke;
using Luke.Controls;
using Luke.Utils;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Mark
{
	public class NativeWebInterop : NativeInterop, IWebView
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_OnTitleChangedCallback([MarshalAs(UnmanagedType.LPWStr)] string title);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_OnLoadingChangedCallback(bool loading);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_OnLoadErrorCallback(int status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_OnPopupCallback([MarshalAs(UnmanagedType.LPWStr)] string url);
        internal static class NativeWebView {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr Fn_WebView_Create(IntPtr parent, IntPtr behavior);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr Fn_WebView_Destroy(IntPtr view);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr Fn_WebView_GetHandle(IntPtr view);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void Fn_WebView_NavigateUrl(IntPtr view, [MarshalAs(UnmanagedType.LPUTF8Str)] string url);
            internal static Fn_WebView_Create WebView_Create;
            internal static Fn_WebView_Destroy WebView_Destroy;
            internal static Fn_WebView_GetHandle WebView_GetHandle;
            internal static Fn_WebView_NavigateUrl WebView_NavigateUrl;
            /// <summary>
            /// Reflects over the static non-public fields and binds every delegate-typed one to the
            /// library export with the same name as the field. Renaming a field therefore changes
            /// the symbol looked up.
            /// </summary>
            internal static void Connect(IntPtr library)
            {
                var fields = typeof(NativeWebView).GetFields(BindingFlags.Static | BindingFlags.NonPublic);
                foreach(var field in fields)
                {
                    if(field.FieldType.IsSubclassOf(typeof(Delegate)))
                    {
                        field.SetValue(
                            null,
                            Marshal.GetDelegateForFunctionPointer(
                                LibrayUtils.GetProcAddress(library, field.Name),
                                field.FieldType));
                    }
                }
            }
        }
        /// <summary>
        /// Passed to WebView_Create by pointer, so the order of the four callback pointers is the
        /// layout the engine reads.
        /// </summary>
        internal struct WebViewBehavior
        {
            public IntPtr OnTitleChangedCallback;
            public IntPtr OnLoadingChangedCallback;
            public IntPtr OnLoadErrorCallback;
            public IntPtr OnPopupCallback;
        }

        private IResponse OnTitleChangedCallback;
        private IResponse OnLoadingChangedCallback;
        private IResponse OnLoadErrorCallback;
        private IResponse OnPopupCallback;

        internal static void Connect(IntPtr library)
        {
            // A set factory marks binding as done, so later calls neither rebind the functions nor
            // replace the factory.
            if(Luke.Controls.WebView._CreateWebView == null)
            {
                NativeWebView.Connect(library);
                Luke.Controls.WebView._CreateWebView = () =>
                {
                    return new NativeWebInterop();
                };
            }
        }

        private string _Url = "about:blank";

        public NativeWebInterop()
            : base(IntPtr.Zero, IntPtr.Zero)
        {
            // Wrapping the virtual methods means subclass overrides receive the engine's
            // notifications. The wrappers are held in fields until OnDestroy.
            OnTitleChangedCallback = WrapCallback.Wrap<Fn_OnTitleChangedCallback>(OnTitleChanged);
            OnLoadingChangedCallback = WrapCallback.Wrap<Fn_OnLoadingChangedCallback>(OnLoadingChanged);
            OnLoadErrorCallback = WrapCallback.Wrap<Fn_OnLoadErrorCallback>(OnLoadError);
            OnPopupCallback = WrapCallback.Wrap<Fn_OnPopupCallback>(OnPopup);
        }

        protected virtual void OnTitleChanged(string title) { }
        protected virtual void OnLoadingChanged(bool loading) { }
        protected virtual void OnLoadError(int status) { }
        /// <summary>
        /// Opens popup URLs through shell execute, but only for http and https schemes. A mailto:
        /// or file: URL returns without starting anything.
        /// </summary>
        protected virtual void OnPopup(string url)
        {
            var uri = new UriBuilder(url);
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return;
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.ToString(),
                UseShellExecute = true
            });
        }

        public string Url => _Url;
        public IntPtr ViewId => base.GetViewId();
        public IntPtr ViewHandle => base.GetViewHandle();

        void IWebView.UpdateSize()
        {
            base.UpdateViewSize();
        }
        /// <summary>
        /// The URL is kept, and sent at once when the view exists; OnCreatedView sends it otherwise.
        /// </summary>
        public void Navigate(string url)
        {
            _Url = url;
            if (ViewId != IntPtr.Zero)
            {
                NativeWebView.WebView_NavigateUrl(ViewId, _Url);
            }
        }
        protected override unsafe void OnCreateView(IntPtr parent, ref IntPtr view, ref IntPtr handle)
        {
            // The struct lives on this method's stack, so the pointer passed below is valid only
            // during the WebView_Create call.
            var callbacks = new WebViewBehavior
            {
                OnTitleChangedCallback = OnTitleChangedCallback.Extract(),
                OnLoadingChangedCallback = OnLoadingChangedCallback.Extract(),
                OnLoadErrorCallback = OnLoadErrorCallback.Extract(),
                OnPopupCallback = OnPopupCallback.Extract()
            };

            view = NativeWebView.WebView_Create(parent, (IntPtr)(&callbacks));
            // The window handle is taken from the view that was just created, so both values must
            // be filled before OnCreateView returns.
            handle = NativeWebView.WebView_GetHandle(view);
        }
        protected override void OnCreatedView()
        {
            // The default about:blank is never sent. A navigation happens here only if Navigate
            // changed the URL before the view existed.
            if(!_Url.Equals("about:blank", StringComparison.Ordinal))
            {
                NativeWebView.WebView_NavigateUrl(ViewId, _Url);
            }
        }
        /// <summary>
        /// Left empty, so pose changes do nothing for web views.
        /// </summary>
        protected override void OnPoseChanged()
        {
        }
        /// <summary>
        /// The engine's view is destroyed first, so native code no longer calls the callbacks whose
        /// handles are freed here.
        /// </summary>
        protected override void OnDestroy(IntPtr view)
        {
            if (view != IntPtr.Zero)
            {
                NativeWebView.WebView_Destroy(view);
            }
            OnTitleChangedCallback.Dispose();
            OnLoadingChangedCallback.Dispose();
            OnLoadErrorCallback.Dispose();
            OnPopupCallback.Dispose();
        }
    }
}

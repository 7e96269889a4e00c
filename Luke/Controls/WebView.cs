using System;
using System.Windows.Controls;

namespace Luke.Controls
{
    /// <summary>
    /// Shows a web page that the engine renders; setting Url navigates to it.
    /// </summary>
    public class WebView : Border
    {
        public static Func<IWebView> _CreateWebView;
        private readonly IWebView _View = _CreateWebView();

        public WebView()
        {
            Child = new NativeHost((NativeInterop)_View);
        }

        public string Url
        {
            get => _View.Url;
            set => _View.Navigate(value);
        }
    }
}

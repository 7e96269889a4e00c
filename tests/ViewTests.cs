/*
 * Tests the render and web views that MatthewMain.Ghost creates by checking what each call writes
 * into the engine's View record. xUnit builds a new class instance per test, so the constructor
 * runs the engine again with a fresh ResourceItem each time. Tests read fields such as Context,
 * Cursor, Width, Alive and Url through Engine_View pointers, and set X and Y to control what mouse
 * queries return.
 */
using Luke.Controls;
using Mark;
using Matthew;
using Matthew.Resources;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;
using static Tests.Engine;

namespace Tests
{
    public unsafe class ViewTests
    {
        private readonly IntPtr _Item = Engine_NewInstance("ResourceItem");

        public ViewTests()
        {
            Run(_Item);
        }

        private static IRenderView ResourceView(AssetItem item)
        {
            // This may return null for an item the engine does not know, which is why CreateView
            // is called through a null check.
            var view = MatthewMain.Ghost.CreateResourceView(item, "Mesh");
            ((NativeInterop)view)?.CreateView(IntPtr.Zero);
            return view;
        }

        [Fact]
        public void TheMainViewIsConnectedOnceAndFocusedByAClick()
        {
            var main = MatthewMain.Ghost.ConnectMainView();
            // A second connect must hand back the same object instead of a new one.
            Assert.Same(main, MatthewMain.Ghost.ConnectMainView());
            Assert.Equal(MainView, main.ViewHandle);

            // Focus is cleared first, so the check after the message shows that the message set
            // it.
            Interop.View_SetFocus(IntPtr.Zero);
            ((NativeInterop)main).HandleMessage(0x0201, IntPtr.Zero, IntPtr.Zero);
            Assert.Equal(MainView, Engine_Focus());

            // With a null view, GetMouseScreenPoint takes its point from the record at id zero.
            Engine_View(IntPtr.Zero)->X = 3;
            Engine_View(IntPtr.Zero)->Y = 4;
            MatthewMain.Ghost.GetMouseScreenPoint(null, out var x, out var y);
            Assert.Equal((3f, 4f), (x, y));
        }

        [Fact]
        public void AResourceViewTakesTheEnginesContextAndReachesIt()
        {
            // This handle did not come from Engine_NewInstance, so no view is created.
            Assert.Null(ResourceView(new AssetItem((IntPtr)0x1234)));

            var view = ResourceView(new AssetItem(_Item));
            // The pointer stays readable after CloseView, which lets the Alive check run
            // afterwards.
            var engine = Engine_View(view.ViewId);
            Assert.Equal(engine->Context, view.ViewHandle);

            view.SetCursor(RenderViewCursor.IBeam);
            view.SetFocus();
            ((NativeInterop)view).Resize(640, 480);
            engine->X = 10;
            MatthewMain.Ghost.GetMouseScreenPoint(view, out var x, out _);
            Assert.Equal((int)RenderViewCursor.IBeam, engine->Cursor);
            Assert.Equal(view.ViewHandle, Engine_Focus());
            Assert.Equal((640, 480), (engine->Width, engine->Height));
            Assert.Equal(10f, x);

            // The private static field is read by its name through reflection, so renaming it
            // breaks this test.
            var table = (IDictionary)typeof(MarkGhost).GetField("_NativeRenderInteropViews", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(table.Contains(view.ViewId));
            view.CloseView();
            Assert.Equal(0, engine->Alive);
            Assert.False(table.Contains(view.ViewId));
        }

        [Fact]
        public void AWebViewNavigatesAndIsDestroyedWithItsCallbacks()
        {
            // The web side must be connected to the library before any web view is created.
            NativeWebInterop.NativeWebView.Connect(Library);
            var blank = (NativeWebInterop)MatthewMain.Ghost.CreateWebView();
            blank.CreateView(IntPtr.Zero);
            Assert.Equal(IntPtr.Zero, Engine_View(blank.ViewId)->Url);

            var web = (NativeWebInterop)MatthewMain.Ghost.CreateWebView();
            // A URL set before CreateView is kept and applied on creation; after creation,
            // Navigate updates Url directly.
            web.Navigate("https://example.com/first");
            web.CreateView(IntPtr.Zero);
            var engine = Engine_View(web.ViewId);
            Assert.Equal(engine->Context, web.ViewHandle);
            Assert.Equal("https://example.com/first", Marshal.PtrToStringUTF8(engine->Url));
            web.Navigate("https://example.com/second");
            Assert.Equal("https://example.com/second", Marshal.PtrToStringUTF8(engine->Url));

            // The string is UTF-16 and must be freed after the last raise.
            var url = Marshal.StringToHGlobalUni("file:///etc/passwd");
            // The event is handled while the view is live, but after CloseView it returns 0,
            // showing the callbacks went away with the view.
            Assert.Equal(1, Engine_WebViewRaise(web.ViewId, 3, url));

            web.CloseView();
            Assert.Equal(0, engine->Alive);
            Assert.Equal(0, Engine_WebViewRaise(web.ViewId, 0, url));
            Marshal.FreeHGlobal(url);
        }
    }
}

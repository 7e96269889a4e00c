/*
 * Declares entry points into the native engine library and a mirror of its per-view record, and
 * loads libengine.so from the test output folder. The static constructor connects MarkMain to that
 * library, so first use of any Engine member connects before a test runs. Tests call Run to start
 * the engine with resource items, then read or write View records through Engine_View pointers.
 * Parallel runs are turned off so tests take turns on the one connected library.
 */
using Mark;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The stand-in engine (stubs/engine.c), connected to the bridge once, as the engine does.
    /// </summary>
    internal static unsafe class Engine
    {
        /// <summary>
        /// Sequential layout means field order and types must match the native record exactly; a
        /// change here misreads every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct View
        {
            public IntPtr Id, Context, Item;
            public int Cursor, Width, Height, Alive, Updates;
            public float X, Y;
            public IntPtr Title, Loading, Error, Popup, Url;
        }

        [DllImport("engine")] public static extern IntPtr Engine_NewInstance(string type);
        [DllImport("engine")] public static extern IntPtr Engine_Response(string name);
        [DllImport("engine")] public static extern void Engine_DropCaches();
        [DllImport("engine")] public static extern int Engine_RaiseEvent(string type, IntPtr context, uint size, int key);
        [DllImport("engine")] public static extern int Engine_WebViewRaise(IntPtr id, int which, IntPtr arg);
        [DllImport("engine")] public static extern View* Engine_View(IntPtr id);
        [DllImport("engine")] public static extern IntPtr Engine_Focus();
        [DllImport("engine")] private static extern int Engine_RunHelium(IntPtr library, IntPtr main, IntPtr[] items, IntPtr count);

        /// <summary>
        /// The handle is loaded once; its value is passed to both Connect and Engine_RunHelium.
        /// </summary>
        public static readonly IntPtr Library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libengine.so"));
        public static readonly IntPtr MainView = (IntPtr)0x7000;

        static Engine()
        {
            // Connect receives the handle as decimal text from IntPtr.ToString.
            MarkMain.Connect(Library.ToString());
        }

        /// <summary>
        /// The engine calls "Helium.Run" with these resource items.
        /// </summary>
        public static void Run(params IntPtr[] items)
        {
            // The array length goes over as a pointer-sized count, and any result other than 1
            // fails the calling test.
            Assert.Equal(1, Engine_RunHelium(Library, MainView, items, (IntPtr)items.Length));
        }
    }
}

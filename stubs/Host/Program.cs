// Stand-in for the engine's host program, which can't be had here. It does the engine's part of the
// start and no more: it loads the stand-in engine (stubs/engine.c), hands its handle to
// MarkMain.Connect, then has the engine call "Helium.Run" with two resource items.
using Mark;
using Matthew;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

static class Program
{
    [DllImport("engine")]
    private static extern IntPtr Engine_NewInstance(string type);
    [DllImport("engine")]
    private static extern IntPtr Engine_ResponseName(int index);
    [DllImport("engine")]
    private static extern int Engine_RunHelium(IntPtr library, IntPtr main, IntPtr[] items, IntPtr count);

    static int Main()
    {
        var library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libengine.so"));
        MarkMain.Connect(library.ToString());
        Console.WriteLine($"engine {MarkMain.QueryLibraryInfo("VERSION")} ({MarkMain.QueryLibraryInfo("BRANCH")}) connected");

        var names = new List<string>();
        for (int i = 0; Engine_ResponseName(i) != IntPtr.Zero; ++i)
            names.Add(Marshal.PtrToStringUTF8(Engine_ResponseName(i)));
        Console.WriteLine($"responses registered: {names.Count} ({string.Join(", ", names)})");

        var items = new[] { Engine_NewInstance("ResourceItem"), Engine_NewInstance("ResourceItem") };
        if (Engine_RunHelium(library, IntPtr.Zero, items, (IntPtr)items.Length) == 0)
            return 1;
        Console.WriteLine($"asset items synced: {MatthewMain.AssetItems.Count} ({string.Join(", ", MatthewMain.AssetItems.ConvertAll(item => $"0x{item.GetPtr().ToInt64():x}"))})");
        return 0;
    }
}

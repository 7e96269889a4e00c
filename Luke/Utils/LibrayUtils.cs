using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Luke.Utils
{
    public static class LibrayUtils
    {
        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr Win32GetProcAddress(IntPtr library, string name);
        [DllImport("libdl.so.2", EntryPoint = "dlsym", CharSet = CharSet.Ansi)]
        private static extern IntPtr DlSym(IntPtr library, string name);

        /// <summary>
        /// The address of the library's export of that name, or zero when it has none.
        /// </summary>
        public static IntPtr GetProcAddress(IntPtr library, string name)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                ? Win32GetProcAddress(library, name)
                : DlSym(library, name);
        }
    }

    /// <summary>
    /// A table of engine functions: each static delegate field of T is bound to the export whose
    /// name matches the field name.
    /// </summary>
    public class NativeStubs<T>
    {
        public static void Connect(IntPtr library)
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.FieldType.IsSubclassOf(typeof(Delegate)))
                {
                    field.SetValue(null, Marshal.GetDelegateForFunctionPointer(
                        LibrayUtils.GetProcAddress(library, field.Name), field.FieldType));
                }
            }
        }
    }
}

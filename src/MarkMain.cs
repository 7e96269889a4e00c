/*
 * Engine entry point. Connect hooks an assembly resolver that loads missing assemblies from this
 * assembly's own folder. Bind then looks up two exported functions in the engine library and runs
 * the Shepherd and Helium static constructors. RegisterResponse stores each callback wrapper in a
 * dictionary and passes its function pointer to the engine under a name. QueryLibraryInfo reads
 * string values back from the engine.
 */
using Luke.Utils;
using Matthew;
using Matthew.Model;
using Matthew.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Mark
{
    /// <summary>
    /// Pins the delegate's lifetime with a GCHandle so the collector does not reclaim it while
    /// native code holds the pointer from Extract. Dispose frees that handle, after which the
    /// pointer must no longer be called.
    /// </summary>
    public sealed class ResponseWrap<T> : IResponse, IDisposable
        where T : Delegate
    {
        private T _Response;
        private GCHandle _Handle;

        public ResponseWrap(T call)
        {
            _Response = call;
            _Handle = GCHandle.Alloc(call);
        }

        public T Response => _Response;

        public void Dispose()
        {
            // there is no point checking for validity
            _Handle.Free();
        }
        public IntPtr Extract()
        {
            return Marshal.GetFunctionPointerForDelegate(_Response);
        }
    }

	/// <summary>
	/// NativeWebInterop uses this for per-instance callbacks that it disposes itself, unlike the
	/// named responses kept by MarkMain.
	/// </summary>
	public static class WrapCallback
	{
		public static ResponseWrap<T> Wrap<T>(T call)
			where T : Delegate
        {
			return new ResponseWrap<T>(call);
        }
	}
	public static class MarkMain
    {
        private static IntPtr LibraryHandle;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Library_RegisterDelegate([MarshalAs(UnmanagedType.LPStr)] string name, IntPtr type);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Library_QueryInfo([MarshalAs(UnmanagedType.LPStr)] string name, out IntPtr val);
        internal static Fn_Library_RegisterDelegate Library_RegisterDelegate;
        internal static Fn_Library_QueryInfo Library_QueryInfo;
        /// <summary>
        /// Keeps every registered wrapper reachable. Dictionary.Add throws ArgumentException on a
        /// repeated name, so each name can be registered only once.
        /// </summary>
        private static readonly Dictionary<string, IResponse> _Response = new Dictionary<string, IResponse>();

        /// <summary>
        /// The engine's first call; arg is the engine library's handle as a decimal number.
        /// </summary>
        public static int Connect(string arg)
        {
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromSameFolder;
            // For example, "123456" becomes IntPtr 123456. Text that is not a number makes
            // long.Parse throw before anything is bound.
            Bind(new IntPtr(long.Parse(arg)));
            return 0;
        }

        /// <summary>
        /// Kept apart from Connect, so that Luke and Matthew are first needed once the resolver is
        /// hooked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Bind(IntPtr library)
        {
            LibraryHandle = library;
            Library_RegisterDelegate = Marshal.GetDelegateForFunctionPointer<Fn_Library_RegisterDelegate>(
                LibrayUtils.GetProcAddress(library, nameof(Library_RegisterDelegate)));
            Library_QueryInfo = Marshal.GetDelegateForFunctionPointer<Fn_Library_QueryInfo>(
                LibrayUtils.GetProcAddress(library, nameof(Library_QueryInfo)));
            RuntimeHelpers.RunClassConstructor(typeof(Shepherd).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Helium).TypeHandle);
        }

        private static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
        {
            var main = Assembly.GetExecutingAssembly();
            var main_path = main.Location;
            var dir = Path.GetDirectoryName(main_path);
            var name = new AssemblyName(args.Name).Name + ".dll";
            var fullpath = Path.Combine(dir, name);
            var exists = File.Exists(fullpath);
            return exists ? Assembly.LoadFrom(fullpath) : null;
        }

        public static string QueryLibraryInfo(string key)
        {
            Library_QueryInfo(key, out IntPtr val);
            // The value is read as a zero-terminated ANSI string. Marshal.PtrToStringAnsi returns
            // null for a zero pointer.
            return Marshal.PtrToStringAnsi(val);
        }

        internal static T RegisterResponse<T>(string name, T call)
            where T : Delegate
        {
            var wrap = new ResponseWrap<T>(call);
            // The wrapper is stored before its pointer is handed to the engine, so it stays
            // referenced for as long as the engine may call it.
            _Response.Add(name, wrap);
            Library_RegisterDelegate(name, wrap.Extract());
            return wrap.Response;
        }
    }
}

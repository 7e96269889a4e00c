/*
 * Receives the engine's start-up call and connects the managed editor to it. The static
 * constructor registers named callbacks with the engine library through MarkMain. The engine then
 * calls Run with a RunHeliumArgs block. Run binds the native stubs, creates the MarkGhost and
 * hands it to MatthewMain, loads reflection types by name, and lastly wraps the engine's resource
 * items as AssetItems. The ResourceItem reflection is looked up inside Run, so SyncResources only
 * works after Run has reached that point.
 */
using Luke.Utils;
using Matthew;
using Matthew.Model;
using Matthew.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mark
{
	public static partial class Helium
    {
        private static IntPtr LibraryHandle;
        private static IntPtr MainViewHandle;
        private static ReflectionType ResourceItemReflection;
        internal static MarkGhost Ghost;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_Run(IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_DataArg(IntPtr ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int Fn_RaiseEventCallback(IntPtr type, IntPtr context, uint size, int key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Fn_CacheCleanupTagCallback(IntPtr type, IntPtr tag);

		/// <summary>
		/// Run reads this struct by casting the engine's pointer, so its field order is the layout
		/// of the block the engine passes. Each list pointer is followed by its count.
		/// </summary>
		public struct RunHeliumArgs
        {
			public IntPtr _Main;
			public IntPtr _Handle;
            public IntPtr _Types;
            public IntPtr _TypesSize;
            public IntPtr _Funcs;
            public IntPtr _FuncsSize;
            public IntPtr _Events;
            public IntPtr _EventsSize;
            public IntPtr _Resources;
            public IntPtr _ResourcesSize;
        }

        /// <summary>
        /// MarkMain.Bind forces this constructor to run after it has bound
        /// Library_RegisterDelegate. That order means every name below is registered with the
        /// engine before the engine can call any of these callbacks.
        /// </summary>
        static Helium()
        {
            MarkMain.RegisterResponse<Fn_DataArg>("Helium.ConnectWebView", ConnectWebView);
            MarkMain.RegisterResponse<Fn_Run>("Helium.Run", Run);
            MarkMain.RegisterResponse<Fn_RaiseEventCallback>("Helium.RaiseEvent", ReflectionType.RaiseEvent);
            MarkMain.RegisterResponse<Fn_CacheCleanupTagCallback>("Helium.FinalizeType", ReflectionType.FinalizeType);
            MarkMain.RegisterResponse<Fn_CacheCleanupTagCallback>("Helium.FinalizeProperty", PropertyModel.FinalizeProperty);
        }

        public static unsafe void Run(IntPtr data)
        {
            var args = (RunHeliumArgs*)data.ToPointer();
            MainViewHandle = args->_Main;
            LibraryHandle = args->_Handle;
            NativeStubs.Connect(LibraryHandle);
            ConnectRt(LibraryHandle);

            // The ghost is published to MatthewMain before Connect, which builds its Replicator
            // from ReflectionType.PerformReplication.
            Ghost = new MarkGhost(MainViewHandle);
            MatthewMain.Ghost = Ghost;
            Ghost.Connect();

            foreach (var name in ReadNames(args->_Types, args->_TypesSize))
                ReflectionType.GetType(name);
            // Function names are loaded through the same GetType call as type names, and the
            // returned types are not kept here.
            foreach (var name in ReadNames(args->_Funcs, args->_FuncsSize))
                ReflectionType.GetType(name);
            ReflectionType.EventNames = ReadNames(args->_Events, args->_EventsSize);

            ResourceItemReflection = ReflectionType.GetType("ResourceItem");
            // The count arrives as a pointer-sized value and is narrowed to int for the loop.
            SyncResources(args->_Resources, (int)args->_ResourcesSize);
        }

        /// <summary>
        /// Reads count pointers to UTF-8 names.
        /// </summary>
        private static unsafe string[] ReadNames(IntPtr names, IntPtr count)
        {
            var ptr = (IntPtr*)names.ToPointer();
            var result = new string[(int)count];
            for (int i = 0; i < result.Length; ++i)
                result[i] = MarkGhost.StringFromNativeUtf8(ptr[i]);
            return result;
        }

        public static void ConnectWebView(IntPtr creation)
        {
            NativeWebInterop.Connect(creation);
        }

        public static void ConnectRt(IntPtr lib)
        {
            NativeStubs<Luke.Controls.Interop>.Connect(lib);
        }

        public static unsafe void SyncResources(IntPtr resources, int size)
        {
            var data = new List<AssetItem>();
            data.Capacity = size;

            // ptr is an array of size native item pointers. Each item is connected through the
            // ResourceItem reflection. The as-cast gives null when the result is not an AssetItem,
            // and that null is still added to the list.
            var ptr = (IntPtr*)resources.ToPointer();
            for (int i = 0; i < size; ++i)
            {
                var managed_item = ResourceItemReflection.ConnectManagedData(ptr[i]) as AssetItem;
                data.Add(managed_item);
            }

            // The whole list replaces MatthewMain's asset items in one call.
            MatthewMain.ResetAssetItems(data);
        }
    }
}

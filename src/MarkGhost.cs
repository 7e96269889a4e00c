/*
 * Implements the IGhost bridge by forwarding nearly every call to a matching NativeStubs function,
 * turning native strings and generic values into managed objects on the way back. Strings come
 * back as UTF-8, UTF-16 or name data and are read through StringFromNativeUtf8 or
 * Marshal.PtrToStringUni. Render views are tracked in a static map keyed by view id. The main view
 * is added lazily in ConnectMainView, resource views are added in CreateResourceView, and
 * NativeRenderInterop removes itself when destroyed. Close shuts down the main view, then the
 * shell, then the engine.
 */
using Matthew;
using Matthew.Bindings;
using Matthew.Model;
using Matthew.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;

namespace Mark
{
    public sealed class MarkGhost : IGhost
    {
        private static NativeRenderInterop _MainViewHost;
        private static IntPtr _MainViewHandle;
        /// <summary>
        /// Static like every field here, so all instances share it. It holds each live
        /// NativeRenderInterop under its ViewId so that mouse queries and removal can find it.
        /// </summary>
        private static readonly Dictionary<IntPtr, NativeRenderInterop> _NativeRenderInteropViews = new Dictionary<IntPtr, NativeRenderInterop>();
        /// <summary>
        /// Helium.Run calls this once, after the ghost has been handed to MatthewMain.
        /// </summary>
        internal void Connect()
        {
            // create replicators
            Replicator = ReflectionType.PerformReplication();
        }
        public override ReflectionType GetType(string name)
        {
            return ReflectionType.GetType(name);
        }
        public override IntPtr GetTypeEntity(string name)
        {
            return NativeStubs.Type_GetType.Invoke(name);
        }
        public override IntPtr GetProperty(IntPtr type, string name)
        {
            return NativeStubs.Type_GetProperty.Invoke(type, name);
        }
        public override void CacheType(IntPtr type, IntPtr cache)
        {
            NativeStubs.Type_CacheType.Invoke(type, cache);
        }
        public override IntPtr TypeCache(IntPtr type)
        {
            return NativeStubs.Type_Cache.Invoke(type);
        }
        public override void CacheProperty(IntPtr prop, IntPtr cache)
        {
            NativeStubs.Property_CacheProperty.Invoke(prop, cache);
        }
        public override IntPtr PropertyCache(IntPtr prop)
        {
            return NativeStubs.Property_Cache.Invoke(prop);
        }
        /// <summary>
        /// Counts bytes up to the terminating zero, then decodes exactly that many bytes as UTF-8.
        /// A pointer to a lone zero byte gives an empty string. The pointer must be non-zero and
        /// zero-terminated.
        /// </summary>
        internal static unsafe string StringFromNativeUtf8(IntPtr utf8)
        {
            var length = 0;
            var bytes = (byte*)utf8.ToPointer();
            while (bytes[length] != 0) ++length;
            return Encoding.UTF8.GetString(bytes, length);
        }
        /// <summary>
        /// The native string object is first resolved to its UTF-8 data pointer, which is then
        /// decoded.
        /// </summary>
        public override string FromNativeString(IntPtr native)
        {
            return StringFromNativeUtf8(NativeStubs.String_DataFromNative.Invoke(native));
        }
        public override void ToNativeString(IntPtr native, string data)
        {
            NativeStubs.String_DataToNative.Invoke(native, data);
        }
        public override string FromNativeWString(IntPtr native)
        {
            // Same pattern as FromNativeString, but the data pointer holds UTF-16 text and is read
            // with PtrToStringUni.
            var wstring = NativeStubs.WString_DataFromNative.Invoke(native);
            return Marshal.PtrToStringUni(wstring);
        }
        public override void ToNativeWString(IntPtr native, string data)
        {
            NativeStubs.WString_DataToNative.Invoke(native, data);
        }
        public override string FromNativeName(IntPtr native)
        {
            return StringFromNativeUtf8(NativeStubs.Name_DataFromNative.Invoke(native));
        }
        public override void ToNativeName(IntPtr native, string data)
        {
            NativeStubs.Name_DataToNative.Invoke(native, data);
        }
        public override unsafe string GetPropertyValueString(IntPtr entity, IntPtr prop)
        {
            // A 64-byte stack buffer is lent to the native getter. The result is decoded into a
            // managed string before Property_GetValueStringCleanup runs on the same buffer, so the
            // returned string does not depend on the buffer afterwards.
            var buffer = stackalloc byte[64];
            var result = StringFromNativeUtf8(NativeStubs.Property_GetValueString.Invoke(entity, prop, (IntPtr)buffer));
            NativeStubs.Property_GetValueStringCleanup.Invoke((IntPtr)buffer);
            return result;
        }
        public override void SetPropertyValueString(IntPtr entity, IntPtr prop, string data)
        {
            NativeStubs.Property_SetValueString.Invoke(entity, prop, data);
        }
        public override void GetPropertyValueIndirect(IntPtr entity, IntPtr prop, IntPtr address)
        {
            NativeStubs.Property_GetValueIndirect.Invoke(entity, prop, address);
        }
        public override void SetPropertyValueIndirect(IntPtr entity, IntPtr prop, IntPtr address)
        {
            NativeStubs.Property_SetValueIndirect.Invoke(entity, prop, address);
        }
        public override IntPtr GetDynamicType(IntPtr entity)
        {
            return NativeStubs.Dynamic_GetType.Invoke(entity);
        }
        public override IntPtr GetDynamicData(IntPtr entity)
        {
            return NativeStubs.Dynamic_GetData.Invoke(entity);
        }
        public override uint GetPropertyCollectionCount(IntPtr entity, IntPtr prop)
        {
            return NativeStubs.Property_CollectionGetCount.Invoke(entity, prop);
        }
        public override void ResizeVector(IntPtr entity, IntPtr prop, uint count)
        {
            NativeStubs.Property_VectorResize.Invoke(entity, prop, count);
        }
        public override object GetValueByIndex(IntPtr entity, IntPtr prop, uint index)
        {
            // The item type is fetched first so GenericDataToObject knows how to convert the raw
            // value at index.
            var item_type = NativeStubs.Property_CollectionGetItemType.Invoke(entity, prop);
            return ReflectionType.GenericDataToObject(NativeStubs.Property_CollectionGetValueByIndex.Invoke(entity, prop, index), item_type);
        }
        public override bool InsertByKey(IntPtr entity, IntPtr prop, object key, object val)
        {
            return false;
        }
        public override bool UpdateByKey(IntPtr entity, IntPtr prop, object key, object val)
        {
            return false;
        }
        public override bool RemoveByKey(IntPtr entity, IntPtr prop, object key)
        {
            return false;
        }
        public override bool ContainsStringKey(IntPtr entity, IntPtr prop, string key)
        {
            return NativeStubs.Property_CollectionContainsStringKey.Invoke(entity, prop, key);
        }
        public override bool InsertByStringKey(IntPtr entity, IntPtr prop, string key, object val)
        {
            return false;
        }
        public override bool RemoveByStringKey(IntPtr entity, IntPtr prop, string key)
        {
            return NativeStubs.Property_CollectionRemoveValueByStringKey.Invoke(entity, prop, key);
        }
        /// <summary>
        /// Returns a native iterator handle that IterateNext, IteratorKey, IteratorValue,
        /// IteratorIndirect and IsIteratorValid take, and that EndIterate closes.
        /// </summary>
        public override IntPtr BeginIterate(IntPtr entity, IntPtr prop)
        {
            return NativeStubs.Property_CollectionIteratorBegin.Invoke(entity, prop);
        }
        public override bool IterateNext(IntPtr iterator)
        {
            return NativeStubs.Property_CollectionIteratorNext.Invoke(iterator);
        }
        public override object IteratorKey(IntPtr iterator)
        {
            var key = NativeStubs.Property_CollectionIteratorKey.Invoke(iterator);
            // Key and key type are read separately and then combined into one managed object, in
            // the same way as IteratorValue below.
            var key_type = NativeStubs.Property_CollectionIteratorKeyType.Invoke(iterator);
            return ReflectionType.GenericDataToObject(key, key_type);
        }
        public override object IteratorValue(IntPtr iterator)
        {
            var value = NativeStubs.Property_CollectionIteratorValue.Invoke(iterator);
            var value_type = NativeStubs.Property_CollectionIteratorValueType.Invoke(iterator);
            return ReflectionType.GenericDataToObject(value, value_type);
        }
        public override IntPtr IteratorIndirect(IntPtr iterator)
        {
            return NativeStubs.Property_CollectionIteratorIndirect.Invoke(iterator);
        }
        public override bool IsIteratorValid(IntPtr iterator)
        {
            return NativeStubs.Property_CollectionIteratorIsValid.Invoke(iterator);
        }
        public override void EndIterate(IntPtr iterator)
        {
            NativeStubs.Property_CollectionIteratorEnd.Invoke(iterator);
        }
        /// <summary>
        /// The context returned here is the one Invoke and EndInvoke take.
        /// </summary>
        public override IntPtr BeginInvoke(IntPtr entity)
        {
            return NativeStubs.Type_BeginInvoke.Invoke(entity);
        }
        public override void Invoke(IntPtr entity, IntPtr context, IntPtr obj)
        {
            NativeStubs.Type_Invoke.Invoke(entity, context, obj);
        }
        public override void EndInvoke(IntPtr entity, IntPtr context)
        {
            NativeStubs.Type_EndInvoke.Invoke(entity, context);
        }
        public override void SerializeObject(IntPtr instance, out string value)
        {
            var cache_item = NativeStubs.Type_BeginSerialize.Invoke(instance);
            // The serialized text is copied into a managed string before EndSerialize is called on
            // the cache item.
            value = StringFromNativeUtf8(NativeStubs.String_DataFromNative.Invoke(cache_item));
            NativeStubs.Type_EndSerialize.Invoke(cache_item);
        }
        public MarkGhost(IntPtr main_view)
        {
            // The handle goes into a static field, so a later instance changes it. ConnectMainView
            // only uses it if the main host has not been created yet.
            _MainViewHandle = main_view;
        }
        /// <summary>
        /// Created lazily. The first call builds a host with no engine view and the main window
        /// handle, and registers it. Every later call returns that same instance.
        /// </summary>
        public override IRenderView ConnectMainView()
        {
            if (_MainViewHost == null)
            {
                _MainViewHost = new NativeRenderInterop(IntPtr.Zero, _MainViewHandle);
                _NativeRenderInteropViews.Add(_MainViewHost.ViewId, _MainViewHost);
            }
            return _MainViewHost;
        }
        public override ISharedRenderView SharePerspectiveView()
        {
            return null;
        }
        public override IRenderView CreateResourceView(AssetItem item, string editorType)
        {
            // The engine creates a view for the asset's native pointer and editor type. A zero
            // result means no view: null is returned and nothing is registered.
            IntPtr native_view = NativeStubs.Editor_CreateResourceView.Invoke(item.GetPtr(), editorType);

            if (native_view == IntPtr.Zero)
            {
                return null;
            }

            // Wrapped with a zero handle, which NativeRenderInterop.OnCreateView then fills from
            // the engine view's context.
            var interop = new NativeRenderInterop(native_view, IntPtr.Zero);
            _NativeRenderInteropViews.Add(interop.ViewId, interop);

            return interop;
        }
        internal void RemoveNativeRenderInteropView(NativeRenderInterop view)
        {
            _NativeRenderInteropViews.Remove(view.ViewId);
        }
        public override ISharedRenderView CreateSharedResourceView(AssetItem item, string editorType)
        {
            return null;
        }
        private static D3DImage _ThumbnailHost;
        private static AssetItem _RenderingItem;
        public override void CloseThumbnailView()
        {
            // Native thumbnail rendering ends first. If a host exists, its back buffer is then
            // cleared between Lock and Unlock, which D3DImage requires for SetBackBuffer.
            NativeStubs.Editor_EndThumbnailRender.Invoke();
            if (_ThumbnailHost != null)
            {
                _ThumbnailHost.Lock();
                _ThumbnailHost.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                _ThumbnailHost.Unlock();
            }
            _RenderingItem = null;
        }
        private static D3DImage _ShaderGraphLiveHost;
        private static IntPtr _RenderingNode;
        public override void CloseShaderGraphLive()
        {
            // Same sequence as CloseThumbnailView, applied to the shader-graph live host and node.
            NativeStubs.Editor_EndShaderGraphLive.Invoke();
            if (_ShaderGraphLiveHost != null)
            {
                _ShaderGraphLiveHost.Lock();
                _ShaderGraphLiveHost.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                _ShaderGraphLiveHost.Unlock();
            }
            _RenderingNode = IntPtr.Zero;
        }


        public override Luke.IWebView CreateWebView()
        {
            return new NativeWebInterop();
        }
        /// <summary>
        /// A non-null view is used as a NativeRenderInterop. With null, the main host is looked up
        /// in the view map. If no view answers, both outputs stay 0.
        /// </summary>
        public override void GetMouseScreenPoint(IRenderView view, out float x, out float y)
        {
            float sx = 0;
            float sy = 0;

            if (view != null)
            {
                (view as NativeRenderInterop).GetMouseScreenPoint(ref sx, ref sy);
            }
            else
            {
                if (_NativeRenderInteropViews.TryGetValue(_MainViewHost.ViewId, out NativeRenderInterop interop))
                {
                    interop.GetMouseScreenPoint(ref sx, ref sy);
                }
            }

            x = sx;
            y = sy;
        }

        public override void Close()
        {
            // Order is main view, then the MatthewMain shell, then the engine shutdown.
            _MainViewHost.CloseView();
            MatthewMain.FinalizeShell();
            NativeStubs.Editor_ShutDown.Invoke();
        }
    }
}

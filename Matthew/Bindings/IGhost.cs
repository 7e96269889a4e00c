/*
 * Declares the calls the editor makes into the engine, mostly on native pointers. They look up
 * types and properties and tag them with managed caches, convert the engine's three string kinds,
 * and read and write property values as text or through an address. They also work on vector and
 * map properties, run functions through an invoke context, and create the views the editor hosts.
 */
using Matthew.Model;
using Matthew.Resources;
using System;
using System.Collections.Generic;

namespace Matthew.Bindings
{
    /// <summary>
    /// The editor's way into the engine; the bridge implements it and sets MatthewMain.Ghost.
    /// </summary>
    public abstract class IGhost
    {
        /// <summary>
        /// The managed classes that replicate engine types, by the engine type's name.
        /// </summary>
        public Dictionary<string, Type> Replicator { get; protected set; }

        public abstract ReflectionType GetType(string name);
        /// <summary>
        /// Zero when the engine has no type of that name; ReflectionType.GetType relies on that.
        /// </summary>
        public abstract IntPtr GetTypeEntity(string name);
        public abstract IntPtr GetProperty(IntPtr type, string name);
        /// <summary>
        /// Stores an opaque pointer per type, where ReflectionType puts a GCHandle; TypeCache hands
        /// it back, and zero means none is stored.
        /// </summary>
        public abstract void CacheType(IntPtr type, IntPtr cache);
        public abstract IntPtr TypeCache(IntPtr type);
        public abstract void CacheProperty(IntPtr prop, IntPtr cache);
        public abstract IntPtr PropertyCache(IntPtr prop);
        public abstract string FromNativeString(IntPtr native);
        public abstract void ToNativeString(IntPtr native, string data);
        public abstract string FromNativeWString(IntPtr native);
        public abstract void ToNativeWString(IntPtr native, string data);
        public abstract string FromNativeName(IntPtr native);
        public abstract void ToNativeName(IntPtr native, string data);
        public abstract string GetPropertyValueString(IntPtr entity, IntPtr prop);
        public abstract void SetPropertyValueString(IntPtr entity, IntPtr prop, string data);
        /// <summary>
        /// Copies the value to the address, which must hold storage of the property's native type,
        /// such as an int or a native string's data.
        /// </summary>
        public abstract void GetPropertyValueIndirect(IntPtr entity, IntPtr prop, IntPtr address);
        public abstract void SetPropertyValueIndirect(IntPtr entity, IntPtr prop, IntPtr address);
        public abstract IntPtr GetDynamicType(IntPtr entity);
        public abstract IntPtr GetDynamicData(IntPtr entity);
        public abstract uint GetPropertyCollectionCount(IntPtr entity, IntPtr prop);
        public abstract void ResizeVector(IntPtr entity, IntPtr prop, uint count);
        /// <summary>
        /// Returns the element boxed; an int element comes back as an int.
        /// </summary>
        public abstract object GetValueByIndex(IntPtr entity, IntPtr prop, uint index);
        public abstract bool InsertByKey(IntPtr entity, IntPtr prop, object key, object val);
        public abstract bool UpdateByKey(IntPtr entity, IntPtr prop, object key, object val);
        public abstract bool RemoveByKey(IntPtr entity, IntPtr prop, object key);
        public abstract bool ContainsStringKey(IntPtr entity, IntPtr prop, string key);
        public abstract bool InsertByStringKey(IntPtr entity, IntPtr prop, string key, object val);
        public abstract bool RemoveByStringKey(IntPtr entity, IntPtr prop, string key);
        /// <summary>
        /// Read only while IsIteratorValid is true, advance with IterateNext until it returns
        /// false, then finish with EndIterate.
        /// </summary>
        public abstract IntPtr BeginIterate(IntPtr entity, IntPtr prop);
        public abstract bool IterateNext(IntPtr iterator);
        public abstract object IteratorKey(IntPtr iterator);
        public abstract object IteratorValue(IntPtr iterator);
        public abstract IntPtr IteratorIndirect(IntPtr iterator);
        public abstract bool IsIteratorValid(IntPtr iterator);
        public abstract void EndIterate(IntPtr iterator);
        /// <summary>
        /// Returns a context that takes the function's arguments before Invoke; EndInvoke ends the
        /// call.
        /// </summary>
        public abstract IntPtr BeginInvoke(IntPtr entity);
        public abstract void Invoke(IntPtr entity, IntPtr context, IntPtr obj);
        public abstract void EndInvoke(IntPtr entity, IntPtr context);
        /// <summary>
        /// Writes the properties as one text, such as Name=renamed;Count=0;Values=[];Tags={}.
        /// </summary>
        public abstract void SerializeObject(IntPtr instance, out string value);
        public abstract IRenderView ConnectMainView();
        public abstract ISharedRenderView SharePerspectiveView();
        public abstract IRenderView CreateResourceView(AssetItem item, string editorType);
        public abstract ISharedRenderView CreateSharedResourceView(AssetItem item, string editorType);
        public abstract void CloseThumbnailView();
        public abstract void CloseShaderGraphLive();
        public abstract Luke.IWebView CreateWebView();
        public abstract void GetMouseScreenPoint(IRenderView view, out float x, out float y);
        public abstract void Close();
    }
}

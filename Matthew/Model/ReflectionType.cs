using Matthew.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Matthew.Model
{
    /// <summary>
    /// The managed side of an engine type. The engine keeps each instance in its type cache, tagged
    /// by a GCHandle, until it drops that cache and FinalizeType frees the tag.
    /// </summary>
    public class ReflectionType
    {
        private static readonly Dictionary<string, ReflectionType> _Types = new Dictionary<string, ReflectionType>();
        /// <summary>
        /// The engine's event names, as Helium.Run hands them; an event's key indexes them.
        /// </summary>
        public static string[] EventNames = new string[0];

        public readonly string Name;
        public readonly IntPtr Entity;
        /// <summary>
        /// Raised by the engine with the event's name, its context and the context's size.
        /// </summary>
        public event Action<string, IntPtr, uint> EventRaised;

        private ReflectionType(string name, IntPtr entity)
        {
            Name = name;
            Entity = entity;
        }

        /// <summary>
        /// One instance a name; null when the engine has no type of that name.
        /// </summary>
        public static ReflectionType GetType(string name)
        {
            if (_Types.TryGetValue(name, out var type))
                return type;
            var entity = MatthewMain.Ghost.GetTypeEntity(name);
            if (entity == IntPtr.Zero)
                return null;
            type = new ReflectionType(name, entity);
            MatthewMain.Ghost.CacheType(entity, GCHandle.ToIntPtr(GCHandle.Alloc(type)));
            _Types.Add(name, type);
            return type;
        }

        /// <summary>
        /// The instance that the engine's cache holds for a type entity; null when it holds none.
        /// </summary>
        private static ReflectionType FromEntity(IntPtr entity)
        {
            var tag = MatthewMain.Ghost.TypeCache(entity);
            return tag == IntPtr.Zero ? null : (ReflectionType)GCHandle.FromIntPtr(tag).Target;
        }

        public static Dictionary<string, Type> PerformReplication()
        {
            return new Dictionary<string, Type> { { "ResourceItem", typeof(AssetItem) } };
        }

        /// <summary>
        /// A new object of the class that replicates this type, for a native instance; null for a
        /// zero pointer or a type that no class replicates.
        /// </summary>
        public object ConnectManagedData(IntPtr data)
        {
            if (data == IntPtr.Zero || !MatthewMain.Ghost.Replicator.TryGetValue(Name, out var replica))
                return null;
            return Activator.CreateInstance(replica, data);
        }

        public static unsafe object GenericDataToObject(IntPtr data, IntPtr type)
        {
            var reflection = FromEntity(type);
            switch (reflection?.Name)
            {
                case null: return null;
                case "int": return Marshal.ReadInt32(data);
                case "float": return *(float*)data.ToPointer();
                case "bool": return Marshal.ReadByte(data) != 0;
                case "string": return MatthewMain.Ghost.FromNativeString(data);
                case "wstring": return MatthewMain.Ghost.FromNativeWString(data);
                case "name": return MatthewMain.Ghost.FromNativeName(data);
                default: return reflection.ConnectManagedData(data);
            }
        }

        /// <summary>
        /// Returns 1 when a handler of the type took the event, else 0.
        /// </summary>
        public static int RaiseEvent(IntPtr type, IntPtr context, uint size, int key)
        {
            var handler = FromEntity(type)?.EventRaised;
            if (handler == null)
                return 0;
            handler(EventNames[key], context, size);
            return 1;
        }

        public static void FinalizeType(IntPtr type, IntPtr tag)
        {
            var handle = GCHandle.FromIntPtr(tag);
            _Types.Remove(((ReflectionType)handle.Target).Name);
            handle.Free();
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Matthew.Model
{
    /// <summary>
    /// The managed side of an engine property, kept in the engine's property cache like
    /// ReflectionType.
    /// </summary>
    public class PropertyModel
    {
        public readonly IntPtr Entity;

        private PropertyModel(IntPtr entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// The one instance for a property of the type; null when the type has no such property.
        /// </summary>
        public static PropertyModel GetProperty(ReflectionType type, string name)
        {
            var prop = MatthewMain.Ghost.GetProperty(type.Entity, name);
            if (prop == IntPtr.Zero)
                return null;
            var tag = MatthewMain.Ghost.PropertyCache(prop);
            if (tag != IntPtr.Zero)
                return (PropertyModel)GCHandle.FromIntPtr(tag).Target;
            var model = new PropertyModel(prop);
            MatthewMain.Ghost.CacheProperty(prop, GCHandle.ToIntPtr(GCHandle.Alloc(model)));
            return model;
        }

        public static void FinalizeProperty(IntPtr prop, IntPtr tag)
        {
            GCHandle.FromIntPtr(tag).Free();
        }
    }
}

using System;

namespace Matthew.Resources
{
    /// <summary>
    /// The managed side of a native resource item.
    /// </summary>
    public class AssetItem
    {
        private readonly IntPtr _Ptr;

        public AssetItem(IntPtr ptr)
        {
            _Ptr = ptr;
        }

        public IntPtr GetPtr() => _Ptr;
    }
}

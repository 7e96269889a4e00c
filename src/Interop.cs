using Matthew;
using Matthew.Core;
using System;


namespace Mark
{
    /// <summary>
    /// Represents a response mapped to a managed delegate.
    /// </summary>
    public delegate void ManagedDelegate(IntPtr args);

    /// <summary>
    /// Represents an object that can be registered as a response.
    /// </summary>
    public interface IResponse : IDisposable
    {
        /// <summary>
        /// Extracts a reply sent from the native system.
        /// </summary>
        IntPtr Extract();
    }
}

/*
 * Declares what the editor can do with an engine-rendered view (its id, window handle, cursor,
 * focus, size and closing) and the cursor shapes it can set.
 */
using System;

namespace Matthew
{
    /// <summary>
    /// A view that the engine renders into.
    /// </summary>
    public interface IRenderView
    {
        IntPtr ViewId { get; }
        IntPtr ViewHandle { get; }
        void SetCursor(RenderViewCursor type);
        void SetFocus();
        void UpdateSize();
        void CloseView();
    }

    public interface ISharedRenderView
    {
    }

    public enum RenderViewCursor
    {
        Arrow,
        Hand,
        Cross,
        IBeam,
        SizeAll,
        SizeNS,
        SizeWE,
        Wait,
        None
    }
}

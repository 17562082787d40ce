using System.Windows;

namespace Lorvedor.PluginFramework.Interfaces
{
    /// <summary>
    /// What a view tells its visualizer about the mouse, in normalised image coordinates.
    /// </summary>
    public interface IVisualizer : IRoiBearer
    {
        /// <summary>
        /// Where a drag started; (-1, -1) when none.
        /// </summary>
        Point mouseDown { get; set; }

        /// <summary>
        /// Where the mouse is; (-1, -1) when outside the image.
        /// </summary>
        Point mousePos { get; set; }

        /// <summary>
        /// The mouse position in pixels of an image of that resolution, or -1, -1.
        /// </summary>
        void getMousePos(int xRes, int yRes, out int x, out int y);

        /// <summary>
        /// The drag ended: the region becomes the dragged rectangle.
        /// </summary>
        void roiDragEnd();
    }
}

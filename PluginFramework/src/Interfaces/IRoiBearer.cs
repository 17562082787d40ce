using LorvedorTofApiExt.Classes;

namespace Lorvedor.PluginFramework.Interfaces
{
    /// <summary>
    /// Holds the region of interest that its views draw and change.
    /// </summary>
    public interface IRoiBearer
    {
        Roi getRoi();

        /// <summary>
        /// Sets the region from two corners in normalised coordinates.
        /// </summary>
        void setRoi(double startX, double startY, double endX, double endY);

        /// <summary>
        /// The rectangle being dragged, or null.
        /// </summary>
        Roi getDragRect();
    }
}

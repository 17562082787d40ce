using System.Windows.Controls.Primitives;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A uniform grid with a given number of columns, filled row by row.
    /// </summary>
    public class UniformGridWithOrientation : UniformGrid
    {
    }
}

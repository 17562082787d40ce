// Stands in for the camera library LorvedorTofApiExt and its device: the lens calibration.
using System;

namespace LorvedorTofApiExt.Classes
{
    /// <summary>
    /// Focal lengths and principal point in pixels, radial (k) and tangential (p) distortion.
    /// </summary>
    public class IntrinsicData
    {
        public double fx, fy, cx, cy, k1, k2, k3, p1, p2;

        public override string ToString()
        {
            return "fx = " + fx + Environment.NewLine + "fy = " + fy + Environment.NewLine +
                   "cx = " + cx + Environment.NewLine + "cy = " + cy + Environment.NewLine +
                   "k1 = " + k1 + Environment.NewLine + "k2 = " + k2 + Environment.NewLine + "k3 = " + k3 + Environment.NewLine +
                   "p1 = " + p1 + Environment.NewLine + "p2 = " + p2;
        }
    }

    /// <summary>
    /// Position of the lens in millimetres and its rotation in degrees.
    /// </summary>
    public class ExtrinsicData
    {
        public double tx, ty, tz, rx, ry, rz;

        public override string ToString()
        {
            return "translation [mm] = (" + tx + ", " + ty + ", " + tz + ")" + Environment.NewLine +
                   "rotation [deg] = (" + rx + ", " + ry + ", " + rz + ")";
        }
    }
}

// Stands in for the camera library LorvedorTofApiExt and its device: a region of interest in
// normalised image coordinates ([0,1) in both directions).
using System;
using System.Windows;

namespace LorvedorTofApiExt.Classes
{
    [Serializable]
    public class Roi
    {
        private readonly double startX_, startY_, endX_, endY_;

        public Roi(double startX, double startY, double endX, double endY)
        {
            startX_ = startX;
            startY_ = startY;
            endX_ = endX;
            endY_ = endY;
        }

        public Roi(Point start, Point end) : this(start.X, start.Y, end.X, end.Y)
        {
        }

        /// <summary>
        /// No region; a new object each time.
        /// </summary>
        public static Roi none => new Roi(-1, -1, -1, -1);

        public bool isValid => isValid2(startX_, startY_, endX_, endY_);

        public static bool isValid2(double startX, double startY, double endX, double endY)
        {
            return inRange(startX) && inRange(startY) && inRange(endX) && inRange(endY);
        }

        public bool Equals(double startX, double startY, double endX, double endY)
        {
            return startX_ == startX && startY_ == startY && endX_ == endX && endY_ == endY;
        }

        public override bool Equals(object obj)
        {
            return obj is Roi other && Equals(other.startX_, other.startY_, other.endX_, other.endY_);
        }

        public override int GetHashCode()
        {
            return startX_.GetHashCode() ^ startY_.GetHashCode() * 3 ^ endX_.GetHashCode() * 7 ^ endY_.GetHashCode() * 11;
        }

        /// <summary>
        /// The region in pixels of an image of that resolution, corners in either order, bounds
        /// inclusive.
        /// </summary>
        public void calcAbsolute(int xRes, int yRes, out int minX, out int minY, out int maxX, out int maxY)
        {
            minX = pixel(Math.Min(startX_, endX_), xRes);
            maxX = pixel(Math.Max(startX_, endX_), xRes);
            minY = pixel(Math.Min(startY_, endY_), yRes);
            maxY = pixel(Math.Max(startY_, endY_), yRes);
        }

        private static bool inRange(double v) => v >= 0 && v < 1;

        private static int pixel(double v, int res) => Math.Max(0, Math.Min(res - 1, (int)(v * res)));
    }
}

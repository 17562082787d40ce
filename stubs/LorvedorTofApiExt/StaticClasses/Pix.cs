// Stands in for the camera library LorvedorTofApiExt and its device: pixel value texts and colours.
using System;
using LorvedorTofApiExt.Enums;

namespace LorvedorTofApiExt.StaticClasses
{
    public static class Pix
    {
        public static string toString(double value)
        {
            return value.ToString("G5");
        }

        public static string toString(double value, Unit unit)
        {
            switch (unit)
            {
                case Unit.Meter: return value.ToString("0.000") + " m";
                case Unit.Radian: return value.ToString("0.000") + " rad";
                default: return toString(value);
            }
        }

        /// <summary>
        /// The colour (0xAARRGGBB) at position t (0..1) of the palette; BWR runs blue, white, red.
        /// </summary>
        public static uint paletteColor(ColorPalette palette, double t)
        {
            t = Math.Max(0, Math.Min(1, t));
            byte r, g, b;
            if (t < 0.5)
            {
                r = g = (byte)(255 * t * 2);
                b = 255;
            }
            else
            {
                r = 255;
                g = b = (byte)(255 * (1 - t) * 2);
            }
            return 0xFF000000 | ((uint)r << 16) | ((uint)g << 8) | b;
        }
    }
}

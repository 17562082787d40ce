// Stands in for the camera library LorvedorTofApiExt and its device: a value range for colouring.
using System;

namespace LorvedorTofApiExt.Classes
{
    public class MinMaxRange
    {
        private readonly double min_;
        private readonly double max_;

        public MinMaxRange(double min, double max)
        {
            min_ = min;
            max_ = max;
        }

        public T min<T>() => (T)Convert.ChangeType(min_, typeof(T));
        public T max<T>() => (T)Convert.ChangeType(max_, typeof(T));
    }
}

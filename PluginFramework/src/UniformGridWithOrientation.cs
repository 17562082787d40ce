using System;
using System.Windows;
using System.Windows.Controls;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A uniform grid with a given number of columns that fills row by row (Horizontal) or column
    /// by column (Vertical).
    /// </summary>
    public class UniformGridWithOrientation : Panel
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns), typeof(int), typeof(UniformGridWithOrientation),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(UniformGridWithOrientation),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange));

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private int columns => Math.Max(1, Columns);
        private int rows => Math.Max(1, (InternalChildren.Count + columns - 1) / columns);

        protected override Size MeasureOverride(Size availableSize)
        {
            var cell = new Size(availableSize.Width / columns, availableSize.Height / rows);
            double width = 0, height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(cell);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width * columns, height * rows);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double cellWidth = finalSize.Width / columns, cellHeight = finalSize.Height / rows;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int row = Orientation == Orientation.Horizontal ? i / columns : i % rows;
                int column = Orientation == Orientation.Horizontal ? i % columns : i / rows;
                InternalChildren[i].Arrange(new Rect(column * cellWidth, row * cellHeight, cellWidth, cellHeight));
            }
            return finalSize;
        }
    }
}

// Replaces the outside utility library SysafenExtensions: a plain XY line chart that draws the
// series it is given, as the EVK plugin's ADC sample-point result uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SysafenExtensions.Graphing
{
    public class GraphSimple : UserControl
    {
        private class Series
        {
            public string name;
            public double[] x;
            public double[] y;
            public Brush brush;
        }

        private readonly List<Series> series_ = new List<Series>();
        private readonly Canvas canvas_ = new Canvas() { ClipToBounds = true, Background = Brushes.White };
        private readonly StackPanel legend_ = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        private readonly TextBlock yMin_ = new TextBlock();
        private readonly TextBlock yMax_ = new TextBlock();
        private readonly TextBlock xMin_ = new TextBlock();
        private readonly TextBlock xMax_ = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Right };
        private double? minX_;
        private double? maxX_;

        public GraphSimple(string title, string xAxisLabel, string yAxisLabel)
        {
            var grid = new Grid() { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star), MinHeight = 200 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            add(grid, new TextBlock() { Text = title, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center }, 0, 2);
            add(grid, new TextBlock() { Text = yAxisLabel, VerticalAlignment = VerticalAlignment.Center, LayoutTransform = new RotateTransform(-90) }, 1, 0);
            var yScale = new DockPanel() { Margin = new Thickness(4, 0, 4, 0) };
            DockPanel.SetDock(yMax_, Dock.Top);
            DockPanel.SetDock(yMin_, Dock.Bottom);
            yScale.Children.Add(yMax_);
            yScale.Children.Add(yMin_);
            yScale.Children.Add(new Border());
            add(grid, yScale, 1, 1);
            add(grid, new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = canvas_, MinWidth = 300 }, 1, 2);
            var xScale = new Grid();
            xScale.Children.Add(xMin_);
            xScale.Children.Add(xMax_);
            add(grid, xScale, 2, 2);
            add(grid, new TextBlock() { Text = xAxisLabel, HorizontalAlignment = HorizontalAlignment.Center }, 3, 2);
            add(grid, legend_, 4, 2);
            Content = grid;

            canvas_.SizeChanged += (s, e) => redraw();
        }

        /// <summary>
        /// Adds a series; the calls add up. An empty name leaves it out of the legend.
        /// </summary>
        public void showGraph(string name, double[] x, double[] y, string colorName)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorName));
            series_.Add(new Series() { name = name, x = x, y = y, brush = brush });
            if (!string.IsNullOrEmpty(name))
                legend_.Children.Add(new TextBlock() { Text = "— " + name, Foreground = brush, Margin = new Thickness(6, 0, 6, 0) });
            redraw();
        }

        public void setMinMaxX(double min, double max)
        {
            minX_ = min;
            maxX_ = max;
            redraw();
        }

        private static void add(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        private void redraw()
        {
            canvas_.Children.Clear();
            if (series_.Count == 0)
                return;
            double x0 = minX_ ?? series_.Min(s => s.x.Min());
            double x1 = maxX_ ?? series_.Max(s => s.x.Max());
            double y0 = series_.Min(s => s.y.Min());
            double y1 = series_.Max(s => s.y.Max());
            if (y1 <= y0) { y0 -= 1; y1 += 1; }
            if (x1 <= x0) { x1 = x0 + 1; }
            double margin = (y1 - y0) * 0.05;
            y0 -= margin;
            y1 += margin;
            xMin_.Text = x0.ToString("G4");
            xMax_.Text = x1.ToString("G4");
            yMin_.Text = y0.ToString("G4");
            yMax_.Text = y1.ToString("G4");

            double width = canvas_.ActualWidth, height = canvas_.ActualHeight;
            foreach (Series s in series_)
            {
                var line = new Polyline() { Stroke = s.brush, StrokeThickness = 1.5 };
                for (int i = 0; i < Math.Min(s.x.Length, s.y.Length); i++)
                    line.Points.Add(new Point((s.x[i] - x0) / (x1 - x0) * width, height - (s.y[i] - y0) / (y1 - y0) * height));
                canvas_.Children.Add(line);
            }
        }
    }
}

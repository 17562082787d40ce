// Replaces the outside utility library SysafenExtensions: the menu-item factory CyveTro's settings
// menu uses.
using System.Windows;
using System.Windows.Controls;

namespace SysafenExtensions
{
    public static class WpfUtils
    {
        /// <summary>
        /// A menu item with the header, the given height, an optional icon and an optional click
        /// handler.
        /// </summary>
        public static MenuItem newMenuItem(string header, double height, object icon, RoutedEventHandler click)
        {
            var item = new MenuItem() { Header = header, Height = height, Icon = icon };
            if (click != null)
                item.Click += click;
            return item;
        }
    }
}

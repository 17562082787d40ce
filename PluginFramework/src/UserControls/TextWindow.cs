/*
 * Shows text in a 500 by 500 window with a read-only, scrollable monospaced box; set replaces the
 * title and the whole text, and can be called again on the same window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lorvedor.PluginFramework.UserControls
{
    /// <summary>
    /// A window that shows a block of text.
    /// </summary>
    public class TextWindow : Window
    {
        private readonly TextBox text_ = new TextBox()
        {
            IsReadOnly = true,
            FontFamily = new FontFamily("Consolas"),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        };

        public TextWindow()
        {
            Width = 500;
            Height = 500;
            Content = text_;
        }

        public void set(string title, string text)
        {
            Title = title;
            text_.Text = text;
        }
    }
}

/*
 * Text that stays hidden on the page until IsOpen is set: the control starts collapsed, and each
 * change to IsOpen sets Visibility to match, while Text reads and writes the inner wrapping
 * TextBlock.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppCore
{
    /// <summary>
    /// A quiet message on the page: its text shows while it is open.
    /// </summary>
    public class SilentNotification : UserControl
    {
        private readonly TextBlock text = new TextBlock() { TextWrapping = TextWrapping.Wrap };
        private bool isOpen;

        public SilentNotification()
        {
            Content = text;
            Visibility = Visibility.Collapsed;
        }

        public string Text
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}

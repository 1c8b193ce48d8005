// Stand-in of the phone itself: starts the app as the phone does (App, its RootFrame, the first
// page), takes a person's commands and shows the page as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using MyTimeline;

namespace Emulator
{
    public class Phone
    {
        public const string Help = "commands: tap NAME|PATH, select NAME INDEX, set NAME PROPERTY VALUE, bar TEXT, hold LIST INDEX HEADER, move NAME, choose [FILE], back, wait SECONDS";

        public Phone(string startUri)
        {
            App = new App();
            PhoneApplicationService.Current.RaiseLaunching();
            App.RootFrame.Navigate(new Uri(startUri, UriKind.Relative));
            Dispatcher.RunPending();
        }

        public App App { get; private set; }
        public bool Closed { get; private set; }
        public PhoneApplicationPage Page { get { return (PhoneApplicationPage)App.RootFrame.Content; } }

        /// <summary>Runs one command, then the UI work it queued.</summary>
        public void Do(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (words[0])
                {
                    case "tap":
                        var element = OnScreen(words[1]);
                        if (element is Button) ((Button)element).RaiseClick();
                        else
                        {
                            // A real touch is routed by hit-testing to the topmost element under
                            // the finger. Here, a tap on anything but a button raises down and up
                            // straight on the named element, at its margin corner plus one.
                            var point = new Point(element.Margin.Left + 1, element.Margin.Top + 1);
                            element.RaiseMouse("down", point);
                            element.RaiseMouse("up", point);
                        }
                        break;
                    case "select":
                        ((Selector)OnScreen(words[1])).SelectedIndex = int.Parse(words[2]);
                        break;
                    case "set":
                        var target = OnScreen(words[1]);
                        var property = target.GetType().GetProperty(words[2]);
                        string text = rest.Substring(words[1].Length).Trim().Substring(words[2].Length).Trim();
                        property.SetValue(target, ConvertText(text, property.PropertyType));
                        break;
                    case "bar":
                        var bar = Page.ApplicationBar;
                        var item = bar == null ? null : bar.Buttons.Concat(bar.MenuItems).Cast<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == rest);
                        if (item == null) throw new ArgumentException("no app bar item " + rest);
                        item.RaiseClick();
                        break;
                    case "hold":
                        var list = (ItemsControl)OnScreen(words[1]);
                        var menu = ContextMenuService.GetContextMenu(list.ItemContainers[int.Parse(words[2])]);
                        menu.IsOpen = true;
                        string header = string.Join(" ", words.Skip(3));
                        var menuItem = menu.Items.OfType<MenuItem>().FirstOrDefault(m => (string)m.Header == header);
                        menu.IsOpen = false;
                        if (menuItem == null) throw new ArgumentException("no menu item " + header);
                        menuItem.RaiseClick();
                        break;
                    case "move":
                        var moved = OnScreen(words[1]);
                        var viewer = moved as ScrollViewer;
                        if (viewer != null) viewer.HorizontalOffset = viewer.ScrollableWidth;
                        moved.RaiseMouse("move", new Point(moved.Margin.Left + 1, moved.Margin.Top + 1));
                        break;
                    case "choose":
                        if (!PhotoChooserTask.Choose(rest.Length == 0 ? null : rest)) Console.WriteLine("[photo chooser] not open");
                        break;
                    case "back":
                        if (App.RootFrame.CanGoBack) App.RootFrame.GoBack();
                        else
                        {
                            PhoneApplicationService.Current.RaiseClosing();
                            Closed = true;
                        }
                        break;
                    case "wait":
                        Dispatcher.Run(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
                Dispatcher.RunPending();
            }
            catch (Exception e)
            {
                if (e is System.Reflection.TargetInvocationException) e = e.InnerException;
                Console.WriteLine("[error] " + e.Message);
                if (!(e is ArgumentException || e is IndexOutOfRangeException)) App.RaiseUnhandledException(e);
            }
        }

        private static object ConvertText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>An element by name, or by path: a name and child indexes, "objGrid/12".</summary>
        public FrameworkElement Find(string nameOrPath)
        {
            string[] parts = nameOrPath.Split('/');
            var element = Page.FindName(parts[0]) as FrameworkElement ?? All(Page).FirstOrDefault(e => e.Name == parts[0]);
            if (element == null) throw new ArgumentException("nothing named " + parts[0]);
            foreach (var index in parts.Skip(1)) element = element.LogicalChildren.ElementAt(int.Parse(index));
            return element;
        }

        /// <summary>An element a person can reach: none of it or its parents collapsed or in a closed popup.</summary>
        private FrameworkElement OnScreen(string nameOrPath)
        {
            var element = Find(nameOrPath);
            for (var e = element; e != null; e = e.Parent as FrameworkElement)
                if (e.Visibility == Visibility.Collapsed || e is Popup && !((Popup)e).IsOpen)
                    throw new ArgumentException(nameOrPath + " is not on the screen");
            return element;
        }

        private static IEnumerable<FrameworkElement> All(FrameworkElement root)
        {
            return new[] { root }.Concat(root.LogicalChildren.SelectMany(All));
        }

        /// <summary>The page as text: what is visible, with names or paths, texts, values, colours and positions.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            if (Closed) return "(the app is closed)";
            screen.AppendLine("== " + Page.GetType().Name + " ==");
            Print(Page, Page.GetType().Name, 0, screen);
            var bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                screen.Append("app bar:");
                foreach (ApplicationBarMenuItem button in bar.Buttons) screen.Append(" [" + button.Text + "]");
                if (bar.MenuItems.Count > 0) screen.Append("  menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
                screen.AppendLine();
            }
            return screen.ToString();
        }

        private static void Print(FrameworkElement element, string id, int depth, StringBuilder screen)
        {
            if (element.Visibility == Visibility.Collapsed || element is Popup && !((Popup)element).IsOpen || element is ContextMenu) return;
            if (!string.IsNullOrEmpty(element.Name)) id = element.Name;
            screen.Append(new string(' ', depth * 2)).Append(id).Append(' ').Append(element.GetType().Name).Append(Describe(element)).AppendLine();
            var items = element as ItemsControl;
            if (items != null && items.Items.Cast<object>().Any(i => !(i is FrameworkElement)))
            {
                if (items is ListPicker) return;
                for (int i = 0; i < items.Items.Count; i++)
                    screen.Append(new string(' ', depth * 2 + 2)).Append('[').Append(i).Append("] ").AppendLine(ItemText(items, i));
                return;
            }
            int index = 0;
            foreach (var child in element.LogicalChildren)
                Print(child, id + "/" + index++, depth + 1, screen);
        }

        private static string ItemText(ItemsControl list, int index)
        {
            if (index >= list.ItemContainers.Count) return Convert.ToString(list.Items[index]);
            var texts = All(list.ItemContainers[index]).OfType<TextBlock>().Where(t => !string.IsNullOrEmpty(t.Text)).Select(t => t.Text);
            var image = All(list.ItemContainers[index]).OfType<Image>().Select(i => Picture(i.Source)).FirstOrDefault();
            return string.Join(" | ", texts) + (image == null ? "" : "  (" + image + ")");
        }

        private static string Picture(ImageSource source)
        {
            var bitmap = source as BitmapSource;
            if (bitmap == null) return null;
            var image = bitmap as BitmapImage;
            return image != null && image.UriSource != null ? image.UriSource.OriginalString : "picture " + bitmap.PixelWidth + "x" + bitmap.PixelHeight;
        }

        private static string Describe(FrameworkElement element)
        {
            var parts = new List<string>();
            var text = element.GetType().GetProperty("Text");
            if (text != null && text.PropertyType == typeof(string) && !(element is AppCore.SilentNotification))
                parts.Add("\"" + text.GetValue(element) + "\"");
            if (element is Button) parts.Add("\"" + ((Button)element).Content + "\"");
            var header = element.GetType().GetProperty("Header") ?? element.GetType().GetProperty("Title");
            if (header != null && header.GetValue(element) != null) parts.Add("header \"" + header.GetValue(element) + "\"");
            if (element is DatePicker) parts.Add("value " + string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}", ((DatePicker)element).Value));
            var selector = element as Selector;
            if (selector != null && selector.SelectedIndex >= 0) parts.Add("selected [" + selector.SelectedIndex + "] " + ItemText(selector, selector.SelectedIndex));
            if (element is Image && Picture(((Image)element).Source) != null) parts.Add("(" + Picture(((Image)element).Source) + ")");
            var background = element.GetType().GetProperty("Background");
            var brush = background == null ? null : background.GetValue(element) as SolidColorBrush;
            if (brush != null) parts.Add("bg " + brush.Color);
            if (element.Margin.Left != 0 || element.Margin.Top != 0) parts.Add("at " + element.Margin.Left + "," + element.Margin.Top);
            if (element is PerformanceProgressBar && ((PerformanceProgressBar)element).IsIndeterminate) parts.Add("busy");
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }
    }
}

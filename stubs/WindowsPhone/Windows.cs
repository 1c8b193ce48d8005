// Stand-in of the phone platform: the core of Silverlight for Windows Phone (System.Windows).
// Plain properties and events only; no layout, drawing or styling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.UI; } }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap, NoWrap }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) : this() { X = x; Y = y; }
    }

    public struct Duration
    {
        public TimeSpan TimeSpan { get; private set; }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration { TimeSpan = timeSpan }; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ResourceDictionary : Dictionary<object, object> { }

    /// <summary>Keeps its XAML and makes a new element tree each time it is loaded.</summary>
    public class DataTemplate : DependencyObject
    {
        internal XElement Xaml;
        internal object Component;

        internal FrameworkElement LoadContent(FrameworkElement parent)
        {
            return (FrameworkElement)XamlLoader.Create(Xaml, new XamlLoader.Context(Component), parent);
        }
    }

    public abstract class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;

        /// <summary>A finger put down, lifted or moved at a point: the emulator's tap and move.</summary>
        public void RaiseMouse(string which, Point point)
        {
            var args = new MouseButtonEventArgs(point);
            if (which == "down" && MouseLeftButtonDown != null) MouseLeftButtonDown(this, args);
            if (which == "up" && MouseLeftButtonUp != null) MouseLeftButtonUp(this, args);
            if (which == "move" && MouseMove != null) MouseMove(this, args);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool dataContextSet;
        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>
        /// MaxHeight starts at 0 in this stub, where Silverlight's default is positive infinity.
        /// </summary>
        public double MaxHeight { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }

        /// <summary>Inherited from the parent unless set here; setting it evaluates the bindings below again.</summary>
        public object DataContext
        {
            get
            {
                if (dataContextSet) return dataContext;
                var parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set
            {
                dataContext = value;
                dataContextSet = true;
                UpdateBindings();
            }
        }

        internal void UpdateBindings()
        {
            foreach (var binding in Bindings.ToArray()) binding.Update();
            foreach (var child in LogicalChildren) child.UpdateBindings();
        }

        /// <summary>The elements this one holds: the emulator's screen walks them.</summary>
        public virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var menu = Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(this);
                if (menu != null) yield return menu;
            }
        }

        public object FindName(string name)
        {
            object found;
            if (NameScope.TryGetValue(name, out found)) return found;
            var parent = Parent as FrameworkElement;
            return parent == null ? null : parent.FindName(name);
        }

        /// <summary>Makes this element the parent of the child, when the child is an element.</summary>
        internal T Adopt<T>(T child)
        {
            var element = child as FrameworkElement;
            if (element != null) element.Parent = this;
            return child;
        }

        internal object FindResource(object key)
        {
            object found;
            if (Resources.TryGetValue(key, out found)) return found;
            var parent = Parent as FrameworkElement;
            if (parent != null) return parent.FindResource(key);
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out found) ? found : null;
        }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception, bool handled) { ExceptionObject = exception; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            var accent = Color.FromArgb(255, 27, 161, 226);
            var foreground = Colors.White;
            // Only these few theme resources exist, with a fixed accent colour; the phone supplies
            // many more and takes the accent from the theme the user chose.
            Resources = new ResourceDictionary
            {
                { "PhoneAccentColor", accent }, { "PhoneAccentBrush", new SolidColorBrush(accent) },
                { "PhoneForegroundColor", foreground }, { "PhoneForegroundBrush", new SolidColorBrush(foreground) },
                { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(255, 31, 31, 31)) },
                { "PhoneSubtleBrush", new SolidColorBrush(Color.FromArgb(153, 255, 255, 255)) },
                { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
                { "PhoneFontSizeNormal", 20.0 },
                { "PhoneFontSizeLarge", 32.0 },
            };
            // The phone makes these folders in every app's isolated store.
            using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Shared/ShellContent");
                store.CreateDirectory("shared/transfers");
            }
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Tells the app of an exception that nothing caught; false when it has no handler.</summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            if (UnhandledException == null) return false;
            UnhandledException(this, new ApplicationUnhandledExceptionEventArgs(exception, false));
            return true;
        }

        /// <summary>Reads the XAML embedded at "/Assembly;component/Path.xaml" and fills the component from it.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, XamlLoader.Read(resourceLocator.OriginalString, component.GetType().Assembly));
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>Prints the box; with OKCancel the next input line answers it: "ok" is OK, anything else Cancel.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[message] " + (caption == "" ? "" : caption + ": ") + messageBoxText);
            // With OK this returns at once, where the phone's box blocks until the user dismisses
            // it.
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            Console.WriteLine("[message] answer ok or cancel:");
            string answer = Console.ReadLine();
            return answer != null && answer.Trim().Equals("ok", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public static class Clipboard
    {
        private static string text;

        public static void SetText(string text)
        {
            Clipboard.text = text;
            Console.WriteLine("[clipboard] " + text);
        }

        public static string GetText() { return text; }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point point;
        public MouseEventArgs(Point point) { this.point = point; }
        /// <summary>
        /// The relativeTo argument is ignored, so every element gets the same point; the platform
        /// gives the position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return point; }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point point) : base(point) { }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Resources
{
    internal class ResourcesPlaceholder { }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread: work queued here runs when the emulator (or a test) pumps it.</summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Returns nothing, where the platform's BeginInvoke returns a DispatcherOperation, and the
        /// queued work runs only when RunPending or Run is called, not on its own.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
        }

        /// <summary>Runs the queued work, and what it queues in turn, until the queue is empty.</summary>
        public static void RunPending()
        {
            while (true)
            {
                Action next;
                lock (UI.queue)
                {
                    if (UI.queue.Count == 0) return;
                    next = UI.queue.Dequeue();
                }
                next();
            }
        }

        /// <summary>Runs queued work as it comes for the given time.</summary>
        public static void Run(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            do
            {
                RunPending();
                System.Threading.Thread.Sleep(20);
            } while (DateTime.UtcNow < end);
            RunPending();
        }
    }
}

namespace System.Windows.Ink
{
    internal class InkPlaceholder { }
}

namespace System.Windows.Documents
{
    internal class DocumentsPlaceholder { }
}

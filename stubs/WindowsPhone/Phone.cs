// Stand-in of the phone platform: Microsoft.Phone (shell, tasks, device, store licence, background
// transfers), the phone toolkit's controls and the ad control. What the phone would open or show
// is printed on the terminal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    /// <summary>A picker: with items, one is always selected, the first by default.</summary>
    public class ListPicker : Selector
    {
        public string Header { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime) { OldDateTime = oldDateTime; NewDateTime = newDateTime; }
        public DateTime? OldDateTime { get; private set; }
        public DateTime? NewDateTime { get; private set; }
    }

    public class DatePicker : Control
    {
        private DateTime? value = DateTime.Now.Date;

        public string Header { get; set; }
        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                var old = this.value;
                this.value = value;
                if (old != value && ValueChanged != null) ValueChanged(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        public void RaiseClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class ContextMenu : ItemsControl
    {
        private bool isOpen;
        public event RoutedEventHandler Opened;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                // Only opening raises an event here; the toolkit's ContextMenu also has a Closed
                // event, which this stub lacks.
                if (value && Opened != null) Opened(this, new RoutedEventArgs());
            }
        }
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return menus.TryGetValue(element, out menu) ? menu : null;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
            value.Parent = element;
        }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Panorama : ItemsControl
    {
        public object Title { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }

    public class ApplicationBar
    {
        /// <summary>
        /// No limit here, while the platform throws when more than four icon buttons are added.
        /// </summary>
        public List<object> Buttons { get; } = new List<object>();
        public List<object> MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public ApplicationBarMode Mode { get; set; }
        public Color BackgroundColor { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>
        /// Unlike the platform's class, which raises Click only when the user taps, this public
        /// method raises it from code; MenuItem.RaiseClick and Button.RaiseClick differ the same
        /// way.
        /// </summary>
        public void RaiseClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Nothing in this stub raises Activated or Deactivated, which the phone raises when the
        /// app is resumed or sent to the background.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        /// <summary>The phone starting the app, and closing it.</summary>
        public void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        public void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
    }

    /// <summary>Tiles pinned to the start screen, kept while the app runs.</summary>
    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile>();

        public Uri NavigationUri { get; private set; }
        internal ShellTileData Data;

        /// <summary>
        /// Starts empty here, while on the phone the first active tile is always the app's own
        /// primary tile.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles { get { lock (tiles) return tiles.ToList(); } }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (tiles)
            {
                if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                    throw new InvalidOperationException("Tiles can only be created once for each URI.");
                tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
            }
            var standard = initialData as StandardTileData;
            // The app keeps running after pinning here; on the phone Create sends the user to the
            // start screen.
            Console.WriteLine("[tile] pinned \"" + initialData.Title + "\" picture " + (standard == null ? "" : standard.BackgroundImage.OriginalString) + " opens " + navigationUri.OriginalString);
        }

        public void Delete()
        {
            lock (tiles) tiles.Remove(this);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }
    public enum MarketplaceContentType { Applications, Music }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
        public string OriginalFileName { get; set; }
    }

    /// <summary>Waits for the emulator's "choose FILE" (or "choose" alone to cancel).</summary>
    public class PhotoChooserTask
    {
        private static PhotoChooserTask waiting;

        /// <summary>
        /// Stored but unused, whereas on the phone a set width and height make the chooser crop the
        /// photo to that size.
        /// </summary>
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            waiting = this;
            Console.WriteLine("[photo chooser] pick a picture: choose FILE");
        }

        /// <summary>Answers the waiting chooser with a file, or cancels it with null; false when none waits.</summary>
        public static bool Choose(string file)
        {
            var task = waiting;
            if (task == null) return false;
            var result = new PhotoResult { TaskResult = TaskResult.Cancel };
            if (file != null)
            {
                result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = File.OpenRead(file), OriginalFileName = Path.GetFullPath(file) };
            }
            waiting = null;
            if (task.Completed != null) task.Completed(task, result);
            return true;
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { Console.WriteLine("[browser] " + Uri); }
    }

    public class ShareLinkTask
    {
        public Uri LinkUri { get; set; }
        public void Show() { Console.WriteLine("[share link] " + LinkUri); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Console.WriteLine("[store] review page of this app"); }
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { Console.WriteLine("[store] detail page of this app"); }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>"DeviceUniqueId": 20 bytes, the same on every start on this machine.</summary>
        public static object GetValue(string propertyName)
        {
            // Other names, which the platform answers (such as DeviceName or DeviceTotalMemory),
            // give null here.
            if (propertyName != "DeviceUniqueId") return null;
            string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(machine));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store licence: always trial. Only a test's own call may set it otherwise.</summary>
    public sealed class LicenseInformation
    {
        internal static bool Trial = true;

        public bool IsTrial() { return Trial; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>The ad control: a plain control that shows no ads.</summary>
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
    }
}

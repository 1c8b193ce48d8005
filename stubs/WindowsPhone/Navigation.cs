// Stand-in of the phone platform: pages, the frame and navigation (System.Windows.Navigation,
// Microsoft.Phone.Controls). Navigation is queued on the UI thread, as on the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only two modes here, while the platform also has Forward and Refresh.
    /// </summary>
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the platform's, these arguments have no Cancel property, so a page cannot stop a
        /// navigation from OnNavigatingFrom.
        /// </summary>
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public bool CanGoBack { get { return frame.CanGoBack; } }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }
    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        internal Uri Source;

        /// <summary>
        /// There is no OnNavigatedFrom to override here, so a page being left gets only
        /// OnNavigatingFrom.
        /// </summary>
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    /// <summary>Shows one page at a time: "/Page.xaml?query" in the app's assembly, or "/Assembly;component/Page.xaml".</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(delegate { Show(source); });
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(delegate
            {
                // An empty back stack is ignored here, whereas the platform throws
                // InvalidOperationException when GoBack is called while CanGoBack is false.
                if (backStack.Count == 0) return;
                var page = backStack.Pop();
                Leave(page.Source, NavigationMode.Back);
                Enter(page, NavigationMode.Back);
            });
        }

        private void Show(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            PhoneApplicationPage page;
            try
            {
                var xaml = XamlLoader.Read(parts[0], Application.Current.GetType().Assembly);
                string className = xaml.Attribute(XName.Get("Class", XamlLoader.X)).Value;
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException ? e.InnerException : e;
                var args = new NavigationFailedEventArgs(source, error);
                if (NavigationFailed != null) NavigationFailed(this, args);
                if (args.Handled) return;
                throw error;
            }
            var query = new Dictionary<string, string>();
            if (parts.Length > 1)
                foreach (var pair in parts[1].Split('&'))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            page.Source = source;
            page.NavigationContext = new NavigationContext(query);
            page.NavigationService = new NavigationService(this);
            var old = Content as PhoneApplicationPage;
            if (old != null)
            {
                Leave(source, NavigationMode.New);
                backStack.Push(old);
            }
            Enter(page, NavigationMode.New);
        }

        private void Leave(Uri to, NavigationMode mode)
        {
            var old = Content as PhoneApplicationPage;
            if (old != null) old.NavigatingFrom(new NavigatingCancelEventArgs(to, mode));
        }

        private void Enter(PhoneApplicationPage page, NavigationMode mode)
        {
            Content = page;
            var args = new NavigationEventArgs(page, page.Source) { NavigationMode = mode };
            page.NavigatedTo(args);
            if (Navigated != null) Navigated(this, args);
        }
    }
}

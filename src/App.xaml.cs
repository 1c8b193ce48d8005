/*
 * Sets up the application object. It wires the unhandled-exception handler, loads the XAML
 * resources and creates the root frame. It fills SettingsManager with the app's name, id and help
 * text, and starts a background thread that reports the device to a web endpoint. The frame is
 * created in the constructor but becomes the visible root only after its first navigation, when
 * CompleteInitializePhoneApplication swaps it in and unhooks itself. ViewModel is a lazily created
 * static shared by the pages, and the registration thread may be the first to touch it when it
 * reads the trial flag.
 */
namespace MyTimeline
{
    using AppCore;
    using Microsoft.Advertising.Mobile.UI;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Info;
    using Microsoft.Phone.Shell;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    public class App : Application
    {
        /// <summary>
        /// Guards InitializeComponent so the XAML is loaded at most once, even if it is called
        /// again.
        /// </summary>
        private bool _contentLoaded;
        private static MainViewModel viewModel;
        private bool phoneApplicationInitialized;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/App.xaml", UriKind.Relative));
            }
        }

        public App()
        {
            // Subscribed before any XAML is loaded, so exceptions thrown while loading resources
            // or building the frame already reach Application_UnhandledException.
            base.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);
            this.InitializeComponent();
            this.InitializePhoneApplication();
            // Debug-only settings: the frame rate counter is drawn on screen, and idle detection
            // is turned off so the phone doesn't lock while stepping through code.
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            ApplicationSettings.ApplicationOpened();
            // Registration runs on its own thread so the network request, and a possible first
            // construction of the view model, don't hold up startup.
            new Thread(new ThreadStart(this.RegisterDevice)).Start();
            SettingsManager.Title = "Timeline";
            SettingsManager.AppName = "Timeline";
            SettingsManager.AppID = "00000000-0000-0000-0000-000000000000";
            // The help text is built by appending sentences; two Environment.NewLine values end
            // each section before the next heading.
            SettingsManager.HelpText = "Timelines" + Environment.NewLine;
            SettingsManager.HelpText = SettingsManager.HelpText + "The timeline editor lets you select multiple squares in whatever shape or size you like as long as the result is rectangular. ";
            SettingsManager.HelpText = SettingsManager.HelpText + "You can add any combination of Image and Text. To add an image, click on the image icon to open the image selector. ";
            SettingsManager.HelpText = SettingsManager.HelpText + "The time of the item on the top row dictates what date will appear in the header. ";
            SettingsManager.HelpText = SettingsManager.HelpText + "Don't forget to save, changes are not saved automaticaly " + Environment.NewLine + Environment.NewLine;
            SettingsManager.HelpText = SettingsManager.HelpText + "Sharing" + Environment.NewLine;
            SettingsManager.HelpText = SettingsManager.HelpText + "You can upload your timeline to our webserver and share the link with friends. On the upload page, make sure you ";
            SettingsManager.HelpText = SettingsManager.HelpText + "don't leave the page until the orange text goes green. Once the upload has started your phone can finish this in the background.";
            SettingsManager.HelpText = SettingsManager.HelpText + "There are more sharing options in the context menu on the shared list, simply hold down for a few seconds on the item to see the options";
        }

        private void RegisterDevice()
        {
            // The query carries the Base64 device id from GenerateID and a paid flag that is the
            // negation of IsTrial, which string concatenation writes as True or False.
            HttpWebRequest httpWebRequest = WebRequest.Create(new Uri("http://www.timeline-share.example/api/Default.aspx?id=" + GenerateID() + "&paid=" + !ViewModel.IsTrial + "&name=timeline&version=1.0.0")) as HttpWebRequest;
            // Only the request is issued here; the response is delivered to
            // HttpWebRequestButton_Callback.
            httpWebRequest.BeginGetResponse(new AsyncCallback(this.HttpWebRequestButton_Callback), httpWebRequest);
        }

        public static string GenerateID()
        {
            // DeviceUniqueId comes back as a byte array, and Base64 turns every 3 bytes into 4
            // characters, so 20 bytes would become 28 characters ending in one '=' pad.
            byte[] id = (byte[]) DeviceExtendedProperties.GetValue("DeviceUniqueId");
            return Convert.ToBase64String(id);
        }

        private void HttpWebRequestButton_Callback(IAsyncResult r)
        {
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Execution stops on a failed navigation only when a debugger is attached; otherwise
            // the event is left as it is.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Handled is never set here, so outside the debugger the exception keeps its default
        /// outcome.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void InitializePhoneApplication()
        {
            // The flag ensures that repeated calls create no second frame and attach no duplicate
            // handlers.
            if (!this.phoneApplicationInitialized)
            {
                this.RootFrame = new PhoneApplicationFrame();
                this.RootFrame.Navigated += new NavigatedEventHandler(this.CompleteInitializePhoneApplication);
                this.RootFrame.NavigationFailed += new NavigationFailedEventHandler(this.RootFrame_NavigationFailed);
                this.phoneApplicationInitialized = true;
            }
        }

        /// <summary>
        /// Runs after the first navigation completes, so the frame is shown only once it holds a
        /// page; removing the handler makes this run only once.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (base.RootVisual != this.RootFrame)
            {
                base.RootVisual = this.RootFrame;
            }
            this.RootFrame.Navigated -= new NavigatedEventHandler(this.CompleteInitializePhoneApplication);
        }

        public static MainViewModel ViewModel
        {
            get
            {
                // The view model is created on first access and shared by every page after that;
                // when the registration thread and a page ask at once, only one is kept.
                if (viewModel == null)
                {
                    Interlocked.CompareExchange(ref viewModel, new MainViewModel(), null);
                }
                return viewModel;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }
    }
}

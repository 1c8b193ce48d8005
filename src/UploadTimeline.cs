/*
 * Packs the current project into a zip and hands it to the phone's background transfer service for
 * upload, showing progress in txtMessage. A tap on button1 turns the text orange and starts a
 * worker thread. CompressTimeline zips the project, turns the text green and calls
 * SetupBackgroundTransfer. That method frees completed requests, moves the zip into
 * shared/transfers under a unique name and queues a POST request. Every UI change from the worker
 * thread goes through the Dispatcher. Once the request is queued, the project is marked shared,
 * saved and listed in SharedItems, and the page returns to the main page; on failure the text
 * turns red.
 */
namespace MyTimeline
{
    using AppCore;
    using Microsoft.Advertising.Mobile.UI;
    using Microsoft.Phone.BackgroundTransfer;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;
    using System;
    using System.Diagnostics;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    public class UploadTimeline : PhoneApplicationPage
    {
        /// <summary>
        /// These element fields are null until InitializeComponent looks them up by name in the
        /// loaded XAML.
        /// </summary>
        internal Grid LayoutRoot;
        internal TextBlock txtMessage;
        internal Button button1;
        internal TextBlock textBlock1;
        internal TextBlock textBlock2;
        internal PerformanceProgressBar objProgress;
        internal StackPanel TitlePanel;
        internal TextBlock ApplicationTitle;
        internal TextBlock PageTitle;
        internal Grid ContentPanel;
        private bool _contentLoaded;

        public UploadTimeline()
        {
            this.InitializeComponent();
            this.CreateApplicationBar();
        }

        private void CreateApplicationBar()
        {
            base.ApplicationBar = new ApplicationBar();
            base.ApplicationBar.IsVisible = true;
            base.ApplicationBar.IsMenuEnabled = true;
            ApplicationBarIconButton btnCancel = new ApplicationBarIconButton(new Uri("Images/appbar.cancel.rest.png", UriKind.Relative));
            btnCancel.Text = "Cancel";
            btnCancel.Click += new EventHandler(this.btnCancel_Click);
            base.ApplicationBar.Buttons.Add(btnCancel);
        }

        /// <summary>
        /// Zipping and queuing run on a new thread so the page stays responsive; the indeterminate
        /// progress bar spins until SetupBackgroundTransfer stops it.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.txtMessage.Foreground = new SolidColorBrush(Color.FromArgb(255, 190, 112, 63));
            this.txtMessage.Text = "Compressing Timeline";
            this.objProgress.IsIndeterminate = true;
            new Thread(new ThreadStart(this.CompressTimeline)).Start();
        }

        private void CompressTimeline()
        {
            FileManager.ZipProject(App.ViewModel.CurrentProject);
            base.Dispatcher.BeginInvoke(delegate {
                this.txtMessage.Text = "Uploading Timeline";
                this.txtMessage.Foreground = new SolidColorBrush(Color.FromArgb(255, 92, 190, 63));
            });
            // SetupBackgroundTransfer is given projects/<ID>/project.zip as the location of the
            // zip.
            this.SetupBackgroundTransfer("projects/" + App.ViewModel.CurrentProject.ID + "/project.zip");
        }

        /// <summary>
        /// Cancel only navigates back; a worker thread that has already started keeps running.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            base.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        private void SetupBackgroundTransfer(string filename)
        {
            // Completed requests are removed and disposed first, so they no longer count toward
            // the limit checked below.
            if (BackgroundTransferService.Requests.Count() > 0)
            {
                foreach (BackgroundTransferRequest request in BackgroundTransferService.Requests)
                {
                    if (request.TransferStatus == TransferStatus.Completed)
                    {
                        BackgroundTransferService.Remove(request);
                        request.Dispose();
                    }
                }
            }
            FileManager.CleanUpUploadFolder();
            // With five or more pending requests no new one is added; the spinner stops and a
            // message is shown instead.
            if (BackgroundTransferService.Requests.Count() >= 5)
            {
                base.Dispatcher.BeginInvoke(delegate {
                    this.objProgress.IsIndeterminate = false;
                    MessageBox.Show("The maximum number of background file transfer requests for this application has been exceeded. ");
                });
            }
            else
            {
                // The current ticks make each upload name distinct: project ID p1 at ticks
                // 634000000000000000 gives p1634000000000000000.zip, so uploading a project again
                // doesn't overwrite a file still waiting in the queue.
                string uploadName = App.ViewModel.CurrentProject.ID + DateTime.Now.Ticks.ToString() + ".zip";
                // Background transfers upload from the shared/transfers folder in isolated
                // storage, so the zip is moved there and UploadLocation points at its new name.
                Uri uri = new Uri("shared/transfers/" + uploadName, UriKind.RelativeOrAbsolute);
                try
                {
                    // If the move fails, the method returns before any request is built and the
                    // project is left unchanged.
                    FileManager.MoveFile(filename, "shared/transfers/" + uploadName);
                }
                catch
                {
                    base.Dispatcher.BeginInvoke(delegate {
                        this.objProgress.IsIndeterminate = false;
                        MessageBox.Show("Unable to prepare file for upload, please restart the app and try again. ");
                    });
                    return;
                }
                BackgroundTransferRequest transferRequest = new BackgroundTransferRequest(new Uri("http://www.timeline-share.example/timeline"));
                transferRequest.Method = "POST";
                transferRequest.UploadLocation = uri;
                // The phone ID and project ID travel as the uid and pid headers, and Tag stores
                // the project ID on the request itself.
                transferRequest.Headers.Add("uid", App.ViewModel.PhoneID);
                transferRequest.Headers.Add("pid", App.ViewModel.CurrentProject.ID);
                transferRequest.Tag = App.ViewModel.CurrentProject.ID;
                // Lets the upload proceed over cellular data and on battery power rather than
                // waiting for Wi-Fi and a charger.
                transferRequest.TransferPreferences = TransferPreferences.AllowCellularAndBattery;
                transferRequest.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>(this.transferRequest_TransferStatusChanged);
                try
                {
                    BackgroundTransferService.Add(transferRequest);
                    // The project is flagged shared and saved only after the service has accepted
                    // the request.
                    App.ViewModel.CurrentProject.Shared = true;
                    App.ViewModel.CurrentProject.Status = "Uploading";
                    FileManager.SaveProject(App.ViewModel.CurrentProject);
                    base.Dispatcher.BeginInvoke(delegate {
                        // The Contains check stops a project that is uploaded again from appearing
                        // twice in SharedItems.
                        if (!App.ViewModel.SharedItems.Contains(App.ViewModel.CurrentProject))
                        {
                            App.ViewModel.SharedItems.Add(App.ViewModel.CurrentProject);
                        }
                        base.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    });
                }
                catch (InvalidOperationException exception)
                {
                    // An InvalidOperationException has its message shown; any other exception gets
                    // a generic message, and both paths turn the status red.
                    base.Dispatcher.BeginInvoke(delegate {
                        MessageBox.Show("Unable to add background transfer request. " + exception.Message);
                    });
                    base.Dispatcher.BeginInvoke(delegate {
                        this.txtMessage.Text = "Upload Failed";
                        this.txtMessage.Foreground = new SolidColorBrush(Color.FromArgb(255, 190, 63, 63));
                    });
                }
                catch (Exception)
                {
                    base.Dispatcher.BeginInvoke(delegate {
                        MessageBox.Show("Unable to add background transfer request.");
                    });
                    base.Dispatcher.BeginInvoke(delegate {
                        this.txtMessage.Text = "Upload Failed";
                        this.txtMessage.Foreground = new SolidColorBrush(Color.FromArgb(255, 190, 63, 63));
                    });
                }
                // Queued after the delegates above, so the spinner stops whether or not the
                // request was added.
                base.Dispatcher.BeginInvoke(delegate {
                    this.objProgress.IsIndeterminate = false;
                });
            }
        }

        /// <summary>
        /// Only the Completed status is acted on, turning the status text green; the handler is
        /// attached to this page instance.
        /// </summary>
        private void transferRequest_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            if (e.Request.TransferStatus == TransferStatus.Completed)
            {
                base.Dispatcher.BeginInvoke(delegate {
                    this.txtMessage.Text = "Upload Complete";
                    this.txtMessage.Foreground = new SolidColorBrush(Color.FromArgb(255, 92, 190, 63));
                });
            }
        }

        /// <summary>
        /// Loads the page XAML once and binds each named element to its field; the constructor
        /// calls it before building the application bar.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/UploadTimeline.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid) base.FindName("LayoutRoot");
                this.TitlePanel = (StackPanel) base.FindName("TitlePanel");
                this.ApplicationTitle = (TextBlock) base.FindName("ApplicationTitle");
                this.PageTitle = (TextBlock) base.FindName("PageTitle");
                this.ContentPanel = (Grid) base.FindName("ContentPanel");
                this.txtMessage = (TextBlock) base.FindName("txtMessage");
                this.button1 = (Button) base.FindName("button1");
                this.textBlock1 = (TextBlock) base.FindName("textBlock1");
                this.textBlock2 = (TextBlock) base.FindName("textBlock2");
                this.objProgress = (PerformanceProgressBar) base.FindName("objProgress");
            }
        }
    }
}

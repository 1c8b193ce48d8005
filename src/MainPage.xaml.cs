/*
 * Drives the app's main panorama page, which lists local timelines, timelines shared to a server,
 * and action entries, and routes each selection or context-menu choice to another page, a phone
 * task or a server request. OnNavigatedTo applies the theme background, rebinds the view model,
 * starts a two-second poll of background transfers, subscribes to transfer status events and may
 * fetch the user ID. OnNavigatingFrom disposes the poll and unsubscribes, so each visit keeps one
 * timer and one handler per request. Background threads and web callbacks never touch UI-bound
 * state directly; they marshal updates through Dispatcher.BeginInvoke. Share links depend on
 * ApplicationSettings.UserID being positive, which UserIDCheck enforces.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MyTimeline
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Created on each navigation to the page and disposed and set to null when navigating
        /// away, so at most one poll runs while the page is shown.
        /// </summary>
        private Timer pollTimer;

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            DataContext = App.ViewModel;

            addAll.Visibility = Visibility.Visible;
            addShare.Visibility = Visibility.Visible;

            // The review prompt appears only when the stored open count equals exactly 12, and
            // ApplicationOpened is called only on that path here.
            if (ApplicationSettings.ApplicationOpenedCount() == 12)
            {
                ApplicationSettings.ApplicationOpened();
                if (MessageBox.Show("If you like this app please take the time to add a review, we would really appreciate it. Would you like to add a review now?", "Review", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    MarketplaceReviewTask review = new MarketplaceReviewTask();
                    review.Show();
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The theme brush is applied first and then replaced by the bundled default image when
            // ThemeManager reports that no theme image is set.
            objPanorama.Background = AppCore.ThemeManager.GetThemeImageBrush();
            if (!AppCore.ThemeManager.ImageSet)
            {
                objPanorama.Background = new ImageBrush()
                {
                    ImageSource = new BitmapImage(new Uri("/PanoramaBackground.png", UriKind.Relative)),
                    Stretch = Stretch.UniformToFill
                };

            }

            AppCore.ThemeManager.GetThemeDetails();

            // Clearing DataContext before assigning the same view model again makes every binding
            // re-evaluate; assigning the identical instance alone would not refresh them.
            DataContext = null;
            DataContext = App.ViewModel;

            // The callback runs on a thread-pool thread, first after 2000 ms and then every 2000
            // ms. Each shared project is matched to a background transfer whose Tag equals its ID,
            // ignoring case. No transfer means it finished or was removed, so the Canceled flag,
            // set by itemCancel_Click, decides between "Canceled" and "Complete". Status is
            // UI-bound, so each change goes through the Dispatcher.
            pollTimer = new Timer(delegate(object x)
            {
                try
                {
                    foreach (TimeLineProject tlp in App.ViewModel.SharedItems)
                    {
                        var transfer = BackgroundTransferService.Requests.FirstOrDefault(i => tlp.ID.Equals(i.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        if (transfer == null)
                        {
                            if (tlp.Canceled)
                            {
                                Dispatcher.BeginInvoke(delegate { tlp.Status = "Canceled"; });
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(delegate { tlp.Status = "Complete"; });
                            }
                        }
                        else if(transfer.TransferError != null)
                        {
                            Dispatcher.BeginInvoke(delegate { tlp.Status = "Error uploading file, check your connection and try again"; });
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(delegate { tlp.Status = FileManager.DownloadMessage(transfer.TransferStatus); });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception anywhere in one tick, such as a request with no Tag, ends that
                    // tick; the timer still fires again two seconds later.
                    ex.ToString();
                }
            }, null, 2000, 2000);

            //Get users id
            GetUserID();

            // Clearing the selections lets the user pick the same item again after returning;
            // without this SelectionChanged would not fire for an already selected entry.
            lstAll.SelectedIndex = -1;
            lstShared.SelectedIndex = -1;
            lstActions.SelectedIndex = -1;

            //Server State setup
            foreach (var btr in BackgroundTransferService.Requests)
            {
                // The handler is removed again in OnNavigatingFrom; otherwise each return to this
                // page would attach one more copy to the same request.
                btr.TransferStatusChanged += btr_TransferStatusChanged;
            }
        }

        /// <summary>
        /// Gives an immediate status update when a transfer changes state, while the poll also
        /// covers transfers that have already left the request list.
        /// </summary>
        void btr_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            var tlp = App.ViewModel.SharedItems.FirstOrDefault(x => x.ID.Equals(e.Request.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase));
            if (tlp != null)
            {
                if (e.Request.TransferError != null)
                {
                    tlp.Status = "Error uploading file, check your connection and try again";
                }
                else
                {
                    tlp.Status = FileManager.DownloadMessage(e.Request.TransferStatus);
                }
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            if (pollTimer != null)
            {
                pollTimer.Dispose();
                pollTimer = null;
            }
            foreach (var btr in BackgroundTransferService.Requests)
            {
                btr.TransferStatusChanged -= btr_TransferStatusChanged;
            }
        }

        /// <summary>
        /// The ID is fetched only when something has been shared and no positive ID is stored, and
        /// the request starts on a separate thread.
        /// </summary>
        private void GetUserID()
        {
            if (App.ViewModel.SharedItems.Count > 0 && ApplicationSettings.UserID <= 0)
            {
                Thread t = new Thread(new ThreadStart(GetUserIDDo));
                t.Start();
            }
        }

        private void GetUserIDDo()
        {
            // The phone ID goes in the "uid" header, and the response is handled in
            // HttpWebRequestButton_Callback.
            HttpWebRequest req = WebRequest.Create(new Uri("http://www.timelineshare.example/timeline")) as HttpWebRequest;
            req.Headers["uid"] = App.ViewModel.PhoneID;
            req.BeginGetResponse(new AsyncCallback(HttpWebRequestButton_Callback), req);
        }

        /// <summary>
        /// The response body is read as plain text and parsed as an integer. A body of "42" stores
        /// UserID 42. A non-numeric body makes TryParse store 0, and because 0 is not positive,
        /// GetUserID and UserIDCheck will ask the server again later.
        /// </summary>
        void HttpWebRequestButton_Callback(IAsyncResult r)
        {
            if (r.IsCompleted)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)r.AsyncState;
                    var response = req.EndGetResponse(r);
                    using(StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        string result = sr.ReadToEnd();
                        
                        int userid = -1;
                        int.TryParse(result, out userid);

                        ApplicationSettings.UserID = userid;
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
        }

        /// <summary>
        /// Serves the list of all timelines: the chosen project becomes CurrentProject, which the
        /// view page reads after navigation.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                TimeLineProject item = (TimeLineProject)e.AddedItems[0];
                App.ViewModel.CurrentProject = item;
                NavigationService.Navigate(new Uri("/TimeLineView.xaml", UriKind.Relative));
            }
        }

        private void lstActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing a selection raises this event with no added items, which is ignored here.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            var item = (ActionItem)e.AddedItems[0];
            if (item.Name == "Add New")
            {
                // A trial holding one or more timelines, for example exactly one, is offered the
                // Marketplace page instead of the editor.
                if (App.ViewModel.IsTrial && App.ViewModel.Items.Count >= 1)
                {
                    if (MessageBox.Show("In trial mode you can only create one timeline. Would you like to upgrade now for full and unrestricted access?", "Trial", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        MarketplaceDetailTask mP = new MarketplaceDetailTask() { ContentType = MarketplaceContentType.Applications };
                        mP.Show();
                    }
                }
                else
                {
                    // CurrentProject is cleared before opening TimeLineEdit, unlike the Edit menu
                    // item, which passes the chosen project.
                    App.ViewModel.CurrentProject = null;
                    NavigationService.Navigate(new Uri("/TimeLineEdit.xaml", UriKind.Relative));
                }
            }
            else if (item.Name == "Settings")
            {
                NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
            }
        }

        //context Menu Total Control
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The menu is emptied and rebuilt on each opening, so repeated openings do not stack
            // duplicate entries or duplicate Click handlers. Each handler reads the project from
            // the clicked MenuItem's DataContext.
            ContextMenu cm = (ContextMenu)sender;

            cm.Items.Clear();

            MenuItem shareItem = new MenuItem();
            shareItem.Header = "Share";
            shareItem.Click += new RoutedEventHandler(itemShare_Click);
            cm.Items.Add(shareItem);

            MenuItem tileItem = new MenuItem();
            tileItem.Header = "Pin to Start";
            tileItem.Click += new RoutedEventHandler(itemTile_Click);
            cm.Items.Add(tileItem);

            MenuItem editItem = new MenuItem();
            editItem.Header = "Edit";
            editItem.Click+=new RoutedEventHandler(itemEdit_Click);
            cm.Items.Add(editItem);

            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "Delete";
            deleteItem.Click+=new RoutedEventHandler(itemDelete_Click);
            cm.Items.Add(deleteItem);
        }

        private void itemEdit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            NavigationService.Navigate(new Uri("/TimeLineEdit.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Pins the chosen timeline to Start with a tile that navigates to TimeLineView with the
        /// project ID in the query string.
        /// </summary>
        private void itemTile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            try
            {
                if (!string.IsNullOrWhiteSpace(tlp.Thumbnail))
                {
                    // Tile images read from isolated storage must sit under /Shared/ShellContent,
                    // so the project's icon.png is copied there under the project ID. An existing
                    // copy is deleted first because CopyFile without overwrite fails when the
                    // target exists.
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // CurrentProject was just set to tlp, so this path names the same file as
                        // the copy below.
                        if (isoFile.FileExists("/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png"))
                        {
                            isoFile.DeleteFile("/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png");
                        }

                        isoFile.CopyFile("/projects/" + tlp.ID + "/icon.png", "/Shared/ShellContent/" + tlp.ID + ".png");
                    }

                    var tileUri = new Uri("/TimeLineView.xaml?ID=" + tlp.ID, UriKind.Relative);
                    var tileData = new StandardTileData()
                    {
                        BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + tlp.ID + ".png", UriKind.Absolute),
                        Title = tlp.Name
                    };
                    ShellTile.Create(tileUri, tileData);
                }
                else
                {
                    // A project with an empty or whitespace thumbnail falls back to the bundled
                    // icon instead of a copied image.
                    var tileUri = new Uri("/TimeLineView.xaml?ID=" + tlp.ID, UriKind.Relative);
                    var tileData = new StandardTileData()
                    {
                        BackgroundImage = new Uri("/Images/IconContent.png", UriKind.Relative),
                        Title = tlp.Name
                    };
                    ShellTile.Create(tileUri, tileData);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private void itemShare_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)mi.DataContext;
            App.ViewModel.CurrentProject = tlp;
            NavigationService.Navigate(new Uri("/UploadTimeline.xaml", UriKind.Relative));
        }

        /// <summary>
        /// After confirmation the project is removed from storage, from Items and, when present,
        /// from SharedItems. Any server copy is left alone; that is the job of Delete from Server.
        /// </summary>
        private void itemDelete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)mi.DataContext;
            if (MessageBox.Show("Are you sure you want to delete this Timeline?", "Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                FileManager.DeleteProject(tlp.ID);
                App.ViewModel.Items.Remove(tlp);
                if (App.ViewModel.SharedItems.Contains(tlp))
                {
                    App.ViewModel.SharedItems.Remove(tlp);
                }
            }
        }

        private void ContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            // Rebuilt on each opening for the same reason as the local list's menu, with actions
            // that act on the shared copy.
            ContextMenu cm = (ContextMenu)sender;
            cm.Items.Clear();

            
            MenuItem copyItem = new MenuItem();
            copyItem.Header = "Copy link";
            copyItem.Click+= new RoutedEventHandler(itemCopy_Click);
            cm.Items.Add(copyItem);

            MenuItem postItem = new MenuItem();
            postItem.Header = "Post link";
            postItem.Click+=new RoutedEventHandler(itemPost_Click);
            cm.Items.Add(postItem);

            MenuItem cancelItem = new MenuItem();
            cancelItem.Header = "Cancel Upload";
            cancelItem.Click+=new RoutedEventHandler(itemCancel_Click);
            cm.Items.Add(cancelItem);

            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "Delete from Server";
            deleteItem.Click+=new RoutedEventHandler(itemServerDelete_Click);
            cm.Items.Add(deleteItem);
        }

        /// <summary>
        /// Deletes the shared copy on the server and, on success, marks the project as not shared
        /// locally.
        /// </summary>
        private void itemServerDelete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            // The project ID is passed as the thread's start argument and sent in the "pid" header
            // of a DELETE request, while "uid" comes from App.GenerateID.
            Thread t = new Thread(delegate(object x)
            {
                HttpWebRequest req = WebRequest.Create(new Uri("http://www.timelineshare.example/timeline")) as HttpWebRequest;
                req.Headers["uid"] = App.GenerateID();
                req.Headers["pid"] = (string)x;
                req.Method = "DELETE";
                req.BeginGetResponse(delegate(IAsyncResult r)
                {
                    try
                    {
                        // EndGetResponse throws for a failed connection or an error status, so
                        // reaching the next line means the server accepted the delete.
                        req.EndGetResponse(r);
                        Dispatcher.BeginInvoke(delegate
                        {
                            // Local changes run on the UI thread: Shared is cleared and saved,
                            // then the item leaves SharedItems, which also removes it from the
                            // shared list.
                            tlp.Shared = false;
                            FileManager.SaveProject(tlp);
                            if (App.ViewModel.SharedItems.Contains(tlp))
                            {
                                App.ViewModel.SharedItems.Remove(tlp);
                            }
                            MessageBox.Show("Your timeline has been removed from the server");
                        });
                    }
                    catch (Exception)
                    {
                        Dispatcher.BeginInvoke(delegate
                        {
                            MessageBox.Show("Unable to connect to server, please try again later.");
                        });
                    }
                }, req);
            });
            t.Start(tlp.ID);
        }

        /// <summary>
        /// Only an upload still found among the background transfers, by ID, can be canceled;
        /// otherwise the user is pointed to server delete.
        /// </summary>
        private void itemCancel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            var transfer = BackgroundTransferService.Requests.FirstOrDefault(i => tlp.ID.Equals(i.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase));
            if (transfer == null)
            {
                MessageBox.Show("There is no active transfer to be canceled, to remove this item from the server please select delete");
            }
            else
            {
                try
                {
                    // Setting and saving Canceled after removing the transfer makes the poll,
                    // which then finds no matching transfer, show "Canceled" rather than
                    // "Complete".
                    BackgroundTransferService.Remove(transfer);
                    tlp.Canceled = true;
                    FileManager.SaveProject(tlp);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
        }

        private void itemPost_Click(object sender, RoutedEventArgs e)
        {
            // A link needs a positive UserID; without one the check starts a fetch and the action
            // is dropped.
            if (!UserIDCheck())
            {
                return;
            }

            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            // The link carries the user ID and the project ID, so UserID 42 and project "abc" give
            // a query of id=42&project=abc.
            ShareLinkTask link = new ShareLinkTask()
            {
                LinkUri = new Uri("http://www.timelineshare.example/viewtimeline.aspx?id=" + ApplicationSettings.UserID.ToString() + "&project=" + tlp.ID),
            };

            link.Show();
        }

        private void itemCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!UserIDCheck())
            {
                return;
            }

            MenuItem mi = (MenuItem)sender;
            var tlp = (TimeLineProject)(mi.DataContext);

            App.ViewModel.CurrentProject = tlp;

            // Same link format as Post link, placed on the clipboard and confirmed with a
            // notification.
            Clipboard.SetText("http://www.timelineshare.example/viewtimeline.aspx?id=" + ApplicationSettings.UserID.ToString() + "&project=" + tlp.ID);
            objNotify.Text = "Link coppied to the clipboard";
            objNotify.IsOpen = true;
        }

        /// <summary>
        /// Serves the shared list: the chosen timeline's web page opens in the browser, using the
        /// same user and project query as the shared links.
        /// </summary>
        private void ListBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (!UserIDCheck())
            {
                return;
            }

            if (e.AddedItems.Count > 0)
            {
                TimeLineProject item = (TimeLineProject)e.AddedItems[0];
                App.ViewModel.CurrentProject = item;
                WebBrowserTask task = new WebBrowserTask()
                {
                    Uri = new Uri("http://www.timelineshare.example/viewtimeline.aspx?id=" + ApplicationSettings.UserID.ToString() + "&project=" + item.ID)
                };
                task.Show();
            }
        }

        /// <summary>
        /// Returns true only when the stored UserID is positive. Otherwise it requests the ID
        /// again, tells the user to retry, and clears the shared list selection so the same item
        /// can be picked once the ID arrives.
        /// </summary>
        private bool UserIDCheck()
        {
            if (ApplicationSettings.UserID <= 0)
            {
                GetUserID();
                objNotify.Text = "Your user ID is unkown, please try again in a moment.";
                objNotify.IsOpen = true;
                lstShared.SelectedIndex = -1;
                return false;
            }
            return true;
        }
    }
}

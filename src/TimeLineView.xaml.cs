/*
 * Displays the current timeline project as blocks of 175-unit cells, with optional date headers
 * above the first row and a staggered fade-and-slide entry, and offers share, pin, edit and delete
 * from a minimized application bar. The project comes from App.ViewModel.CurrentProject or, when
 * opened from a pinned tile, from the ID query value. RenderTimeline builds one Grid per TimeItem
 * and one header Border per item starting in row 0, then merges headers that fall in the same day,
 * month or year. Every Grid's animation joins one Storyboard that starts once building ends.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using AppCore;
using System.IO.IsolatedStorage;
using System.IO;

namespace MyTimeline
{
    public partial class TimeLineView : PhoneApplicationPage
    {
        public TimeLineView()
        {
            InitializeComponent();
            CreateApplicationBar();
        }
        /// <summary>
        /// Built in code at construction, so the menu exists before OnNavigatedTo may append a Main
        /// Menu entry.
        /// </summary>
        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
           
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            ApplicationBarMenuItem mnuShare  = new ApplicationBarMenuItem("Share");
            mnuShare.Click += mnuShare_Click;
            ApplicationBar.MenuItems.Add(mnuShare);


            ApplicationBarMenuItem mnuPin = new ApplicationBarMenuItem("Pin to Start");
            mnuPin.Click +=mnuPin_Click;
            ApplicationBar.MenuItems.Add(mnuPin);

            ApplicationBarMenuItem mnuEdit = new ApplicationBarMenuItem("Edit");
            mnuEdit.Click += mnuEdit_Click;
            ApplicationBar.MenuItems.Add(mnuEdit);

            ApplicationBarMenuItem mnuDelete = new ApplicationBarMenuItem("Delete");
            mnuDelete.Click += mnuDelete_Click;
            ApplicationBar.MenuItems.Add(mnuDelete);
        }

        /// <summary>
        /// CurrentProject is used for the file removal and both list removals before it is cleared;
        /// Remove and Contains match by project ID through TimeLineProject.Equals.
        /// </summary>
        void mnuDelete_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this Timeline?", "Delete", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                FileManager.DeleteProject(App.ViewModel.CurrentProject.ID);
                
                App.ViewModel.Items.Remove(App.ViewModel.CurrentProject);

                if (App.ViewModel.SharedItems.Contains(App.ViewModel.CurrentProject))
                {
                    App.ViewModel.SharedItems.Remove(App.ViewModel.CurrentProject);
                }

                // The page of a deleted timeline is left for the main page it came from.
                App.ViewModel.CurrentProject = null;
                // When the page was opened from a tile there may be no back entry, so the main
                // page is opened instead.
                if (NavigationService.CanGoBack)
                    NavigationService.GoBack();
                else
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Pins a Start tile whose link carries the project ID, which OnNavigatedTo uses to reload
        /// the project when the tile is tapped. With a thumbnail set, the project's icon.png is
        /// copied into /Shared/ShellContent, the folder an isostore tile image must come from;
        /// otherwise a packaged image is used. Any exception is swallowed, so a failed pin shows no
        /// message.
        /// </summary>
        void mnuPin_Click(object sender, EventArgs e)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(App.ViewModel.CurrentProject.Thumbnail))
                {
                    using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The two-argument CopyFile does not overwrite, so an earlier copy for
                        // this ID is deleted first.
                        if (myIsolatedStorage.FileExists("/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png"))
                        {
                            myIsolatedStorage.DeleteFile("/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png");
                        }
                        myIsolatedStorage.CopyFile("/projects/" + App.ViewModel.CurrentProject.ID + "/icon.png","/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png");
                    }

                    Uri tileNavUri = new Uri("/TimeLineView.xaml?ID=" +  App.ViewModel.CurrentProject.ID, UriKind.Relative);
                    ShellTileData tileData = new StandardTileData()
                    {
                        BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + App.ViewModel.CurrentProject.ID + ".png", UriKind.Absolute),
                        Title = App.ViewModel.CurrentProject.Name
                    };
                    ShellTile.Create(tileNavUri, tileData);
                }
                else 
                {
                    Uri tileNavUri = new Uri("/TimeLineView.xaml?ID=" + App.ViewModel.CurrentProject.ID, UriKind.Relative);
                    ShellTileData tileData = new StandardTileData()
                    {
                        BackgroundImage = new Uri("/Images/IconContent.png", UriKind.Relative),
                        Title = App.ViewModel.CurrentProject.Name
                    };
                    ShellTile.Create(tileNavUri, tileData);
                }
            }
            catch { }
        }

        void mnuShare_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/UploadTimeline.xaml", UriKind.Relative));
        }

        void mnuEdit_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/TimeLineEdit.xaml", UriKind.Relative));
        }

        /// <summary>
        /// An in-app navigation leaves CurrentProject set and renders at once; a tile launch has no
        /// current project, so it is looked up by the ID query value.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (App.ViewModel.CurrentProject != null)
            {
                RenderTimeline();
                return;
            }

            try
            {
                String projectID = null;
                if (NavigationContext.QueryString.TryGetValue("ID", out projectID))
                {
                    // First throws when no project has this ID, for example after the project was
                    // deleted; the catch then sends the user to the main page.
                    App.ViewModel.CurrentProject = App.ViewModel.Items.First(x => x.ID == projectID);
                    RenderTimeline();

                    // A tile launch may have nothing in the app to go back to, so a Main Menu
                    // entry is added as a way out.
                    ApplicationBarMenuItem mnuHome = new ApplicationBarMenuItem("Main Menu");
                    mnuHome.Click += mnuHome_Click;
                    ApplicationBar.MenuItems.Add(mnuHome);
				}

            }
            catch (Exception ex)
            {
					NavigationService.Navigate(new Uri ("/MainPage.xaml", UriKind.Relative));
            }
        }
		
		
		void mnuHome_Click (object sender, EventArgs e)
		{
			NavigationService.Navigate(new Uri ("/MainPage.xaml", UriKind.Relative));
		}

        /// <summary>
        /// Clears objGrid and rebuilds it from current.Items. Items are sorted by
        /// TimeItem.CompareTo before their Coords are sorted, so their order follows each item's
        /// stored first coordinate.
        /// </summary>
        private void RenderTimeline()
        {
            if (App.ViewModel.CurrentProject == null)
                return;

            objProgress.IsIndeterminate = true; 
            
            List<HeaderFix> headerFixes = new List<HeaderFix>();

            TimeLineProject current = App.ViewModel.CurrentProject;
            objGrid.Children.Clear();

            current.Items.Sort();

            List<Deuce<int,int>> totalList = new List<Deuce<int, int>>();
            Storyboard sb = new Storyboard();
            int index =0;

            try 
            {
                

                foreach (var item in current.Items )
                {
                    totalList.AddRange(item.Coords.ToArray());
                    item.Coords.Sort();
                    // A span of cells becomes one block: with First.One 2 and Last.One 3, w = (3 -
                    // 2 + 1) * 175 - 10 = 340, leaving a 10-unit gap between neighbouring blocks.
                    int w = (item.Coords.Last().One - item.Coords.First().One + 1) * 175 - 10;
                    int h = (item.Coords.Last().Two - item.Coords.First().Two + 1) * 175 - 10;

                    // Only items starting in row 0 get a header; it sits in the 40-unit strip
                    // above the rows, whose top offset of 50 leaves room for it.
                    if (item.Coords.First().Two == 0 && current.HeaderType != TimeLineHeaders.None)
                    {
                        Border b = new Border()
                        {
                            BorderThickness = new System.Windows.Thickness(0,0,0,2),
                            Width = w,
                            Height = 40,
                            Margin =new System.Windows.Thickness(item.Coords.First().One * 175 + 5, 5, 5, 5),
                            VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            BorderBrush = new SolidColorBrush(Color.FromArgb(255,147,147,147))
                        };

                        TextBlock t = new TextBlock()
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                            TextAlignment = System.Windows.TextAlignment.Center,
                            FontSize = 20,
                            
                        };

                        // Day headers show day/month, Month headers the month name and Year
                        // headers the year number; any other header type leaves the text empty.
                        if (current.HeaderType == TimeLineHeaders.Day)
                        {
                            t.Text = item.Date.ToString("d/M");
                        }
                        else if (current.HeaderType == TimeLineHeaders.Month)
                        {
                            t.Text = item.Date.ToString("MMMM");
                        }
                        else if (current.HeaderType == TimeLineHeaders.Year)
                        {
                            t.Text = item.Date.Year.ToString();
                        }

                        b.Child = t;

                        objGrid.Children.Add(b);

                        // The pair is kept so headers can later be ordered by column and merged.
                        headerFixes.Add(new HeaderFix(item.Date, b,item));
                    }

                    Grid gContainer = new Grid();

                    gContainer.Width = w;
                    gContainer.Height = h;
                    gContainer.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    gContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    // Left edge is column times 175 plus 5; top is row times 175 plus 50, so row 0
                    // starts at 50, below the header strip.
                    gContainer.Margin = new System.Windows.Thickness(item.Coords.First().One * 175 + 5, item.Coords.First().Two * 175 + 50, 5, 5);
                    gContainer.Tag = item;

                    // An image fills the block, with a 40-unit caption bar at its bottom when
                    // there is text; without an image, text gets a full-size coloured block in the
                    // item's FontSize. An item with neither leaves the Grid empty, though it still
                    // animates.
                    if (!String.IsNullOrWhiteSpace(item.ImageName))
                    {
                        //add image
                        Image img = new Image()
                        {
                            Width = w,
                            Height = h,
                            Stretch = Stretch.UniformToFill,
                            Source = FileManager.GetImageFile(FileManager.Combine(App.ViewModel.CurrentProjectPath, item.ImageName))
                        };

                        gContainer.Children.Add(img);

                        if (!String.IsNullOrWhiteSpace(item.Text))
                        {
                            Border bTop = new Border()
                            {
                                Width = w,
                                Height = 40,
                                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                Background = new SolidColorBrush(item.BackgroundColour)
                            };

                            TextBlock tb = new TextBlock()
                            {
                                Text = item.Text,
                                Margin = new System.Windows.Thickness(4),
                                TextWrapping = TextWrapping.Wrap
                            };

                            bTop.Child = tb;
                            gContainer.Children.Add(bTop);
                        }

                    }
                    else
                    {
                        if (!String.IsNullOrWhiteSpace(item.Text))
                        {
                            Border b = new Border()
                            {
                                Width = w,
                                Height = h,
                                Background = new SolidColorBrush(item.BackgroundColour)
                            };

                            TextBlock tb = new TextBlock()
                            {
                                Text = item.Text,
                                FontSize = item.FontSize,
                                Margin = new System.Windows.Thickness(8),
                                TextWrapping = TextWrapping.Wrap
                            };

                            b.Child = tb;
                            gContainer.Children.Add(b);
                        }
                    }
                    objGrid.Children.Add(gContainer);

                    // index rises by one per item, so each block starts 40 ms after the previous
                    // one.
                    CreateAnimation(gContainer, sb, index++);
                   
                }

                // Headers are ordered left to right by their item's first column, so neighbours in
                // the same period sit next to each other in the list.
                headerFixes.Sort();

                // MinValue makes the first header always count as new. newPeriod is true when the
                // date differs from the last kept header.
                DateTime last = DateTime.MinValue;
                Border fixedHeader = null;
                foreach (var header in headerFixes)
                {
                    var newPeriod = false;
                    // Day compares full DateTime values, Month compares both dates moved back to
                    // day 1 of their month, and Year compares only the year.
                    if (current.HeaderType == TimeLineHeaders.Day)
                    {
                        newPeriod = last != header.Date;
                    }
                    else if (current.HeaderType == TimeLineHeaders.Month)
                    {
                        newPeriod = last.AddDays(-1 * (last.Day - 1)) != header.Date.AddDays(-1 *  (header.Date.Day - 1));
                    }
                    else if (current.HeaderType == TimeLineHeaders.Year)
                    {
                        newPeriod = last.Year != header.Date.Year;
                    }

                    if (newPeriod)
                    {
                        last = header.Date;
                        fixedHeader = header.Header;
                    }
                    else
                    {
                        // A header in the same period as the kept one is folded into it: two
                        // one-cell headers of 165 become one of 165 + 165 + 10 = 340, the width of
                        // a two-cell span, and the extra Border is removed.
                        fixedHeader.Width += header.Header.Width + 10;
                        objGrid.Children.Remove(header.Header);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends building silently; blocks already added stay on screen.
                var error = ex.ToString();
            }
            finally
            {
                
                objProgress.IsIndeterminate = false;
                // The storyboard starts even after a failure, so blocks already built still
                // appear; the progress bar is switched off in either case.
                sb.Begin();
            }
        }

        /// <summary>
        /// Adds two animations for one block to the shared storyboard: Opacity from 0 to 1 and a
        /// slide from 300 units right into place, each 300 ms long and delayed by 40 ms times
        /// index. Index 5 starts at 200 ms and ends at 500 ms.
        /// </summary>
        void CreateAnimation(Grid item ,Storyboard sb, int index)
        {
            //opacity
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.BeginTime = TimeSpan.FromMilliseconds(40 * index);
            da.Duration = TimeSpan.FromMilliseconds(300);
            Storyboard.SetTarget(da, item);
            Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
            sb.Children.Add(da);
            // The TranslateX path below needs a CompositeTransform in place before the storyboard
            // begins.
            item.RenderTransform = new CompositeTransform();

            DoubleAnimation tt = new DoubleAnimation();
            tt.Duration = TimeSpan.FromMilliseconds(300);
            tt.BeginTime = TimeSpan.FromMilliseconds(40 * index);
            tt.To = 0;
            tt.From = 300;

            sb.Children.Add(tt);

            Storyboard.SetTargetProperty(tt,new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTarget(tt, item);
           

           
        }
    }
}

/*
 * Lets the user build a timeline on a grid of 175-pixel cells. The grid is four rows high and
 * grows to the right in steps of six columns whenever the scroll view reaches its end. Tapping
 * empty squares toggles them into SelectedSquares; the Add button checks that they form a full
 * rectangle and opens the edit popup. That popup's Ok handler checks the date against earlier
 * squares, fills a TimeItem and adds it to the current project. Tapping a drawn item loads it into
 * the same popup through SelectedItem instead. RenderTimeline rebuilds every element of objGrid
 * from App.ViewModel.CurrentProject after most changes, and the settings popup creates or renames
 * the project, which Save writes out through FileManager.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;

namespace MyTimeline
{
    public partial class TimeLineEdit : PhoneApplicationPage
    {
        #region Fields

        /// <summary>
        /// Column and row pairs (One is the column, Two the row) of the empty squares the user has
        /// tapped blue; they become the new item's Coords when the edit popup is confirmed.
        /// </summary>
        private List<Deuce<int, int>> SelectedSquares=new List<Deuce<int,int>>();
        /// <summary>
        /// Chooser for an item's picture; its Completed handler stores the file under the current
        /// project's folder.
        /// </summary>
        private PhotoChooserTask pct;
        /// <summary>
        /// Separate chooser for the timeline's own icon, so the two results go to different
        /// handlers.
        /// </summary>
        private PhotoChooserTask pcttl;
        /// <summary>
        /// File name only, without folder, of the picture for the item being edited; empty means no
        /// picture has been chosen.
        /// </summary>
        private string SelectedImageName="";
        /// <summary>
        /// Number of columns drawn. It starts at 10 and only grows, by 6 each time the scroll view
        /// hits its right end, and RenderTimeline keeps drawing that many.
        /// </summary>
        private int horizontalSquares = 10;
        /// <summary>
        /// Pitch of one grid cell in pixels. Elements spanning n cells are n * 175 - 10 wide, e.g.
        /// 2 columns give 340, which leaves gaps between neighbours.
        /// </summary>
        private int CellSize = 175;
        /// <summary>
        /// Item loaded by tapping it; null while a new item is being added, which also decides
        /// whether Delete does anything.
        /// </summary>
        private TimeItem SelectedItem = null;
        /// <summary>
        /// Lower bound of the font size steppers and the size a new item starts with.
        /// </summary>
        private int DefaultFontSize = 18;
        private int CurrentFontSize = 18;
        /// <summary>
        /// Position in objGrid of the last press on a square or item, compared on release to tell a
        /// tap from a drag.
        /// </summary>
        private Point mouseDown;

        /// <summary>
        /// Background choices for text items; index 0, black, is the default, and a tapped item's
        /// colour is matched back to an entry here.
        /// </summary>
        private static readonly List<Deuce<Color, string>> AccentColors = new List<Deuce<Color, string>>()
        {
            new Deuce<Color,string>(Colors.Black,"Black"),
            new Deuce<Color,string>(Colors.Blue,"Blue"),
            new Deuce<Color,string>(Colors.Brown,"Brown"),
            new Deuce<Color,string>(Colors.Cyan,"Cyan"),
            new Deuce<Color,string>(Colors.DarkGray,"DarkGray"),
            new Deuce<Color,string>(Colors.Gray,"Gray"),
            new Deuce<Color,string>(Colors.Green,"Green"),
            new Deuce<Color,string>(Colors.LightGray,"LightGray"),
            new Deuce<Color,string>(Colors.Magenta,"Magenta"),
            new Deuce<Color,string>(Colors.Orange,"Orange"),
            new Deuce<Color,string>(Colors.Purple,"Purple"),
            new Deuce<Color,string>(Colors.Red,"Red"),
            new Deuce<Color,string>(Colors.White,"White"),
            new Deuce<Color,string>(Colors.Yellow,"Yellow"),
        };
        #endregion

        #region Constructor

        public TimeLineEdit()
        {
            // Named controls exist only after this call, so every setup step below must follow it.
            InitializeComponent();
            CreateApplicationBar();

            // Each chooser gets its Completed handler once, here, for the life of the page.
            pct = new PhotoChooserTask();
            pct.Completed += new EventHandler<PhotoResult>(pct_Completed);

            pcttl = new PhotoChooserTask();
            pcttl.Completed += new EventHandler<PhotoResult>(pcttl_Completed);

            // These three strings are compared literally by the edit, tap and selection handlers,
            // so changing one here means changing every comparison.
            objInputType.Items.Add("Text");
            objInputType.Items.Add("Image");
            objInputType.Items.Add("Image & Text");
            objInputType.SelectedIndex = 0;

            // The colour picker takes its entries from this data context; index 0 selects black.
            objBackgroundColour.DataContext = AccentColors;
            objBackgroundColour.SelectedIndex = 0;

            // The enum values themselves are the items, so SelectedItem can be cast straight back
            // to TimeLineHeaders when the settings are confirmed.
            lstTimeLineType.Items.Add(TimeLineHeaders.None);
            lstTimeLineType.Items.Add(TimeLineHeaders.Day);
            lstTimeLineType.Items.Add(TimeLineHeaders.Month);
            lstTimeLineType.Items.Add(TimeLineHeaders.Year);

            //No timeline defined yet, so show enter timeline's name
            if (App.ViewModel.CurrentProject == null)
            {
                objNewTimeLine.IsOpen = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Redrawn on every arrival at the page, including coming back to it, so the grid
            // reflects the current project.
            RenderTimeline();

        }

        #endregion

        #region ApplicationBar

        private void CreateApplicationBar()
        {
            // A fresh bar with Add and Save icon buttons and a Timeline Settings menu entry; the
            // icon paths are relative to the app package.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            ApplicationBarIconButton btnAdd = new ApplicationBarIconButton(new Uri("Images/appbar.add.rest.png", UriKind.Relative));
            btnAdd.Text = "Add";
            btnAdd.Click += new EventHandler(btnAdd_Click);

            ApplicationBarIconButton btnSave = new ApplicationBarIconButton(new Uri("Images/appbar.save.rest.png", UriKind.Relative));
            btnSave.Text = "Save";
            btnSave.Click += new EventHandler(btnSave_Click);

            ApplicationBarMenuItem mnuSettings = new ApplicationBarMenuItem("Timeline Settings");
            mnuSettings.Click += new EventHandler(mnuTimelineSettings_Click);
            ApplicationBar.MenuItems.Add(mnuSettings);

            ApplicationBar.Buttons.Add(btnAdd);
            ApplicationBar.Buttons.Add(btnSave);
        }

        #endregion

        #region App Bar

        void mnuTimelineSettings_Click(object sender, EventArgs e)
        {
            // The edit popup is closed first so only the settings popup shows.
            objEditItem.IsOpen = false;
            objNewTimeLine.IsOpen = true;

            // Before a timeline is created there are no settings to fill in yet.
            if (App.ViewModel.CurrentProject == null)
                return;

            txtName.Text = App.ViewModel.CurrentProject.Name;
            lstTimeLineType.SelectedItem = App.ViewModel.CurrentProject.HeaderType;

            // The saved icon is looked up at projects/<ID>/icon.png; a null result falls back to
            // the bundled icon.
            BitmapImage bitmapImage = FileManager.GetImageFile("projects/" + App.ViewModel.CurrentProject.ID + "/icon.png");

            if (bitmapImage==null)
      {
                Uri uri = new Uri("/MyTimeline;component/Images/icon.png", UriKind.Relative);
                objTimeLineIcon.Source = new BitmapImage(uri);
      }
      else
      {
                objTimeLineIcon.Source = bitmapImage;
      }
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            //Save The Project
            // A project that could not be written keeps the page. Once it is written, the view
            // model's item list is cleared and the page goes back to the start page.
            if (!FileManager.SaveProject(App.ViewModel.CurrentProject))
            {
                objNotify.Text = "Unable to save the timeline.";
                objNotify.IsOpen = true;
                return;
            }
            App.ViewModel.ClearItems();

            //Return To Startpage
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));         
        }

        /// <summary>
        /// Two checks run in order, first that something is selected and then that it is a full
        /// rectangle, each with its own message.
        /// </summary>
        void btnAdd_Click(object sender, EventArgs e)
        {
            //No squares are selected
            if (SelectedSquares.Count == 0)
            {
                objNotify.Text = "Please select one or more squares to edit";
                objNotify.IsOpen = true;
                return;
            }

            //User hasn't selected squares that make up a rectangle
            if (!ValidateSquares())
            {
                objNotify.Text = "Please make sure your selection makes up a square";
                objNotify.IsOpen = true;
                return;
            }

            // The popup is reset for a new item: SelectedItem null makes Ok build a new TimeItem,
            // the font goes back to 18, and picture, text and preview are cleared. Input type,
            // colour and date keep their last values.
            SelectedItem = null;
            txtFontSize.Text = DefaultFontSize.ToString();
            CurrentFontSize = DefaultFontSize;
            SelectedImageName = "";
            txtInput.Text = "";
            Uri uri = new Uri("/MyTimeline;component/Images/icon.png", UriKind.Relative);

            objIcon.Source = new BitmapImage(uri);
            objEditItem.IsOpen = true;
        }
        
        /// <summary>
        /// True when the selected squares fill their bounding box exactly. The minimum and maximum
        /// column and row are found, then every cell in that box must be in the selection. Example:
        /// (2,0),(3,0),(2,1) gives columns 2–3 and rows 0–1; (3,1) is missing, so the result is
        /// false.
        /// </summary>
        private bool ValidateSquares()
        {
            if (SelectedSquares.Count == 0)
                return false;

            SelectedSquares.Sort();

            // Maxima start at 0 because the column and row indexes of drawn squares start at 0.
            int minx = int.MaxValue;
            int maxx = 0;
            int miny = int.MaxValue;
            int maxy = 0;

            foreach (Deuce<int, int> d in SelectedSquares)
            {
                if (d.One < minx)
                    minx = d.One;

                if (d.One > maxx)
                    maxx = d.One;

                if (d.Two < miny)
                    miny = d.Two;

                if (d.Two > maxy)
                    maxy = d.Two;
            }

            // Both bounds are inclusive, hence the + 1.
            for (int x = minx; x < maxx + 1; x++)
            {
                for (int y = miny; y < maxy + 1; y++)
                {
                    if (!SelectedSquares.Contains(new Deuce<int, int>(x, y)))
                        return false;
                }
            }

            return true;
        }

        #endregion

        #region NewTimeline Template

        /// <summary>
        /// Confirms the settings popup. A blank name keeps the popup open and changes nothing.
        /// </summary>
        private void btnNewTimelineOk_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                return;
            }

            //No project yet, so create one
            if (App.ViewModel.CurrentProject == null)
                FileManager.CreateProject(txtName.Text);
            else
                App.ViewModel.CurrentProject.Name = txtName.Text;
                                
            // CurrentProject is read here even on the create path, so this depends on
            // CreateProject having made the new project current.
            App.ViewModel.CurrentProject.HeaderType = (TimeLineHeaders)lstTimeLineType.SelectedItem;

            // Redrawn before closing so the new header type takes effect at once.
            RenderTimeline();
            objNewTimeLine.IsOpen = false;
        }

        private void btnNewTimelineCancel_Click(object sender, RoutedEventArgs e)
        {
            //No project has been selected or created so no other way then to return to the mainpage
            if (App.ViewModel.CurrentProject == null)
            {
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)); 
            }
              else
              {
                  objNewTimeLine.IsOpen = false; 
              }
          }

        //The icon of the current timeline project is selected
        private void objTimeLineIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The result arrives in pcttl_Completed.
            pcttl.Show();
        }

        private void pcttl_Completed(object sender, PhotoResult e)
        {
            if (e.ChosenPhoto != null)
            {
                // The chosen picture goes to temp/icon.png and the preview reloads from there; a
                // cancelled chooser gives a null stream and nothing changes.
                FileManager.SaveIconToTemp(e.ChosenPhoto);
                objTimeLineIcon.Source = FileManager.GetImageFile("temp/icon.png");
            }
        }

        #endregion        

        #region EditItem Template

        //The square the user wants to change is selected
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The chooser is asked for a picture sized to the selection in pixels: 2 columns by 1
            // row gives 340 by 165.
            Deuce<int, int> size = GetSquareWidth();
          
            pct.PixelWidth = size.One * CellSize - 10;
            pct.PixelHeight = size.Two * CellSize - 10;

            pct.Show();
        }

        //The imagepicker is closed, save the image
        private void pct_Completed(object sender, PhotoResult e)
        {
            if (e.ChosenPhoto != null)
            {
                // Only the file name is kept; every reader combines it with the current project's
                // path.
                SelectedImageName = System.IO.Path.GetFileName(e.OriginalFileName);
                // The column count of the selection, or of the tapped item, is passed to
                // SaveAndResize along with the target path.
                FileManager.SaveAndResize(FileManager.Combine(App.ViewModel.CurrentProjectPath, System.IO.Path.GetFileName(e.OriginalFileName)), e.ChosenPhoto, GetSquareWidth().One);
                // The preview reloads the stored copy from the project folder, not the chooser's
                // stream.
                objIcon.Source = FileManager.GetImageFile(FileManager.Combine(App.ViewModel.CurrentProjectPath, SelectedImageName));
            }

        }

        //Calculate the width and height of the squares the user has selected
        private Deuce<int, int> GetSquareWidth()
        {
            // Returns the columns and rows spanned by the selection, or by the tapped item when
            // SelectedItem is set; with no squares it answers 1 by 1. Example:
            // (1,0),(2,0),(1,1),(2,1) gives 2 by 2.
            Deuce<int, int> size = new Deuce<int, int>(1,1);
            // A tapped item is measured by its own squares, since tapping it cleared the selection.
            List<Deuce<int, int>> squares = SelectedItem == null ? SelectedSquares : SelectedItem.Coords;

            if (squares.Count == 0)
                return size;

            // Sorting works in place, so this reorders SelectedSquares or the item's Coords.
            squares.Sort();

            int minx = int.MaxValue;
            int maxx = 0;
            int miny = int.MaxValue;
            int maxy = 0;

            foreach (Deuce<int, int> d in squares)
            {
                if (d.One < minx)
                    minx = d.One;

                if (d.One > maxx)
                    maxx = d.One;

                if (d.Two < miny)
                    miny = d.Two;

                if (d.Two > maxy)
                    maxy = d.Two;
            }

            // Inclusive span: columns 1 to 2 count as 2.
            size.One = (maxx + 1) - minx;
            size.Two = (maxy + 1) - miny;

            return size;
        }

        //User press Ok Button
        private void btnEditItemOk_Click(object sender, RoutedEventArgs e)
        {
            // A tapped item is edited in place; otherwise a new TimeItem is built and only joins
            // the project at the end.
            TimeItem item = this.SelectedItem;

            if (item == null)
                item = new TimeItem();

            //Person didn't select an image or text! The text counts unless the type is Image, the
            //image unless it is Text. This is checked before the item is changed, so a refused
            //edit leaves it as it was.
            if ((objInputType.SelectedItem.ToString() == "Image" || string.IsNullOrWhiteSpace(txtInput.Text))
                && (objInputType.SelectedItem.ToString() == "Text" || string.IsNullOrWhiteSpace(SelectedImageName)))
            {
              objNotify.Text = "Please select an image or some text";
              objNotify.IsOpen = true;
              return;
            }

            // Put back when the date is refused below, so that Cancel leaves the item as it was.
            DateTime previousDate = item.Date;

            // With no date picked, the item takes today's date at midnight.
            if (objDate.Value.HasValue)
            {
                item.Date = objDate.Value.Value;
            }

            else  //Set to Current Date
            {
                item.Date = DateTime.Now.Date;
            }

            //Timeline must be in increasing time order 
            if (App.ViewModel.CurrentProject.Items.Contains(item))
            {
                // An item already in the project is checked at its own first sorted square. Its
                // Date already holds the new value, so its own squares never fail the test.
                item.Coords.Sort();
                if (!ValidateDate(item.Date, item.Coords.First()))
                {
                    item.Date = previousDate;
                    objNotify.Text = "The date in this square must be later then the previous squares";
                    objNotify.IsOpen = true;
                    return;
                }
                   
              }
              else
              {
                  // A new item is checked at the first sorted selected square. A refused date
                  // needs no undo here, because the new TimeItem is simply dropped.
                  SelectedSquares.Sort();
                  if (!ValidateDate(item.Date, SelectedSquares.First()))
                  {
                      objNotify.Text = "The date in this square must be later then the previous squares";
                      objNotify.IsOpen = true;
                      return;
                  }
              }

            //The user selected text or image&text so we should save text related info
            if (objInputType.SelectedItem.ToString() == "Text" || objInputType.SelectedItem.ToString()=="Image & Text")
            {
                // Colour and font size are stored only when text is part of the item; Image alone
                // clears the text but leaves the old colour and size on the item.
                item.Text = txtInput.Text;
                item.BackgroundColour = ((Deuce<Color, string>)objBackgroundColour.SelectedItem).One;
                item.FontSize = CurrentFontSize;
              }
            else
            {
                item.Text = null;
            }

            //The user selected image or image&text so we should save image info
          if (objInputType.SelectedItem.ToString() == "Image" || objInputType.SelectedItem.ToString()=="Image & Text")
            {
              // Image alone or both keep the chosen file name; Text alone clears it, so
              // RenderTimeline draws the item as a text box.
              item.ImageName = SelectedImageName;
            }
            else
            {
                item.ImageName = null;
            }

            // Squares are appended and the item added only when a selection exists. A tapped item
            // arrives with the selection cleared, so it stays in the list with its old squares.
            if (SelectedSquares.Count > 0)
            {
                item.Coords.AddRange(SelectedSquares.ToArray());
                App.ViewModel.CurrentProject.Items.Add(item);
            }

            // The selection is emptied before redrawing, since the redraw recreates every square
            // unmarked.
            SelectedSquares.Clear();
            objEditItem.IsOpen = false;
            RenderTimeline();
        }
        
        //New item which is to be added must have a date which is larger then those of the squares in the previous column
        private bool ValidateDate(DateTime newDate, Deuce<int,int> co)
        {        
                // Checks every cell from column 0, row 0 up to co inclusive; e.g. co (3,1) covers
                // 8 cells in columns 0–3 and rows 0–1. For each cell only the first item in list
                // order that holds it is compared: a strictly later date refuses, an equal one
                // passes.
                for (int x = 0; x < co.One + 1; x++)
                {
                   for (int y = 0; y < co.Two + 1; y++)
                    {
                        foreach(TimeItem i in App.ViewModel.CurrentProject.Items)
                        {
                            if (i.Coords.Contains(new Deuce<int, int>(x, y)))
                            {
                                if (i.Date > newDate)
                                    return false;
                                else
                                    break; //Try next square
                            }
                        }
                    }
                }

                return true;
        }

        //User has choosen to not save the item
        private void btnEditItemCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards what is in the controls; the item itself is changed only by an Ok
            // that gets past its checks.
            objEditItem.IsOpen = false;
        }

        //Keep the popup open
        private void objDate_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            objEditItem.IsOpen = true;
        }

        //Item must be deleted
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Only an item reached by tapping can be deleted; in the Add flow SelectedItem is null
            // and the button does nothing.
            TimeItem item = this.SelectedItem;

            if (item == null)
            return;

            App.ViewModel.CurrentProject.Items.Remove(item);
                objEditItem.IsOpen = false;
            RenderTimeline();
        }

        #endregion

        #region RenderTimeline

        //Create the "Timeline"
        private void RenderTimeline()
        {
            if (App.ViewModel.CurrentProject == null)
                return; //User is in settings

            // The progress bar spins while the grid is rebuilt from nothing.
            objProgress.IsIndeterminate = true;

            // Every square, item and header is recreated, so blue marks from earlier draws are
            // lost.
            objGrid.Children.Clear();

            // Headers drawn for row-0 items, kept with their dates so that those in the same
            // period can be merged after all items are placed.
            List<HeaderFix> headers = new List<HeaderFix>();
            TimeLineProject p = App.ViewModel.CurrentProject;

            p.Items.Sort();

            //Render the items above the squares first
            foreach (TimeItem i in p.Items)
            {
                    int width;
                    int height;

                    // After sorting, the first and last squares are taken as the item's opposite
                    // corners for its size and position.
                    i.Coords.Sort();

                    // Example: a 2-column, 1-row item is 340 wide and 165 high.
                    width = ((i.Coords.Last().One - i.Coords.First().One) + 1) * CellSize - 10;
                    height = ((i.Coords.Last().Two - i.Coords.First().Two) + 1) * CellSize - 10;

                    // Only items touching the top row get a header, and none do when the type is
                    // None.
                    if (i.Coords.First().Two == 0 && p.HeaderType != TimeLineHeaders.None)
                    {
                        // A 40-pixel strip with a grey bottom rule over the item's columns; grid
                        // content starts 50 pixels down, which leaves room for it.
                        Border header = new Border()
                        {                         
                            BorderThickness = new Thickness(0,0,0,2),
                            Width = width,
                            Height = 40,
                            Margin = new Thickness(i.Coords.First().One * CellSize + 5, 5, 5, 5),
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            BorderBrush = new SolidColorBrush(Color.FromArgb(255, 147, 147, 147))
                        };
                       
                        TextBlock txtHeader = new TextBlock()
                        {
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                            TextAlignment = TextAlignment.Left,
                            FontSize = 20,
                            
                        };

                        if (p.HeaderType == TimeLineHeaders.Day)
                        {
                            // Custom format giving day and month numbers with the culture's date
                            // separator, e.g. 14 March shows as 14/3 where the separator is a
                            // slash.
                            txtHeader.Text = i.Date.ToString("d/M");
                        }
                        else if (p.HeaderType == TimeLineHeaders.Month)
                        {
                            // Full month name in the current culture.
                            txtHeader.Text = i.Date.ToString("MMMM");
                        }
                        else if (p.HeaderType == TimeLineHeaders.Year)
                        {
                            txtHeader.Text = i.Date.Year.ToString();
                        }


                        header.Child = txtHeader;

                        objGrid.Children.Add(header);

                        headers.Add(new HeaderFix(i.Date, header,i));
                    }
                
                    // An item with a picture draws the picture and, if it also has text, a
                    // caption; an item with only text draws a coloured text box; an item with
                    // neither draws nothing but still keeps its cells free of empty squares.
                    if (!string.IsNullOrWhiteSpace(i.ImageName))
                    {
                        //Display Images                                                
                        Image img = new Image()
                        {
                            Width = width,
                            Height = height,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            Stretch = System.Windows.Media.Stretch.UniformToFill,
                            Margin = new Thickness(i.Coords.First().One * CellSize + 5, i.Coords.First().Two * CellSize + 50, 5, 5),
                            Source = FileManager.GetImageFile(FileManager.Combine(App.ViewModel.CurrentProjectPath, i.ImageName)),
                            Tag = i
                        };

                        // Tag carries the item so the release handler can open it; press and
                        // release are both wired so the tap can be measured.
                        img.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                        img.MouseLeftButtonUp += new MouseButtonEventHandler(img_MouseLeftButtonUp);

                        objGrid.Children.Add(img);

                        if (!string.IsNullOrWhiteSpace(i.Text))
                        {
                            // A 40-high caption placed at (last row + 1) * 175, which overlays the
                            // bottom 40 pixels of the picture: for a row-0 picture spanning 50 to
                            // 215, the caption spans 175 to 215.
                            Border border = new Border()
                            {
                                Width = width,
                                Height = 40,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                Margin = new Thickness(i.Coords.First().One * CellSize + 5, (i.Coords.Last().Two + 1) * CellSize, 5, 5),
                                Background = new SolidColorBrush(i.BackgroundColour),
                                Tag = i
                            };

                            TextBlock txt = new TextBlock()
                            {
                                Text = i.Text,
                                FontSize = i.FontSize,
                                Margin = new Thickness(4),
                                TextWrapping = System.Windows.TextWrapping.Wrap,
                            };

                            border.Child = txt;
                            border.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                            border.MouseLeftButtonUp += new MouseButtonEventHandler(img_MouseLeftButtonUp);

                            objGrid.Children.Add(border);
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(i.Text))
                    {
                        //Display text                        
            Border border = new Border()
            {
                        Width = width,
                        Height = height,                        
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Margin = new Thickness(i.Coords.First().One * CellSize + 5, i.Coords.First().Two * CellSize + 50, 5, 5),
                        Background = new SolidColorBrush(i.BackgroundColour),
                        Tag = i
            };

                // Text-only boxes use a wider inner margin (8) than captions (4).
                TextBlock txt = new TextBlock()
                {
                    Text = i.Text,
                    FontSize = i.FontSize,
                    Margin = new Thickness(8),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                };

                border.Child = txt;
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                    border.MouseLeftButtonUp += new MouseButtonEventHandler(img_MouseLeftButtonUp);

                    objGrid.Children.Add(border);
                }                
            }

            //Render empty boxes which are visible to the user
            for (int i = 0; i < horizontalSquares; i++)
            {
                // Four rows; a cell covered by any item gets no empty square.
                for (int j = 0; j < 4; j++)
                {
                    Deuce<int, int> co = new Deuce<int, int>(i, j); 

                    if (p.Items.Where(t => t.Coords.Contains(co)).Any())
                    {
                        continue;
                    }

                    CreateSquare(i, j);
                }
            }

            //Merge headers of items that fall in the same period
            headers.Sort();

            // Walks the sorted headers and keeps the first header of the current period; each
            // later header in the same period widens that one and is removed from the grid.
            DateTime previous=DateTime.MinValue;
            Border currentheader=null;
            bool newPeriod=false;

            foreach (HeaderFix hf in headers)
            {
                newPeriod = false;
                if (p.HeaderType == TimeLineHeaders.Day)
                {
                  // Day mode compares full DateTime values, so dates that differ only in time of
                  // day count as separate periods.
                  newPeriod=previous != hf.Date;
                }
                else if (p.HeaderType == TimeLineHeaders.Month)
                {
                    // Both dates are moved back to the first of their month, e.g. 14 March and 2
                    // March both become 1 March and merge.
                    newPeriod= previous.AddDays(-1 * (previous.Day - 1)) != hf.Date.AddDays(-1 * (hf.Date.Day - 1));
                }
               else if (p.HeaderType == TimeLineHeaders.Year)
                {
                    newPeriod= previous.Year != hf.Date.Year;
                }

                if (newPeriod)
              {
                  previous = hf.Date;
                  currentheader=hf.Header;
                  continue;
                  
                }

                // Width grows by the removed header's width plus the 10-pixel gap, so two 165-wide
                // headers become 340, the width of a two-column item.
                currentheader.Width += hf.Header.Width + 10;
                objGrid.Children.Remove(hf.Header);
            }

            objProgress.IsIndeterminate = false;
        }

        private void CreateSquare(int i, int j)
        {
            // The cell's coordinates ride in Tag and are what gets added to or removed from
            // SelectedSquares.
            Deuce<int, int> cor = new Deuce<int, int>(i, j);

            // 173 wide at a 175 pitch leaves 2 pixels between squares, and rows start 50 down
            // below the header strip. The background has alpha 1, nearly invisible but not null,
            // so the square still takes taps.
            Border b = new Border()
            {
                Width = 173,
                Height = 173,
                BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 193, 193, 193)),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(i * CellSize + 5, j * CellSize + 50, 5, 5),
                Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)),
                Tag = cor
            };

            b.MouseLeftButtonDown+= new MouseButtonEventHandler(b_MouseLeftButtonDown);
            b.MouseLeftButtonUp += new MouseButtonEventHandler(b_MouseLeftButtonUp);

            objGrid.Children.Add(b);
        }
        #endregion

        #region Scroll Event
        //Add extra squares when user scrolls to the right
        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // Before a timeline is created no grid is drawn, so there is nothing to widen.
            if (App.ViewModel.CurrentProject == null)
                return;

            // At the right end of the scroll range six more columns are created in place, without
            // a full redraw; each move event at the end adds another six.
            if (objScrollView.HorizontalOffset >= objScrollView.ScrollableWidth)
            {
                horizontalSquares+=6;
                // Loops over only the new columns, e.g. 10 to 15 on the first extension.
                for(int i=horizontalSquares-6; i<horizontalSquares; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        bool found = false;
                        foreach (TimeItem ti in App.ViewModel.CurrentProject.Items)
                        {
                            if (ti.Coords.Contains(new Deuce<int, int>(i, j)))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            CreateSquare(i, j);
                    }
                }
            }
        }

        #endregion

        #region Events

        //Edit item which is selected by the user
        void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only horizontal travel counts: a release within 15 pixels of the press in x is a
            // tap, e.g. 100 to 112 is 12 and opens the item, while a purely vertical drag never
            // cancels it.
            Point mouseUp = e.GetPosition(objGrid);
            double distance = Math.Abs(mouseDown.X - mouseUp.X);

            if (distance > 15)
            {
                //User Moved Finger then normal tap so don't do anything
                return;
            }


            TimeItem currentitem = null;

            if (sender is Image)
            {
                // Pictures and text boxes both carry their TimeItem in Tag.
                currentitem = (TimeItem)((Image)sender).Tag;
            }

            if (sender is Border)
            {
                currentitem = (TimeItem)((Border)sender).Tag;
            }

            objDate.Value = currentitem.Date;

            if (currentitem.Text != null)
            {
                txtInput.Text = currentitem.Text;

                // The saved colour is matched to a palette entry by its string form; with no match
                // the picker keeps its current choice.
                for (int i=0; i < objBackgroundColour.Items.Count; i++)
                {
                    Color colour=((Deuce<Color,string>)objBackgroundColour.Items[i]).One;

                    if (colour.ToString() == currentitem.BackgroundColour.ToString())
                    {
                        objBackgroundColour.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                txtInput.Text = "";
            }

            if (!string.IsNullOrWhiteSpace(currentitem.ImageName))
            {
                objIcon.Source = FileManager.GetImageFile(FileManager.Combine(App.ViewModel.CurrentProjectPath, currentitem.ImageName));
            }
            else
            {
                Uri uri = new Uri("/MyTimeline;component/Images/icon.png", UriKind.Relative);
                objIcon.Source = new BitmapImage(uri);
            }

            // Sizes under 18 are raised to 18, so the steppers start within their range.
            CurrentFontSize = currentitem.FontSize;
            
            if (CurrentFontSize<DefaultFontSize)
                CurrentFontSize=DefaultFontSize;
            
            txtFontSize.Text = CurrentFontSize.ToString();

            SelectedImageName = currentitem.ImageName;

            //Image & Text
            if (!string.IsNullOrWhiteSpace(currentitem.ImageName) && !string.IsNullOrWhiteSpace(currentitem.Text))
            {
                // An item with neither image nor text leaves the input type unchanged.
                objInputType.SelectedIndex=objInputType.Items.IndexOf("Image & Text");
            }
            else if (!string.IsNullOrWhiteSpace(currentitem.ImageName)) //Image
            {
                objInputType.SelectedIndex = objInputType.Items.IndexOf("Image");
            }
            else if (!string.IsNullOrWhiteSpace(currentitem.Text)) //Text
            {
                objInputType.SelectedIndex = objInputType.Items.IndexOf("Text");
             }

            // Tapping an item drops any square selection, so the edit popup works on that item
            // alone; the grid is drawn again so that no square stays marked.
            SelectedSquares.Clear();
            RenderTimeline();
            // Set after the redraw; GetSquareWidth and the Ok handler read it to work on this
            // item.
            SelectedItem = currentitem;

            objEditItem.IsOpen = true;
        }

        void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shares mouseDown with the square handlers, since only one press is in progress at a
            // time.
            mouseDown = e.GetPosition(objGrid);
        }

        //User has selected or deselected a square
        void b_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mouseUp = e.GetPosition(objGrid);
            double distance = Math.Abs(mouseDown.X - mouseUp.X);
            
            if (distance > 15)
            {
                //User Moved Finger then normal tap so don't do anything
                return;
            }


            // The sender's Tag holds its coordinates.
            Border b = (Border)sender;

            //Toggle the selection of the square by its background colour
            if (b.Background is SolidColorBrush && ((SolidColorBrush)b.Background).Color == Colors.Blue)
            {
                // Blue means selected; unselecting restores the nearly transparent background and
                // drops the coordinates from the selection.
                b.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
                SelectedSquares.Remove((Deuce<int, int>)b.Tag);
            }
            else
            {
                b.Background = new SolidColorBrush(Colors.Blue);
                SelectedSquares.Add((Deuce<int, int>)b.Tag);
            }
        }

        void b_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = e.GetPosition(objGrid);
        }
   

        private void objInputType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing to show when the event only removes a selection.
            if (e.AddedItems.Count == 0)
                return;

            if (e.AddedItems[0].ToString() == "Text")
            {
                objImageOptions.Visibility = System.Windows.Visibility.Collapsed;
                objTextOptions.Visibility = System.Windows.Visibility.Visible;
                // The font size steppers show only for Text alone; for Image & Text they stay
                // hidden while the text options show.
                grdFontSize.Visibility = System.Windows.Visibility.Visible;          
            }
            else if(e.AddedItems[0].ToString()=="Image")
            {
                objImageOptions.Visibility = System.Windows.Visibility.Visible;
                objTextOptions.Visibility = System.Windows.Visibility.Collapsed;
                grdFontSize.Visibility = System.Windows.Visibility.Collapsed;                
            }
            else if (e.AddedItems[0].ToString() == "Image & Text")
            {
                objImageOptions.Visibility = System.Windows.Visibility.Visible;
                objTextOptions.Visibility = System.Windows.Visibility.Visible;
                grdFontSize.Visibility = System.Windows.Visibility.Collapsed;
          }
        }

        //User reduces the fontsize
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Steps down by 2 only while above 18, e.g. 22, 20, 18 and then no lower.
            if (CurrentFontSize>DefaultFontSize)
          {
            CurrentFontSize = CurrentFontSize - 2;
          }
            // The box is refreshed even when the size did not change.
            txtFontSize.Text = CurrentFontSize.ToString();
        }
        //User enlarges the fontsize
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
                          
            // Steps up by 2 while below 100, e.g. 96, 98, 100 and then it stops.
            if (CurrentFontSize<100)
          {
            CurrentFontSize = CurrentFontSize + 2;
          }
            txtFontSize.Text = CurrentFontSize.ToString();
          }
        #endregion      

  }
}

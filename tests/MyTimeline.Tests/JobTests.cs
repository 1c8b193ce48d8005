/*
 * Drives the app's main jobs end to end through a phone object: each test issues text commands
 * such as select, tap, bar and hold, then checks the view model, isolated storage, shell tiles and
 * the rendered screen text. Each test builds its own phone, so every check reads the state left by
 * the commands just before it. Message boxes take their replies from the answers lines. Browser,
 * store and prompt effects show up in the console output gathered in Start.Output.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AppCore;
using Microsoft.Phone.Shell;
using Xunit;

namespace MyTimeline.Tests
{
    /// <summary>One test a job of the app, driven through the emulator as a person would.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so before each one this wipes storage,
        /// settings, tiles, transfers and the view model and turns trial mode back on.
        /// </summary>
        public JobTests() { Start.Clean(); }

        [Fact]
        public void Start_counts_the_open_and_shows_the_lists_with_each_icon()
        {
            // The project is created and saved before the phone starts, so the main page finds it
            // in storage on its first load.
            FileManager.CreateProject("Holiday");
            FileManager.SaveProject(App.ViewModel.CurrentProject);

            var phone = Start.Phone();

            // One start after a clean store leaves the opened counter at 1.
            Assert.Equal(1, ApplicationSettings.ApplicationOpenedCount());
            Assert.Equal("Timeline", SettingsManager.AppName);
            // With no icon chosen, the listed timeline shows the default icon path after its name.
            Assert.Contains("Holiday  (/MyTimeline;component/Images/icon.png)", phone.Screen());
            // Index 0 of this list is Add New and index 1 is Settings, which later tests select by
            // index.
            Assert.Equal(new object[] { "Add New", "Settings" }, ((ListBox)phone.Find("lstActions")).Items.Cast<ActionItem>().Select(a => a.Name));
            // Nothing has been shared yet, so the shared list stays empty.
            Assert.Empty(((ListBox)phone.Find("lstShared")).Items);
        }

        [Fact]
        public void New_timeline_needs_a_name_and_cancel_goes_back_to_the_main_page()
        {
            var phone = Start.Phone();
            phone.Do("select lstActions 0");
            // Pressing OK with an empty name leaves the popup open and creates no project.
            phone.Do("tap btnNewTimelineOk");
            Assert.True(((Popup)phone.Find("objNewTimeLine")).IsOpen);
            Assert.Null(App.ViewModel.CurrentProject);

            phone.Do("tap btnNewTimelineCancel");
            Assert.IsType<MainPage>(phone.Page);

            // Editor.NewTimeline starts over with a fresh phone; a header argument of 3 yields the
            // Year header type.
            phone = Editor.NewTimeline("Holiday", 3);
            Assert.False(((Popup)phone.Find("objNewTimeLine")).IsOpen);
            Assert.Equal("Holiday", App.ViewModel.CurrentProject.Name);
            Assert.Equal(TimeLineHeaders.Year, App.ViewModel.CurrentProject.HeaderType);
        }

        [Fact]
        public void Editing_the_grid_adds_opens_deletes_items_and_widens_at_the_right_edge()
        {
            var phone = Editor.NewTimeline("Holiday");
            // The trailing pairs are squares (0,0) and (1,0), so the item covers two squares, as
            // the next asserts check.
            Editor.AddText(phone, "2024-05-03", "Beach", 0, 0, 1, 0);
            var item = App.ViewModel.CurrentProject.Items.Single();
            Assert.Equal("Beach", item.Text);
            Assert.Equal(2, item.Coords.Count);
            Assert.Contains("\"Beach\"", phone.Screen());

            var grid = (Grid)phone.Find("objGrid");
            // Item borders carry their item in Tag; spanning two squares makes this one 340 wide.
            Assert.Equal(340, grid.Children.OfType<Border>().First(b => b.Tag == item).Width);
            Editor.TapItem(phone, item);
            Assert.True(((Popup)phone.Find("objEditItem")).IsOpen);
            Assert.Equal("Beach", ((TextBox)phone.Find("txtInput")).Text);
            phone.Do("tap btnEditItemCancel");
            Assert.False(((Popup)phone.Find("objEditItem")).IsOpen);

            // Tapping the item again reopens the edit popup so it can be deleted.
            Editor.TapItem(phone, item);
            phone.Do("tap btnDeleteItem");
            Assert.Empty(App.ViewModel.CurrentProject.Items);
            // With the item gone the grid holds 40 children.
            Assert.Equal(40, grid.Children.Count);

            // Scrolling to the right edge adds columns, growing the grid from 40 to 64 children.
            phone.Do("move objScrollView");
            Assert.Equal(64, grid.Children.Count);
        }

        [Fact]
        public void Timeline_settings_rename_and_change_the_header_type()
        {
            var phone = Start.Phone();
            phone.Do("select lstActions 0");
            // Opened from Add New with no project yet, the settings bar item and a scroll must log
            // no error and leave the new-timeline popup open.
            phone.Do("bar Timeline Settings");
            phone.Do("move objScrollView");
            Assert.DoesNotContain("[error]", Start.Output.ToString());
            Assert.True(((Popup)phone.Find("objNewTimeLine")).IsOpen);

            phone = Editor.NewTimeline("Holiday");
            phone.Do("bar Timeline Settings");
            // The settings popup is filled from the current project.
            Assert.Equal("Holiday", ((TextBox)phone.Find("txtName")).Text);
            Assert.Contains("/MyTimeline;component/Images/icon.png", phone.Screen());

            phone.Do("set txtName Text Trip");
            // Index 2 of the type list gives the Month header type, as checked below.
            phone.Do("select lstTimeLineType 2");
            phone.Do("tap btnNewTimelineOk");
            Assert.Equal("Trip", App.ViewModel.CurrentProject.Name);
            Assert.Equal(TimeLineHeaders.Month, App.ViewModel.CurrentProject.HeaderType);
        }

        [Fact]
        public void Save_writes_the_project_and_the_main_page_reads_it_anew()
        {
            var phone = Editor.NewTimeline("Holiday");
            Editor.AddText(phone, "2024-05-03", "Beach", 2, 1);
            // A background colour is picked before saving, so the save writes more than a default
            // project.
            phone.Do("select objBackgroundColour 11");
            phone.Do("bar Save");

            Assert.IsType<MainPage>(phone.Page);
            string id = App.ViewModel.CurrentProject.ID;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("projects/" + id + "/project.xml"));
            // Reading the project back from storage shows that name, coordinates and date survive
            // the round trip.
            var loaded = FileManager.LoadProject(id);
            Assert.Equal("Holiday", loaded.Name);
            Assert.Equal(new Deuce<int, int>(2, 1), loaded.Items.Single().Coords.Single());
            Assert.Equal(new DateTime(2024, 5, 3), loaded.Items.Single().Date);
            // The main page reloads its list after the save and shows the project at index 0.
            Assert.Contains("[0] Holiday", phone.Screen());
        }

        [Fact]
        public void View_draws_the_timeline_read_only_with_its_menu()
        {
            // Header type 1 labels columns by day and month, so 2024-05-03 shows as 3/5.
            var phone = Editor.NewTimeline("Holiday", 1);
            Editor.AddText(phone, "2024-05-03", "Beach", 0, 0);
            phone.Do("bar Save");
            phone.Do("select lstAll 0");

            // Selecting a saved timeline on the main page opens it in the read-only view.
            Assert.IsType<TimeLineView>(phone.Page);
            string screen = phone.Screen();
            Assert.Contains("\"3/5\"", screen);
            Assert.Contains("\"Beach\"", screen);
            Assert.Contains("menu: Share, Pin to Start, Edit, Delete", screen);
            Assert.DoesNotContain("#01FFFFFF", screen);
        }

        [Fact]
        public void Pin_to_start_makes_a_tile_that_opens_the_timeline()
        {
            var phone = Editor.NewTimeline("Holiday");
            phone.Do("bar Save");
            string id = App.ViewModel.CurrentProject.ID;
            // Holding the list entry and choosing Pin to Start creates exactly one tile.
            phone.Do("hold lstAll 0 Pin to Start");

            var tile = ShellTile.ActiveTiles.Single();
            Assert.Equal("/TimeLineView.xaml?ID=" + id, tile.NavigationUri.OriginalString);
            Assert.Equal("Holiday", tile.Data.Title);
            // Without an icon the tile uses the packaged default image.
            Assert.Equal("/Images/IconContent.png", ((StandardTileData)tile.Data).BackgroundImage.OriginalString);

            // Resetting the view model makes the tile's link load the project from storage, as a
            // fresh launch would.
            Start.NewProcess();
            phone = Start.Phone(tile.NavigationUri.OriginalString);
            Assert.IsType<TimeLineView>(phone.Page);
            phone.Do("bar Main Menu");
            Assert.IsType<MainPage>(phone.Page);

            Start.NewProcess();
            // An id with no saved project sends the app back to the main page.
            phone = Start.Phone("/TimeLineView.xaml?ID=unknown");
            Assert.IsType<MainPage>(phone.Page);
        }

        [Fact]
        public void Delete_after_ok_removes_the_folder_and_the_list_item()
        {
            // The answers are read in turn: the first delete confirmation gets cancel, the second
            // gets ok.
            var phone = Editor.NewTimeline("Holiday", answers: "cancel\nok\n");
            phone.Do("bar Save");
            string id = App.ViewModel.CurrentProject.ID;

            phone.Do("hold lstAll 0 Delete");
            // Cancel keeps the timeline.
            Assert.Single(App.ViewModel.Items);
            phone.Do("hold lstAll 0 Delete");

            Assert.Empty(App.ViewModel.Items);
            Assert.Empty(((ListBox)phone.Find("lstAll")).Items);
            // A confirmed delete also removes the project's folder from storage.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.False(store.DirectoryExists("projects/" + id));

            // A fresh phone with a single ok answer checks deleting from the view page's app bar.
            phone = Editor.NewTimeline("Trip", answers: "ok\n");
            phone.Do("bar Save");
            phone.Do("select lstAll 0");
            phone.Do("bar Delete");
            Assert.IsType<MainPage>(phone.Page);
            Assert.Empty(((ListBox)phone.Find("lstAll")).Items);
            // Deleting from the view clears the current project as well as the list.
            Assert.Null(App.ViewModel.CurrentProject);
        }

        [Fact]
        public void Settings_shows_help_and_about_and_review_only_outside_trial()
        {
            var phone = Start.Phone();
            phone.Do("select lstActions 1");
            Assert.IsType<Settings>(phone.Page);
            Assert.StartsWith("Timelines", ((TextBlock)phone.Find("txtHelp")).Text);
            Assert.StartsWith("Timeline Version", ((TextBlock)phone.Find("txtAbout")).Text);
            // In trial mode the app bar holds only Follow.
            Assert.EndsWith("app bar: [Follow]" + Environment.NewLine, phone.Screen());
            phone.Do("bar Follow");
            // Follow shows up in the captured output as a browser line.
            Assert.Contains("[browser] http://twitter.com/togranstudios", Start.Output.ToString());

            // With trial off, Settings opened again gains a Review button that leads to the
            // store's review page.
            Microsoft.Phone.Marketplace.LicenseInformation.Trial = false;
            phone.Do("back");
            phone.Do("select lstActions 1");
            phone.Do("bar Review");
            Assert.Contains("[store] review page", Start.Output.ToString());
        }
    }
}

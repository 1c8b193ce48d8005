/*
 * Checks where pictures picked through the photo chooser end up in isolated storage: a timeline's
 * icon, image items scaled down into the project folder, and the picture a pinned tile points at.
 * Picture writes a solid PNG of a given size to the temp folder. TimelineWithIcon feeds one such
 * file to the chooser while creating a timeline.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Shell;
using SkiaSharp;
using Xunit;

namespace MyTimeline.Tests
{
    /// <summary>Pictures: a timeline's icon, image items resized into the project, a pinned tile's picture.</summary>
    public class PictureTests
    {
        public PictureTests() { Start.Clean(); }

        /// <summary>A picture file of the given size, as a person would pick it.</summary>
        private static string Picture(int width, int height)
        {
            // The name carries the size, so tests asking for the same size overwrite one file, and
            // the chosen file's name becomes the item's image name.
            string path = Path.Combine(Path.GetTempPath(), "picture-" + width + "x" + height + ".png");
            using (var bitmap = new SKBitmap(width, height))
            using (var file = File.Create(path))
            {
                bitmap.Erase(SKColors.Orange);
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            return path;
        }

        /// <summary>
        /// Fills the new-timeline popup with a name and a 300x200 icon and confirms it, leaving the
        /// editor open on an unsaved project.
        /// </summary>
        private static Emulator.Phone TimelineWithIcon()
        {
            var phone = Start.Phone();
            phone.Do("select lstActions 0");
            phone.Do("set txtName Text Photos");
            phone.Do("tap objTimeLineIcon");
            phone.Do("choose " + Picture(300, 200));
            phone.Do("tap btnNewTimelineOk");
            return phone;
        }

        [Fact]
        public void A_new_timeline_gets_its_icon_from_the_photo_chooser()
        {
            var phone = TimelineWithIcon();
            string id = App.ViewModel.CurrentProject.ID;
            phone.Do("bar Save");

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists("projects/" + id + "/icon.png"));
                // The icon waits in temp until Save moves it into the project folder.
                Assert.False(store.FileExists("temp/icon.png"));
            }
            // The icon keeps its 300x200 size.
            Assert.Contains("[0] Photos  (picture 300x200)", phone.Screen());
        }

        [Fact]
        public void An_image_item_is_resized_into_the_project_folder()
        {
            var phone = Editor.NewTimeline("Photos");
            Editor.TapSquare(phone, 0, 0);
            phone.Do("bar Add");
            // Index 1 of the input type switches the item to an image.
            phone.Do("select objInputType 1");
            phone.Do("tap objIcon");
            phone.Do("choose " + Picture(1000, 500));
            phone.Do("tap btnEditItemOk");

            string folder = "projects/" + App.ViewModel.CurrentProject.ID;
            Assert.Equal("picture-1000x500.png", App.ViewModel.CurrentProject.Items.Single().ImageName);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Before any save, the project folder holds only the image.
                Assert.Equal(new[] { "picture-1000x500.png" }, store.GetFileNames(folder + "/*"));
                using (var file = store.OpenFile(folder + "/picture-1000x500.png", FileMode.Open))
                using (var codec = SKCodec.Create(file))
                {
                    // The stored file is JPEG even though it keeps the .png name.
                    Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                    // Scaled to 400 wide with its ratio kept: 1000x500 times 0.4 gives 400x200.
                    Assert.Equal(new SKSizeI(400, 200), codec.Info.Size);
                }
            }
            Assert.Contains("Image (picture 400x200)", phone.Screen());

            var item = App.ViewModel.CurrentProject.Items.Single();
            Editor.TapItem(phone, item);
            // Switching back to text clears the image name, and the picture leaves the screen.
            phone.Do("select objInputType 0");
            phone.Do("set txtInput Text Beach");
            phone.Do("tap btnEditItemOk");
            Assert.Null(item.ImageName);
            Assert.DoesNotContain("picture", phone.Screen());
        }

        [Fact]
        public void Pinning_a_timeline_with_an_icon_puts_the_icon_on_the_tile()
        {
            var phone = TimelineWithIcon();
            string id = App.ViewModel.CurrentProject.ID;
            phone.Do("bar Save");
            phone.Do("select lstAll 0");
            phone.Do("bar Pin to Start");

            var tile = (StandardTileData)ShellTile.ActiveTiles.Single().Data;
            // A timeline with an icon gets a tile picture stored under Shared/ShellContent and
            // named by project id, in place of the default image.
            Assert.Equal("isostore:/Shared/ShellContent/" + id + ".png", tile.BackgroundImage.OriginalString);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("Shared/ShellContent/" + id + ".png"));
        }
    }
}

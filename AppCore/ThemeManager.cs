using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppCore
{
    /// <summary>
    /// Brushes from the phone's theme, and the background picture the user may keep in the
    /// isolated store.
    /// </summary>
    public static class ThemeManager
    {
        private const string BackgroundFile = "ThemeBackground.jpg";
        private static Color accentColor;
        private static Color foregroundColor;
        private static bool themeRead;

        /// <summary>
        /// True when the last GetThemeImageBrush found a background picture.
        /// </summary>
        public static bool ImageSet { get; private set; }

        public static SolidColorBrush GetAccentBrush()
        {
            if (!themeRead)
                GetThemeDetails();
            return new SolidColorBrush(accentColor);
        }

        public static SolidColorBrush GetFontBrush()
        {
            if (!themeRead)
                GetThemeDetails();
            return new SolidColorBrush(foregroundColor);
        }

        /// <summary>
        /// Reads the theme's colours again, as the user may have changed them.
        /// </summary>
        public static void GetThemeDetails()
        {
            accentColor = (Color)Application.Current.Resources["PhoneAccentColor"];
            foregroundColor = (Color)Application.Current.Resources["PhoneForegroundColor"];
            themeRead = true;
        }

        /// <summary>
        /// The background picture kept in the isolated store, or null when there is none.
        /// </summary>
        public static ImageBrush GetThemeImageBrush()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                ImageSet = store.FileExists(BackgroundFile);
                if (!ImageSet)
                    return null;

                BitmapImage image = new BitmapImage();
                using (var stream = store.OpenFile(BackgroundFile, FileMode.Open))
                {
                    image.SetSource(stream);
                }
                return new ImageBrush() { ImageSource = image, Stretch = Stretch.UniformToFill };
            }
        }
    }
}

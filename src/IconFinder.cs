/*
 * Chooses an image for a data-bound value. A label-and-path pair loads the bundled resource at its
 * path, and a project gets its stored icon or else the bundled default.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace MyTimeline
{
    public class IconFinder : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Pairs are checked first, and their second item is taken as a path relative to the
            // app package.
            if (value is Deuce<string, string>)
            {
                var labelAndPath = (Deuce<string, string>)value;
                Uri uri2 = new Uri("/MyTimeline;component/" + labelAndPath.Two, UriKind.Relative);
                return new BitmapImage(uri2);
            }

            TimeLineProject project = value as TimeLineProject;
            // Any value that is neither a pair nor a project yields no image.
            if (project == null)
                return null;

            //try to get custom icon
            object thumb = FileManager.GetImageFile("projects/" + project.ID + "/icon.png");
            // GetImageFile returns null both for a missing icon file and for an empty one, so
            // either case falls through to the default.
            if (thumb != null)
                return thumb;

            //nope picked the default image
            Uri uri = new Uri("/MyTimeline;component/Images/icon.png", UriKind.Relative);
            BitmapImage image = new BitmapImage(uri);

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, so it can only back a one-way binding.
            throw new NotSupportedException();
        }
    }
}

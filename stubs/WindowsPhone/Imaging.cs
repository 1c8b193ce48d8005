// Stand-in of the phone platform: pictures (System.Windows.Media.Imaging).
using System;
using System.IO;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public virtual void SetSource(Stream streamSource) { }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { }

        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) { }
    }
}

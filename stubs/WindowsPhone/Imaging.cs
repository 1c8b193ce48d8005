// Stand-in of the phone platform: pictures (System.Windows.Media.Imaging), decoded, resized and
// encoded with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;

        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Decodes the picture in the stream.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            Bitmap = SKBitmap.Decode(streamSource);
            if (Bitmap == null) throw new ArgumentException("The stream holds no picture.");
            PixelWidth = Bitmap.Width;
            PixelHeight = Bitmap.Height;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            if (source.Bitmap == null) throw new ArgumentException("The source has no picture.");
            Bitmap = source.Bitmap;
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }

        /// <summary>Writes the picture resized to the given size as a JPEG of the given quality.</summary>
        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var resized = Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                resized.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}

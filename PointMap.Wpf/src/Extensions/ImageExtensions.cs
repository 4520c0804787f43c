/*
 * Extension that loads an image from a URI into an Image control, leaving Source untouched when
 * the URI is null.
 */
using System;

using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PointMap.Wpf.Extensions
{
    public static class ImageExtensions
    {
        public static void GetImageSource(this Image image, Uri uri)
        {
            if (uri == null) { return; }

            try
            {
                var x = new BitmapImage();
                x.BeginInit();
                x.UriSource = uri;
                // OnLoad reads the whole image during EndInit; Freeze then makes the bitmap
                // immutable.
                x.CacheOption = BitmapCacheOption.OnLoad;
                x.EndInit();
                x.Freeze();
                image.Source = x;
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}

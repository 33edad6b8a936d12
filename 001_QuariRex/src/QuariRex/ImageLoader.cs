using System;
using System.Windows.Media.Imaging;

namespace QuariRex
{
    internal static class ImageLoader
    {
        /// <summary>
        /// A relative address names a resource of this program.
        /// </summary>
        internal static BitmapImage LoadBitmapImage(Uri uri)
        {
            return new BitmapImage(uri.IsAbsoluteUri ? uri : new Uri(new Uri("pack://application:,,,/"), uri));
        }
    }
}

using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace zalbenix
{
    /// <summary>
    /// Picks the picture of a window button by the Image's name, its state and the monitor's
    /// scale, e.g. Images/CloseImg_ativo_200.png for an active window at 200%.
    /// </summary>
    public static class ImageDpiHelper
    {
        public static string GetDesiredImageUrlForDpi(Image image, bool estado)
        {
            // Only 100% and 200% pictures exist, so the scale is rounded to the nearer one.
            string escala = VisualTreeHelper.GetDpi(image).PixelsPerDip >= 1.5 ? "200" : "100";
            return "pack://application:,,,/Images/" + image.Name + (estado ? "_ativo_" : "_inativo_") + escala + ".png";
        }

        public static void UpdateImageSource(Image image, string imgUrl)
        {
            image.Source = new BitmapImage(new Uri(imgUrl));
        }
    }
}

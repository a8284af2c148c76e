using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace solnevo
{
    /// <summary>
    /// Loads the App assembly's own resources: the string dictionaries (Resource/Language) and the
    /// images (Resource/Image), both built into the assembly as WPF resources.
    /// </summary>
    public static class ResourceHelper
    {
        public const string IMAGE_FOLDER = "pack://application:,,,/App;component/Resource/Image/";

        /// <summary>
        /// Loads a XAML resource dictionary, e.g. /App;component/Resource/Language/StringResources.ko-KR.xaml.
        /// </summary>
        public static ResourceDictionary GenerateDictionary(Uri uri)
        {
            return new ResourceDictionary { Source = uri };
        }

        /// <summary>
        /// The pack URI of an image file, e.g. "robot.png".
        /// </summary>
        public static Uri buildImageUri(string fileName)
        {
            return new Uri(IMAGE_FOLDER + fileName, UriKind.Absolute);
        }

        /// <summary>
        /// Loads the image at once and freezes it, so any thread may use it.
        /// </summary>
        public static BitmapImage buildBitmapImageResource(Uri uri)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = uri;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}

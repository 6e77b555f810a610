// Stand-in for Silverlight's System.Windows.Media and .Imaging: brushes and colours as plain
// values, images as the bytes they were given (no decoding), and the visual tree walk.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public enum Stretch { None }

    public class ImageSource : DependencyObject { }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public static class VisualTreeHelper
    {
        /// <summary>An items control's first child is its scroll viewer, as in its template.</summary>
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var items = reference as ItemsControl;
            if (items != null && childIndex == 0) return items.ScrollViewer;
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }
    }

    namespace Animation { internal static class AnimationNamespace { } }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>Takes PNG, JPEG or GIF bytes; anything else throws, as the decoder would.</summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            using (streamSource) streamSource.CopyTo(copy);
            byte[] bytes = copy.ToArray();
            bool png = bytes.Length > 8 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            bool jpeg = bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8;
            bool gif = bytes.Length > 3 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F';
            if (!png && !jpeg && !gif) throw new InvalidOperationException("not an image");
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

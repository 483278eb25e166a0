// Stand-in for the Windows Phone 7.1 SDK, not the platform: brushes, colours and images that
// keep their values; a BitmapImage downloads its URI and reads the pixel size, drawing nothing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public class CacheMode : DependencyObject { }
    public class BitmapCache : CacheMode { }
    public class ImageSource : DependencyObject { }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) { return ((UIElement)reference).Kids.Count(); }
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return ((UIElement)reference).Kids.ElementAt(childIndex); }

        internal static IEnumerable<UIElement> Descendants(UIElement root)
        {
            foreach (var c in root.Kids)
            {
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the pixel size from a PNG or JPEG header.</summary>
        public void SetSource(Stream streamSource)
        {
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            var b = ms.ToArray();
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
            {
                PixelWidth = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                PixelHeight = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return;
            }
            for (int i = 2; i + 9 < b.Length && b[0] == 0xFF && b[1] == 0xD8; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
            {
                int marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    PixelHeight = (b[i + 5] << 8) | b[i + 6];
                    PixelWidth = (b[i + 7] << 8) | b[i + 8];
                    return;
                }
            }
            throw new IOException("not a PNG or JPEG image");
        }
    }

    public class BitmapImage : BitmapSource
    {
        Uri uriSource;
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        /// <summary>A relative URI names a packaged file; an absolute one is downloaded.</summary>
        public Uri UriSource
        {
            get { return uriSource; }
            set
            {
                uriSource = value;
                if (value == null) return;
                if (!value.IsAbsoluteUri)
                {
                    var file = Path.Combine(AppContext.BaseDirectory, value.OriginalString.TrimStart('/'));
                    // If the packaged file is missing, the size stays 0x0 and no event is raised,
                    // whereas the real BitmapImage raises ImageFailed.
                    if (File.Exists(file)) using (var s = File.OpenRead(file)) SetSource(s);
                    return;
                }
                var wc = new WebClient();
                wc.DownloadDataCompleted += (s, e) =>
                {
                    // A failed download is dropped silently here, with no ImageFailed event as the
                    // real BitmapImage raises.
                    if (e.Error != null) return;
                    SetSource(new MemoryStream(e.Result));
                    ImageOpened?.Invoke(this, new RoutedEventArgs());
                };
                wc.DownloadDataAsync(value);
            }
        }
    }
}

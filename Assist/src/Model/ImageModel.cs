using System.Windows.Media.Imaging;

namespace Assist.Model
{
    public class ImageModel
    {
        public int Index { get; set; }
        public BitmapImage Image { get; set; }
    }
}

// Stand-in for Windows Phone: only what the app calls. Its Main does the phone's part.
namespace System.Windows
{
    public class RoutedEventArgs { }

    public record struct Rect(int X, int Y, int Width, int Height);

    public class Application
    {
        public object RootVisual;
        /// <summary>
        /// Opens the URI as a plain file path, unlike the phone, which reads the resource from the
        /// app package.
        /// </summary>
        public static Resources.StreamResourceInfo GetResourceStream(Uri uri) => new(File.OpenRead(uri.OriginalString));
    }
}

namespace System.Windows.Resources
{
    public record StreamResourceInfo(Stream Stream);
}

namespace System.Windows.Controls
{
    public class Button
    {
        public event EventHandler<RoutedEventArgs> Click;
        public void OnClick() => Click?.Invoke(this, new());
    }

    public class Image { public Media.Imaging.BitmapImage Source; }
}

namespace System.Windows.Media.Imaging
{
    using StbImageSharp;

    public class BitmapImage
    {
        public int PixelWidth, PixelHeight;
        /// <summary>
        /// Silverlight's WriteableBitmap keeps one int per pixel, while this stub uses four bytes
        /// per pixel and gives BitmapImage the array too.
        /// </summary>
        public byte[] Pixels; // red, green, blue, alpha

        public void SetSource(Stream stream)
        {
            var image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            (PixelWidth, PixelHeight, Pixels) = (image.Width, image.Height, image.Data);
        }
    }

    public class WriteableBitmap : BitmapImage
    {
        public WriteableBitmap(int width, int height) => (PixelWidth, PixelHeight, Pixels) = (width, height, new byte[width * height * 4]);
        public WriteableBitmap(BitmapImage source) : this(source.PixelWidth, source.PixelHeight) => source.Pixels.CopyTo(Pixels, 0);
        public void Invalidate() { } // the screen is read from Pixels

        public void Blit(Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            for (int y = 0; y < destRect.Height; y++)
                for (int x = 0; x < destRect.Width; x++)
                {
                    int from = ((sourceRect.Y + y * sourceRect.Height / destRect.Height) * source.PixelWidth + sourceRect.X + x * sourceRect.Width / destRect.Width) * 4;
                    if (source.Pixels[from + 3] > 0)
                        Array.Copy(source.Pixels, from, Pixels, ((destRect.Y + y) * PixelWidth + destRect.X + x) * 4, 4);
                }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage { }
}

namespace Microsoft.Devices
{
    public class PhotoCamera { }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public record PhotoResult(TaskResult TaskResult, Stream ChosenPhoto);

    public class PhotoChooserTask
    {
        public static string Photo; // set by the phone's Main
        public bool ShowCamera;
        public event EventHandler<PhotoResult> Completed;
        /// <summary>
        /// Raises Completed at once inside Show, with no chooser shown, unlike the phone, which
        /// shows a chooser and reports later.
        /// </summary>
        public void Show() => Completed?.Invoke(this, Photo == null ? new(TaskResult.Cancel, null) : new(TaskResult.OK, File.OpenRead(Photo)));
    }
}

namespace FaceDetectionTest
{
    using System.Windows.Controls;
    using Microsoft.Phone.Tasks;
    using StbImageWriteSharp;

    // What the phone's build makes of MainPage.xaml.
    public partial class MainPage
    {
        public Button CaptureImageButton = new();
        public Image facesPic = new();
        void InitializeComponent() => CaptureImageButton.Click += CaptureImageButton_Click;
    }

    public static class Phone
    {
        // Arguments: [photo [screen]]
        public static void Main(string[] args)
        {
            PhotoChooserTask.Photo = args.Select(Path.GetFullPath).FirstOrDefault();
            string screen = Path.GetFullPath(args.ElementAtOrDefault(1) ?? "screen.png");
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var page = (MainPage)new App().RootVisual;
            page.CaptureImageButton.OnClick();
            if (page.facesPic.Source is { } image)
                using (var file = File.Create(screen))
                    new ImageWriter().WritePng(image.Pixels, image.PixelWidth, image.PixelHeight, ColorComponents.RedGreenBlueAlpha, file);
        }
    }
}

/*
 * Runs the phone's Main on a two-face photo, then checks the saved screen's width and its colour
 * at two points on row 55.
 */
using StbImageSharp;
using Xunit;

public class PhoneTests
{
    [Fact]
    public void CaptureImageCoversBothFaces()
    {
        FaceDetectionTest.Phone.Main(["../../../two-faces.jpg", "screen.png"]);
        var screen = ImageResult.FromMemory(System.IO.File.ReadAllBytes("screen.png"));
        Assert.Equal(512, screen.Width);
        foreach (int x in new[] { 115, 400 })
            Assert.Equal([128, 192, 64], screen.Data[((55 * 512 + x) * 4)..][..3]);
    }
}

/*
 * Converts colour bitmaps to one-byte greys, shrinks grey buffers by block averaging, and turns
 * greys back into opaque bitmaps.
 */
using System.Windows.Media.Imaging;

namespace FaceDetector;

public static class Utils
{
    /// <summary>
    /// Weights red, green and blue by 0.30, 0.59 and 0.11 in each four-byte pixel, ignoring alpha.
    /// </summary>
    public static byte[] ToByteArray(this WriteableBitmap bitmap) => bitmap.Pixels.Chunk(4).Select(p => (byte)(0.30 * p[0] + 0.59 * p[1] + 0.11 * p[2])).ToArray();

    public static void DownSample(byte[] data, int width, int height, ref byte[] outData, int factor)
    {
        int outWidth = width / factor;
        for (int i = 0; i < outWidth * (height / factor); i++)
            outData[i] = (byte)Enumerable.Range(0, factor * factor).Average(j => data[(i / outWidth * factor + j / factor) * width + i % outWidth * factor + j % factor]);
    }

    // Grey, opaque, and downsampled by the smallest whole factor that fits data.
    public static WriteableBitmap FromByteArray(this WriteableBitmap bitmap, byte[] data)
    {
        int factor = 1;
        while (bitmap.PixelWidth / factor * (bitmap.PixelHeight / factor) > data.Length)
            factor++;
        var result = new WriteableBitmap(bitmap.PixelWidth / factor, bitmap.PixelHeight / factor);
        result.Pixels = result.Pixels.Select((_, i) => i % 4 == 3 ? (byte)255 : data[i / 4]).ToArray();
        return result;
    }
}

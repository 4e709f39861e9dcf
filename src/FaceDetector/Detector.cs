/*
 * Finds square windows of an image that pass every stage of a cascade read from XML. The
 * constructor flattens the cascade into number arrays. getFaces builds integral tables of greys
 * and squared greys, then slides a window over the image at growing scales. It normalises each
 * window by its mean and deviation and tests it stage by stage. Hits come back raw, or grouped and
 * averaged.
 */
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace FaceDetector;

public record Rectangle(int X, int Y, int Width, int Height);

public class Detector
{
    int _width;
    float[][][] _features; // rectangles: x, y, width, height, weight
    (float Threshold, float[][] Stumps)[] _stages; // stumps: left, right, feature, threshold, left leaf, right leaf

    public Detector(XDocument cascade)
    {
        var root = cascade.Root.Element("cascade");
        _width = (int)root.Element("width");
        _features = root.Element("features").Elements().Select(f => f.Element("rects").Elements().Select(Numbers).ToArray()).ToArray();
        _stages = root.Element("stages").Elements().Select(s => ((float)s.Element("stageThreshold"), s.Element("weakClassifiers").Elements().Select(Numbers).ToArray())).ToArray();
    }

    /// <summary>
    /// Split() leaves empty pieces around runs of whitespace, so those are dropped before parsing.
    /// </summary>
    static float[] Numbers(XElement element) => element.Value.Split().Where(n => n != "").Select(XmlConvert.ToSingle).ToArray();

    public List<Rectangle> getFaces(WriteableBitmap image, float baseScale, float scale_inc, float increment, int min_neighbors, bool doCannyPruning, bool merge)
    {
        byte[] grey = image.ToByteArray();
        int width = image.PixelWidth, height = image.PixelHeight, row = width + 1;
        // The tables have an extra zero first row and column, so every box sum reads four corners
        // without edge checks.
        double[] sums = new double[row * (height + 1)], squares = new double[sums.Length];
        for (int i = 0; i < grey.Length; i++)
        {
            // Pixel (x, y) lands at (y+1)*row + x+1; with width 3, i = 4 (pixel 1, 1) gives 10.
            int j = i + i / width + row + 1;
            sums[j] = grey[i] + sums[j - 1] + sums[j - row] - sums[j - row - 1];
            squares[j] = grey[i] * grey[i] + squares[j - 1] + squares[j - row] - squares[j - row - 1];
        }
        // Normalised without the window's border, as in OpenCV.
        float[] normal = [1, 1, _width - 2, _width - 2];
        var hits = new List<Rectangle>();
        for (float scale = baseScale; scale * _width <= Math.Min(width, height); scale *= scale_inc)
        {
            int side = (int)(scale * _width), step = Math.Max(1, (int)(increment * side));
            // With _width 24 and scale 2, the inner side is 44, so area is 1936.
            double area = Math.Pow((int)(normal[2] * scale), 2);
            for (int y = 0; y + side <= height; y += step)
                for (int x = 0; x + side <= width; x += step)
                {
                    // The sum over scaled rectangle r, less mean a pixel.
                    double Sum(double[] table, float[] r, double mean = 0)
                    {
                        int at = (y + (int)(r[1] * scale)) * row + x + (int)(r[0] * scale), w = (int)(r[2] * scale), h = (int)(r[3] * scale);
                        return table[at + h * row + w] - table[at + h * row] - table[at + w] + table[at] - mean * w * h;
                    }
                    double mean = Sum(sums, normal) / area, deviation = Math.Sqrt(Math.Max(1, Sum(squares, normal) / area - mean * mean));
                    // Too flat to hold a face's edges.
                    if (doCannyPruning && deviation < 20)
                        continue;
                    // A stump gives s[4] when its feature's weighted, mean-removed sum is under
                    // s[3] times deviation times area, and s[5] otherwise. All stops at the first
                    // stage whose total falls below its threshold.
                    if (_stages.All(stage => stage.Stumps.Sum(s => _features[(int)s[2]].Sum(r => r[4] * Sum(sums, r, mean)) < s[3] * deviation * area ? s[4] : s[5]) >= stage.Threshold))
                        hits.Add(new Rectangle(x, y, side, side));
                }
        }
        // Each hit is keyed by the first hit in the list within half that hit's width on both
        // axes. For example, (10,10,24) and (14,12,24) share a key and, if min_neighbors is at
        // most 2, average to (12,11,24,24).
        return !merge ? hits : hits.GroupBy(hit => hits.First(h => Math.Max(Math.Abs(h.X - hit.X), Math.Abs(h.Y - hit.Y)) < h.Width / 2))
            .Where(g => g.Count() >= min_neighbors)
            .Select(g => new Rectangle((int)g.Average(r => r.X), (int)g.Average(r => r.Y), (int)g.Average(r => r.Width), (int)g.Average(r => r.Height))).ToList();
    }
}

// Stand-in for Emgu.CV (not served here): just what Scanner_OCR_Tool.BitmapTool calls, with the
// pixel work (colour conversion, Otsu threshold, weighted sum, median filter) done in managed code
// on 8-bit images. Data is indexed [row, column, channel]; ROI limits the region an operation uses.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV.CvEnum
{
    public enum ColorConversion
    {
        Bgr2Gray
    }

    public enum ThresholdType
    {
        Binary = 0,
        Otsu = 8
    }

    public enum DepthType
    {
        Default = -1,
        Cv8U = 0
    }
}

namespace Emgu.CV.Structure
{
    public struct Gray : IColor
    {
        public int Dimension => 1;
    }

    public struct Rgba : IColor
    {
        public int Dimension => 4;
    }
}

namespace Emgu.CV
{
    public interface IColor
    {
        int Dimension { get; }
    }

    public class Image<TColor, TDepth> where TColor : struct, IColor where TDepth : new()
    {
        public Image(Size size)
        {
            Data = new TDepth[size.Height, size.Width, new TColor().Dimension];
        }

        public TDepth[,,] Data { get; private set; }

        /// <summary>
        /// Region of interest; Rectangle.Empty means the whole image.
        /// </summary>
        public Rectangle ROI { get; set; }

        internal Rectangle Area => ROI.IsEmpty ? new Rectangle(0, 0, Data.GetLength(1), Data.GetLength(0)) : ROI;

        internal byte[,,] Bytes => (byte[,,])(object)Data;

        public Size Size => Area.Size;

        public int Width => Area.Width;

        public int Height => Area.Height;

        public int Rows => Height;

        public int Cols => Width;

        public Image<TColor, TDepth> Clone()
        {
            // This stub copies the whole array and keeps the ROI, unlike Emgu, whose Clone copies
            // only the ROI region when one is set.
            var copy = new Image<TColor, TDepth>(new Size(Data.GetLength(1), Data.GetLength(0)));
            copy.Data = (TDepth[,,])Data.Clone();
            copy.ROI = ROI;
            return copy;
        }

        /// <summary>
        /// Median filter with a square kernel of the given (odd) size; the edges repeat the nearest pixel.
        /// </summary>
        public Image<TColor, TDepth> SmoothMedian(int size)
        {
            var result = Clone();
            byte[,,] src = Bytes, dst = result.Bytes;
            int rows = src.GetLength(0), cols = src.GetLength(1), channels = src.GetLength(2), r = size / 2;
            var window = new byte[size * size];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    for (int c = 0; c < channels; c++)
                    {
                        int n = 0;
                        for (int di = -r; di <= r; di++)
                            for (int dj = -r; dj <= r; dj++)
                                window[n++] = src[Math.Min(Math.Max(i + di, 0), rows - 1), Math.Min(Math.Max(j + dj, 0), cols - 1), c];
                        Array.Sort(window, 0, n);
                        dst[i, j, c] = window[n / 2];
                    }
            return result;
        }

        /// <summary>
        /// A 32-bit ARGB bitmap of the whole image; a grey image gives equal colour channels.
        /// </summary>
        public Bitmap ToBitmap()
        {
            // This stub always builds a 32-bit ARGB bitmap, unlike Emgu, which gives an 8-bit
            // indexed greyscale bitmap for a Gray, byte image.
            byte[,,] data = Bytes;
            int rows = data.GetLength(0), cols = data.GetLength(1), channels = data.GetLength(2);
            var bitmap = new Bitmap(cols, rows, PixelFormat.Format32bppArgb);
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, cols, rows), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            var buffer = new byte[locked.Stride * rows];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                {
                    int p = i * locked.Stride + j * 4;
                    // Memory order of Format32bppArgb is B, G, R, A; the Rgba channels are R, G, B, A.
                    buffer[p] = data[i, j, channels == 1 ? 0 : 2];
                    buffer[p + 1] = data[i, j, channels == 1 ? 0 : 1];
                    buffer[p + 2] = data[i, j, 0];
                    buffer[p + 3] = channels == 4 ? data[i, j, 3] : (byte)255;
                }
            Marshal.Copy(buffer, 0, locked.Scan0, buffer.Length);
            bitmap.UnlockBits(locked);
            return bitmap;
        }
    }

    public static class BitmapExtension
    {
        public static Image<TColor, TDepth> ToImage<TColor, TDepth>(this Bitmap bitmap) where TColor : struct, IColor where TDepth : new()
        {
            var image = new Image<TColor, TDepth>(bitmap.Size);
            byte[,,] data = image.Bytes;
            int channels = data.GetLength(2);
            BitmapData locked = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var buffer = new byte[locked.Stride * bitmap.Height];
            Marshal.Copy(locked.Scan0, buffer, 0, buffer.Length);
            bitmap.UnlockBits(locked);
            for (int i = 0; i < bitmap.Height; i++)
                for (int j = 0; j < bitmap.Width; j++)
                {
                    int p = i * locked.Stride + j * 4;
                    if (channels == 1)
                    {
                        data[i, j, 0] = (byte)((buffer[p] * 114 + buffer[p + 1] * 587 + buffer[p + 2] * 299) / 1000);
                        continue;
                    }
                    data[i, j, 0] = buffer[p + 2];
                    data[i, j, 1] = buffer[p + 1];
                    data[i, j, 2] = buffer[p];
                    data[i, j, 3] = buffer[p + 3];
                }
            return image;
        }
    }

    public static class CvInvoke
    {
        /// <summary>
        /// Bgr2Gray reads channels 0, 1 and 2 as blue, green and red; a fourth channel is ignored.
        /// </summary>
        public static void CvtColor<TSrc, TDst>(Image<TSrc, byte> src, Image<TDst, byte> dst, ColorConversion code) where TSrc : struct, IColor where TDst : struct, IColor
        {
            // The code argument is ignored in this stub and every call converts to grey, unlike
            // Emgu, where the code selects the conversion.
            Rectangle s = src.Area, d = dst.Area;
            byte[,,] p = src.Bytes;
            for (int i = 0; i < s.Height; i++)
                for (int j = 0; j < s.Width; j++)
                {
                    dst.Bytes[d.Y + i, d.X + j, 0] = (byte)Math.Round(p[s.Y + i, s.X + j, 0] * 0.114 + p[s.Y + i, s.X + j, 1] * 0.587 + p[s.Y + i, s.X + j, 2] * 0.299);
                }
        }

        /// <summary>
        /// Binary threshold of a grey image; with Otsu the threshold is computed from the histogram
        /// (the one that maximises the between-class variance) and returned.
        /// </summary>
        public static double Threshold(Image<Structure.Gray, byte> src, Image<Structure.Gray, byte> dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            // This stub does plain binary thresholding only, unlike Emgu, which also has inverted,
            // truncating and to-zero types.
            Rectangle s = src.Area, d = dst.Area;
            if ((thresholdType & ThresholdType.Otsu) != 0)
            {
                var histogram = new long[256];
                for (int i = 0; i < s.Height; i++)
                    for (int j = 0; j < s.Width; j++)
                        histogram[src.Bytes[s.Y + i, s.X + j, 0]]++;
                double total = s.Width * s.Height, sum = 0, sumBelow = 0, countBelow = 0, best = -1;
                for (int t = 0; t < 256; t++)
                    sum += t * histogram[t];
                for (int t = 0; t < 256; t++)
                {
                    countBelow += histogram[t];
                    sumBelow += t * histogram[t];
                    if (countBelow == 0 || countBelow == total)
                        continue;
                    double meanBelow = sumBelow / countBelow, meanAbove = (sum - sumBelow) / (total - countBelow);
                    double variance = countBelow * (total - countBelow) * (meanBelow - meanAbove) * (meanBelow - meanAbove);
                    if (variance > best)
                    {
                        best = variance;
                        threshold = t;
                    }
                }
            }
            for (int i = 0; i < s.Height; i++)
                for (int j = 0; j < s.Width; j++)
                    dst.Bytes[d.Y + i, d.X + j, 0] = src.Bytes[s.Y + i, s.X + j, 0] > threshold ? (byte)maxValue : (byte)0;
            return threshold;
        }

        /// <summary>
        /// dst = src1 * alpha + src2 * beta + gamma, saturated to 0..255, over each image's ROI.
        /// </summary>
        public static void AddWeighted<TColor>(Image<TColor, byte> src1, double alpha, Image<TColor, byte> src2, double beta, double gamma, Image<TColor, byte> dst, DepthType dtype = DepthType.Default) where TColor : struct, IColor
        {
            Rectangle a = src1.Area, b = src2.Area, d = dst.Area;
            int channels = dst.Bytes.GetLength(2);
            for (int i = 0; i < d.Height; i++)
                for (int j = 0; j < d.Width; j++)
                    for (int c = 0; c < channels; c++)
                    {
                        double value = src1.Bytes[a.Y + i, a.X + j, c] * alpha + src2.Bytes[b.Y + i, b.X + j, c] * beta + gamma;
                        dst.Bytes[d.Y + i, d.X + j, c] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
                    }
        }
    }
}

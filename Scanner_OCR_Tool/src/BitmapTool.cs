/*
 * Moves images between WPF bitmaps, byte arrays and Emgu CV images, and loads, rotates, binarizes
 * and badges them for display. Decoding from bytes or files goes through BitmapImage with OnLoad
 * caching, and any thumbnail size or size cap is set before EndInit. Conversion to Emgu CV
 * re-encodes to an in-memory BMP that System.Drawing reads, and the way back goes through a GDI
 * bitmap handle. The two error-tip methods chain these steps: decode, convert to Emgu CV, overlay
 * the badge, then convert back. Both read ErrorMaskBitmap, so InitialBitmapTool must run before
 * either is called.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace Scanner_OCR_Tool
{
    /// <summary>
    /// BitmapSource工具类
    /// </summary>
    public static class BitmapTool
    { 
        /// <summary>
        /// 删除作为参数传递的对象指向的 GDI 对象，但前提是该对象未选择到指定的设备上下文中
        /// </summary>
        /// <param name="o">标识逻辑笔、刷子、字体、位图、区域或调色板的 GDI 对象的句柄</param>
        /// <returns>该函数返回非零值，否则返回零</returns>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// 错误掩盖的图片
        /// </summary>
        public static BitmapSource ErrorMaskBitmap { get; set; }

        /// <summary>
        /// 静态方法 初始化
        /// </summary>
        public static void InitialBitmapTool( )
        {
            // Loads the badge image from the Scanner_OCR assembly's resources through a pack URI.
            // OnLoad decodes the whole image at EndInit.
            BitmapImage bitmapImage = new BitmapImage( );
            bitmapImage.BeginInit( );
            bitmapImage.UriSource = new Uri(@"pack://application:,,,/Scanner_OCR;component/Image/PhotoRecognize_Thumb_Not_Success_S.png", UriKind.Absolute);
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit( );
            ErrorMaskBitmap = bitmapImage;
        }

        /// <summary>
        /// BitmapSource转换为BitmapImage
        /// </summary>
        public static BitmapImage BitmapSource2BitmapImage(BitmapSource bitmapSource)
        {
            // Re-encodes as JPEG, so the result is lossy and any alpha channel is dropped.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder( );
            MemoryStream memoryStream = new MemoryStream( );
            BitmapImage bitmap = new BitmapImage( );
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);
            // Rewinds after Save so that the decoder starts at the first byte.
            memoryStream.Position = 0;
            bitmap.BeginInit( );
            // No CacheOption is set, and the stream stays open as StreamSource. BitmapImage2Bytes
            // reads that stream back.
            bitmap.StreamSource = memoryStream;
            bitmap.EndInit( );
            return bitmap;
        }

        /// <summary>
        /// BitmapImage转byte数组
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <returns></returns>
        public static byte[] BitmapImage2Bytes(BitmapImage bitmapImage)
        {
            // Copies the bytes of StreamSource from the start, not the decoded pixels, so the
            // image must have a readable StreamSource. For an image from BitmapSource2BitmapImage,
            // these are the JPEG bytes.
            using (MemoryStream ms = new MemoryStream( ))
            {
                Stream stream = bitmapImage.StreamSource;
                stream.Position = 0;
                stream.CopyTo(ms);
                return ms.ToArray( );
            }
        }

        /// <summary>
        /// BitmapSource转byte数组
        /// </summary>
        public static byte[] BitmapSource2Bytes(BitmapSource bitmapSource)
        {
            // The returned bytes are the JPEG encoding of bitmapSource.
            return BitmapImage2Bytes(BitmapSource2BitmapImage(bitmapSource));
        }

        /// <summary>
        /// byte数组转BitmapImage
        /// </summary>
        /// <param name="photoBytes"></param>
        /// <returns></returns>
        public static BitmapImage Bytes2BitmapImage(byte[] photoBytes)
        {
            BitmapImage bitmap = null;
            try
            {
                // OnLoad copies the decoded image at EndInit, so the stream can be disposed when
                // the using block ends. Any exception, including one from null input or
                // undecodable bytes, is caught and gives null.
                using (MemoryStream stream = new MemoryStream(photoBytes))
                {
                    bitmap = new BitmapImage( );
                    bitmap.BeginInit( );
                    bitmap.StreamSource = stream;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit( );
                }
            }
            catch
            {
                bitmap = null;
            }
            return bitmap;
        }

        /// <summary>
        /// 判断非法图片
        /// </summary>
        public static bool IsImageDamage(byte[] bytes)
        {
            // Returns false when the leading bytes equal one of the listed signatures, and true
            // otherwise. An array shorter than a signature cannot match it, so an empty array
            // returns true. Only the header is checked, so later bytes play no part.
            byte[] bmp = System.Text.Encoding.ASCII.GetBytes(@"BM");     // BMP     
            byte[] gif = System.Text.Encoding.ASCII.GetBytes(@"GIF");    // GIF
            byte[] png = new byte[] { 137, 80, 78, 71 };                // PNG
            byte[] tif = new byte[] { 73, 73, 42 };                     // TIFF
            byte[] tif2 = new byte[] { 77, 77, 42 };                    // TIFF
            byte[] jpg = new byte[] { 255, 216, 255, 224 };             // jpeg jpg
            byte[] jpg1 = new byte[] { 255, 216, 255, 225 };             // jpeg jpg
            if (bmp.SequenceEqual(bytes.Take(bmp.Length)))
                return false;
            if (gif.SequenceEqual(bytes.Take(gif.Length)))
                return false;
            if (png.SequenceEqual(bytes.Take(png.Length)))
                return false;
            if (tif.SequenceEqual(bytes.Take(tif.Length)))
                return false;
            if (tif2.SequenceEqual(bytes.Take(tif2.Length)))
                return false;
            if (jpg.SequenceEqual(bytes.Take(jpg.Length)))
                return false;
            if (jpg1.SequenceEqual(bytes.Take(jpg1.Length)))
                return false;
            return true;
        }

        /// <summary>
        /// byte数组转BitmapSource
        /// </summary>
        public static BitmapSource Bytes2ImageThumnail(byte[] photoBytes)
        {
            // Unlike Bytes2BitmapImage, this catches only NotSupportedException, which gives null.
            // Other exceptions from the stream or the decoder propagate.
            BitmapImage bitmap = new BitmapImage( );
            try
            {
                using (MemoryStream stream = new MemoryStream(photoBytes))
                {
                    bitmap.BeginInit( );
                    bitmap.StreamSource = stream;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // Setting both DecodePixelWidth and DecodePixelHeight decodes to exactly 56 by
                    // 56, so a non-square image is stretched.
                    bitmap.DecodePixelWidth = 56;
                    bitmap.DecodePixelHeight = 56;
                    bitmap.EndInit( );
                    // Freezing makes the image read-only and usable from threads other than the
                    // one that created it.
                    bitmap.Freeze( );
                    return bitmap;
                }
            }
            catch (NotSupportedException)
            {
                Console.WriteLine("文件无法读取，异常");
                return null;
            }
        }

        /// <summary>
        /// 从剪贴板获取图片
        /// </summary>
        /// <returns></returns>
        public static BitmapSource GetClipboardImage( )
        {
            // Returns null when the clipboard holds no image.
            if (Clipboard.ContainsImage( ))
            {
                return Clipboard.GetImage( );
            }
            return null;
        }

        /// <summary>
        /// 从文件加载缩略图
        /// </summary>
        /// <returns></returns>
        public static BitmapSource ReadImageThumnailFormPath(string path)
        {
            if (path != null)
            {
                BitmapImage image = new BitmapImage( );
                // A null path gives null, while a missing file throws from File.OpenRead. The 100
                // by 100 decode size stretches non-square images. OnLoad lets the file close as
                // soon as the using block ends.
                using (FileStream stream = File.OpenRead(path))
                {
                    image.BeginInit( );
                    image.StreamSource = stream;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.DecodePixelWidth = 100;
                    image.DecodePixelHeight = 100;
                    image.EndInit( );
                    image.Freeze( );
                }
                return image;
            }
            return null;
        }

        /// <summary>
        /// 从文件加载全分辨率图片
        /// </summary>
        /// <returns></returns>
        public static BitmapSource ReadImageFormPath(string path)
        {
            if (path != null)
            {
                BitmapImage image = new BitmapImage( );
                using (FileStream stream = File.OpenRead(path))
                {
                    // The frame's header gives the size without decoding the pixels, so the cap is
                    // set before EndInit decodes. Only the longer side is capped, keeping the aspect
                    // ratio.
                    BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    // Creating the frame may have read from the stream, so the stream is rewound
                    // before BitmapImage reads it from the start.
                    stream.Position = 0;
                    image.BeginInit( );
                    image.StreamSource = stream;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // Example: an image 3000 wide by 6000 high takes the first branch and decodes
                    // at 2000 by 4000. An image 6000 by 3000 takes the second branch and decodes
                    // at 4000 by 2000. A 4500 square takes the first branch. An image with both
                    // sides at most 4000 keeps its full size.
                    if (frame.PixelHeight > 4000 && frame.PixelHeight >= frame.PixelWidth)
                    {
                        image.DecodePixelHeight = 4000;
                    }
                    else if (frame.PixelWidth > 4000)
                    {
                        image.DecodePixelWidth = 4000;
                    }
                    image.EndInit( );
                    image.Freeze( );
                }
                return image;
            }
            return null;
        }

        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="bitmapSource">插入的图片处理</param>
        /// <param name="angle">顺时针旋转角度</param>
        public static BitmapSource RotationBitmap(BitmapSource bitmapSource, int angle)
        {
            // The angle goes to RotateTransform unchanged, and TransformedBitmap accepts only
            // rotations by multiples of 90 degrees.
            TransformedBitmap tb = new TransformedBitmap( );
            tb.BeginInit( );
            tb.Source = bitmapSource;
            RotateTransform transform = new RotateTransform(angle);
            tb.Transform = transform;
            tb.EndInit( );
            return tb;
        }

        /// <summary>
        /// 二值化
        /// </summary>
        public static BitmapSource Threshold_OTSU(BitmapSource bitmapSource)
        {
            // The image is converted to single-channel gray first because Otsu thresholding works
            // on one channel.
            Image<Rgba, byte> rgbaimage = BitmapSource2EMUGImage(bitmapSource);
            Image<Gray, byte> image = new Image<Gray, byte>(rgbaimage.Size);
            CvInvoke.CvtColor(rgbaimage, image, ColorConversion.Bgr2Gray);
            /* 二值化处理
               type    GPU并没有实现一些方法 
               THRESH_BINARY       大于阈值部分被置为255，小于部分被置为0   
               THRESH_BINARY_INV   大于阈值部分被置为0，小于部分被置为255   
               THRESH_TRUNC        大于阈值部分被置为threshold，小于部分保持原样     
               THRESH_TOZERO       小于阈值部分被置0，其余不变   
               THRESH_TOZERO_INV   大于阈值部分被置0，其余不变   
               THRESH_OTSU       大律法 （寻找最佳阈值去二值化）
               THRESH_TRIANGLE   三角形法  (寻找最佳阈值去二值化)
            */
            Image<Gray, byte> binaryimage = new Image<Gray, byte>(image.Size);
            // The threshold argument 0 is ignored because Otsu picks the threshold from the gray
            // histogram. Binary mode is the default, so pixels above that threshold become 255 and
            // the rest become 0.
            CvInvoke.Threshold(image, binaryimage, 0, 255, ThresholdType.Otsu);
            // A 3 by 3 median removes single-pixel specks; size 1 would leave the image as it is.
            return EMUGImage2BitmapSource(binaryimage.SmoothMedian(3));//中值滤波去除杂质
        }

        /// <summary>
        /// BitmapSource图片 => EMGU图片
        /// </summary>
        public static Image<Rgba, byte> BitmapSource2EMUGImage(BitmapSource bitmapSource)
        {
            // BMP is lossless, so the pixels reach Emgu CV without the JPEG losses of
            // BitmapSource2BitmapImage.
            MemoryStream ms = new MemoryStream( );
            BmpBitmapEncoder encoder = new BmpBitmapEncoder( );
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(ms);
            // ToImage copies the pixels, so the GDI+ bitmap and its stream are released at once.
            using (ms)
            using (Bitmap bitmap = new Bitmap(ms))
                return bitmap.ToImage<Rgba, byte>( );
        }

        /// <summary>
        /// 添加加载错误的提示图片
        /// </summary>
        public static BitmapSource BitmapSourceToThumbnailAddErrorTip(byte[] sourceData)
        {
            // The source is decoded at the 56 by 56 thumbnail size before the badge is added, so
            // the offset 12, 15 passed below is in thumbnail pixels.
            Image<Rgba, byte> sourceBitmap = BitmapSource2EMUGImage(Bytes2ImageThumnail(sourceData));
            //叠加
            Image<Rgba, byte> result = sourceBitmap.Clone( );
            // ErrorMaskBitmap is set only by InitialBitmapTool.
            Image<Rgba, byte> maskBitmap = BitmapSource2EMUGImage(ErrorMaskBitmap);
            ImageOverlay(maskBitmap, result, 12, 15);
            //转换回来
            return EMUGImage2BitmapSource(result);
        }

        /// <summary>
        /// 添加加载错误的提示图片
        /// </summary>
        public static BitmapSource BitmapSourceAddErrorTip(byte[] sourceData)
        {
            Image<Rgba, byte> sourceBitmap = BitmapSource2EMUGImage(Bytes2BitmapImage(sourceData));
            //叠加
            Image<Rgba, byte> result = sourceBitmap.Clone( );
            // Here the source keeps its full size, and the badge is blended in the centre instead
            // of being copied pixel by pixel.
            Image<Rgba, byte> maskBitmap = BitmapSource2EMUGImage(ErrorMaskBitmap);
            //达到叠加效果的方法:
            //贴在基本图片的中间
            int x = (sourceBitmap.Width - maskBitmap.Width) / 2;
            // With an 800 by 600 source and a 64 by 64 badge, x is 368 and y is 268. Integer
            // division rounds an odd difference down.
            int y = (sourceBitmap.Height - maskBitmap.Height) / 2;
            //1)设置底图的目标区域
            Rectangle roi = new Rectangle(x, y, maskBitmap.Size.Width, maskBitmap.Size.Height);
            // AddWeighted reads only the ROI of sourceBitmap and writes only into the ROI of
            // result. Both ROIs have the badge's size, so the inputs match. With both weights at
            // 1, each channel is summed and capped at 255, so the badge brightens the area rather
            // than replacing it. Clearing result's ROI afterwards lets the conversion see the
            // whole image.
            sourceBitmap.ROI = roi;
            //2)result中设置同样的区域
            result.ROI = roi;
            //3)将图片相加重新到result
            CvInvoke.AddWeighted(src1: sourceBitmap, alpha: 1.0, src2: maskBitmap, beta: 1.0, gamma: 0.0, dst: result, dtype: DepthType.Default);
            //4)删除roi，完全出来图片
            result.ROI = Rectangle.Empty;
            //转换回来
            return EMUGImage2BitmapSource(result);
        }
  
        /// <summary>
        /// EMUG图片 => BitmapSource图片
        /// </summary>
        public static BitmapSource EMUGImage2BitmapSource<TColor, TDepth>(Image<TColor, TDepth> image) where TColor : struct, IColor where TDepth:new()
        {
            //转成BitmapSource类型
            using (Bitmap bitmap = image.ToBitmap( ))
            {
                // GetHbitmap creates a GDI bitmap that belongs to the caller. The WPF source is
                // built from it, and then DeleteObject frees the handle. Without that call, each
                // conversion would hold one more GDI object.
                IntPtr ip = bitmap.GetHbitmap( );
                BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                    ip, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions( )
                    );
                DeleteObject(ip);
                return bitmapSource;
            }
        }

        /// <summary>
        /// EMUGCV图片重叠
        /// </summary>
        /// <param name="people">小图</param>
        /// <param name="background">大图</param>
        /// <param name="x">行偏移</param>
        /// <param name="y">列偏移</param>
        public static void ImageOverlay<TColor>(Image<TColor, byte> people, Image<TColor, byte> background, int x, int y) where TColor : struct, IColor
        {
            // Copies each badge pixel whose channel 0 is nonzero onto background at row i+x and
            // column j+y, including its alpha. Pixels past the bottom or right edge are skipped.
            // Example: with x set to 12 on a 56-row thumbnail, badge rows 44 and beyond are
            // dropped, because 44 + 12 is not below 56.
            byte pixel = 0;
            for (int i = 0; i < people.Rows; i++)
            {
                for (int j = 0; j < people.Cols; j++)
                {
                    // Only channel 0 decides whether a pixel is drawn, so a pixel with 0 there is
                    // skipped even if its other channels are nonzero.
                    pixel = people.Data[i, j, 0];
                    if (pixel != 0 && i + x < background.Rows && j + y < background.Cols)
                    {
                        // Alpha comes from the badge's own alpha channel.
                        background.Data[i + x, j + y, 3] = people.Data[i, j, 3];
                        background.Data[i + x, j + y, 2] = people.Data[i, j, 2];
                        background.Data[i + x, j + y, 1] = people.Data[i, j, 1];
                        background.Data[i + x, j + y, 0] = people.Data[i, j, 0];
                    }
                }
            }
        }
    }
}

/*
 * Converts images between GDI+ System.Drawing types and WPF imaging types, turns images into byte
 * arrays and back, builds an Icon from an image file, and scales images down to thumbnails. Native
 * bitmap and icon handles created during conversion are released through the imported DeleteObject
 * and DestroyIcon. The methods are static helpers that share no state.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

using System.Windows.Media.Imaging;

namespace GarbeVo.Cloud.Common
{
    public class ImageHelper
    {
        /// <summary>
        /// Frees the HBITMAP that Bitmap.GetHbitmap allocates, which GDI+ does not release itself.
        /// </summary>
        [DllImport("gdi32.dll")]

        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Frees the HICON that Bitmap.GetHicon allocates.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// 从Bitmap 生成 BitmapSource 对象
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            // A null bitmap, or any failure during conversion, returns null instead of throwing.
            try
            {
                if (bitmap == null)
                    return null;
                IntPtr hObject = bitmap.GetHbitmap();
                try
                {
                    // The BitmapSource holds its own copy of the pixels, so the HBITMAP can be
                    // deleted in finally after the result is built.
                    BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                      hObject,
                                                      IntPtr.Zero,
                                                      System.Windows.Int32Rect.Empty,
                                                      System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                    return bitmapSource;
                }
                finally
                {
                    DeleteObject(hObject);} 
                }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 从Bitmap 生成 BitmapImage对象
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(Bitmap bitmap, ImageFormat format)
        {
            BitmapImage result = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                // The bitmap is encoded in the given format into memory and then decoded by WPF
                // from that stream.
                bitmap.Save(stream, format);
                stream.Position = 0;
                result.BeginInit();
                result.StreamSource = stream;
                // OnLoad makes EndInit read the whole stream, so the image stays valid after the
                // using block disposes it. Freeze then lets other threads use the image.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                result.Freeze();
            }
            return result;
        }

        //WPF: BitmapSource -> System.Drawing.Bitmap 
        public static Bitmap WpfBitmapSourceToBitmap(BitmapSource s)
        {
            // The target is premultiplied 32-bit ARGB. CopyPixels writes raw bytes without
            // converting them, so the source should have a matching 32-bit layout.
            Bitmap b = new Bitmap(s.PixelWidth, s.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb); 
            System.Drawing.Imaging.BitmapData d = b.LockBits(
                                              new Rectangle(Point.Empty, b.Size),
                                              System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                              System.Drawing.Imaging.PixelFormat.Format32bppPArgb); 
            // Int32Rect.Empty copies the whole source. The buffer size is the locked bitmap's
            // height times its stride.
            s.CopyPixels(System.Windows.Int32Rect.Empty, d.Scan0, d.Height * d.Stride, d.Stride); 
            b.UnlockBits(d);
            return b; 
        }

        /// <summary>
        /// BitmapSource转字节流
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static byte[] BitmapSourceToBytes(BitmapSource bitmapSource)
        {
            // Output is always JPEG at maximum quality, and JPEG stores no alpha channel.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.QualityLevel = 100;
            byte[] bytes = new byte[0];
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                bytes = stream.ToArray();
                stream.Close();

            }
            return bytes;
        }

        /// <summary>
        /// 将图片地址转换为Ico
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Icon BitmapToIcoByPath(string path)
        {
            // A path that does not exist returns null instead of throwing.
            if (System.IO.File.Exists(path))
            {
                using (Bitmap b = new Bitmap(path))
                {
                    // Icon.FromHandle does not own the handle, so the icon is cloned and the
                    // handle from GetHicon is destroyed.
                    IntPtr hIcon = b.GetHicon();
                    try
                    {
                        return (Icon)Icon.FromHandle(hIcon).Clone();
                    }
                    finally
                    {
                        DestroyIcon(hIcon);
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 将字节转为图片
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static BitmapImage BytesToBitmapImage(byte[] bytes)
        {
            // An empty array returns null. A null array throws here, before the try.
            if (bytes.Length == 0) return null;
            try
            {
                #region  缓存关闭
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                // With None, the image keeps reading from the MemoryStream, which is never
                // disposed here. The image is not frozen, so only the thread that created it can
                // use it.
                image.CacheOption = BitmapCacheOption.None;
                image.EndInit();
                return image;
                #endregion end
            }
            catch (Exception)
            {
                // Data that WPF cannot decode during EndInit returns null.
                return null;
            }
        }

        /// <summary>
        /// 制作缩略图
        /// </summary>
        /// <param name="originalImagePath"></param>
        /// <param name="maxPx"></param>
        public static Bitmap MakeThumbnail(string originalImagePath, double maxPx)
        {
            // Image.FromFile keeps the file locked until the image is disposed, before the early
            // return or in the finally.
            Image originalImage = Image.FromFile(originalImagePath);

            int towidth = 0;
            int toheight = 0;
            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;
            // Images whose longer side is already at most maxPx are not scaled, and null is
            // returned instead of a copy.
            if (Math.Max(ow, oh) <= maxPx)
            {
                originalImage.Dispose();
                return null;
            }
            // Both branches divide maxPx by the longer side; for a square that is the width. For
            // example, 1600x1200 with maxPx 400 gives a ratio of 0.25 and a 400x300 thumbnail.
            double ratio = 1;
            if (ow == oh)
            {
                ratio = maxPx / ow;
            }
            else
            {
                ratio = maxPx / Math.Max(ow, oh);
            }

            // The casts truncate toward zero, so 333.9 becomes 333.
            toheight = (int)(oh * ratio);
            towidth = (int)(ow * ratio);

            //新建一个bmp图片
            Bitmap bitmap = new Bitmap(towidth, toheight);

            //新建一个画板
            Graphics g = System.Drawing.Graphics.FromImage(bitmap);

            //设置高质量插值法
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

            //设置高质量,低速度呈现平滑程度
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //清空画布并以透明背景色填充
            g.Clear(System.Drawing.Color.Transparent);

            //在指定位置并且按指定大小绘制原图片的指定部分
            g.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, towidth, toheight),
                new System.Drawing.Rectangle(0, 0, ow,oh),
                System.Drawing.GraphicsUnit.Pixel);

            // The source image and the Graphics are disposed in finally after the return value is
            // taken. The returned Bitmap is the caller's to dispose.
            try
            {
              return  bitmap;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                originalImage.Dispose();
                g.Dispose();
            }
        }
    }
}

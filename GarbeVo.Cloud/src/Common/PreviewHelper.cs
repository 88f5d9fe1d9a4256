/*
 * Builds thumbnail bitmaps from image files, and from video files through a private overload, and
 * turns a bitmap into JPEG bytes. Each source is decoded to a full-size bitmap and then passed to
 * one of two scalers: Preview fits it inside a width-by-height box keeping its aspect ratio, and
 * PreviewCenter scales it until the shorter side matches a size and crops a centred square. The
 * video overload runs a WPF MediaPlayer with its own dispatcher loop on a thread-pool thread. It
 * renders the frame available when the media opens to a JPEG stream and hands the result to
 * callbacks. The calling thread blocks on an AutoResetEvent until a callback has finished or
 * loading has failed.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GarbeVo.Cloud.Common
{
    class PreviewHelper
    {
        /// <summary>
        /// Returns null instead of throwing when the file is missing, cannot be decoded or scaling
        /// fails.
        /// </summary>
        public static Bitmap CreatePreview(string file, int width, int heigth, bool stretch = false)
        {
            try
            {
                Bitmap img;
                // The decoded image is copied into a new Bitmap so the source can be disposed
                // right away, which releases the file that Image.FromFile keeps open.
                using (Image source = Image.FromFile(file))
                    img = new Bitmap(source);
                if (stretch)
                {
                    // The using statement holds the full-size copy and disposes it once the scaled
                    // bitmap has been made; reassigning img does not change what gets disposed.
                    using (Bitmap copy = img)
                        img = PreviewHelper.PreviewCenter(copy, Math.Min(width, heigth));
                }
                else
                {
                    using (Bitmap copy = img)
                        img = PreviewHelper.Preview(copy, width, heigth);
                }
                return img;
            }
            catch
            {
                return null;
            }
        }

        private static void CreatePreview(string file, int width, int heigth, bool stretch, Action<Bitmap> succeedCallback, Action FailedCallback = null)
        {
            string extension = Path.GetExtension(file).ToLower();
            Bitmap img = null;
            // The work item's argument is the AutoResetEvent queued at the bottom of the method;
            // every exit path must Set it, or the caller waits forever.
            System.Threading.WaitCallback w = new System.Threading.WaitCallback((args) =>
            {
                try
                {
                    // The player is created on the pool thread, so its events are delivered only
                    // while Dispatcher.Run below pumps that thread's dispatcher.
                    MediaPlayer player = new MediaPlayer();
                    player.ScrubbingEnabled = true;
                    player.BufferingEnded += delegate { };
                    player.BufferingStarted += delegate { };
                    player.Changed += delegate { };
                    player.MediaEnded += delegate { };
                    player.ScriptCommand += delegate { };
                    player.MediaOpened += delegate
                    {
                        try
                        {
                            DrawingVisual vis = new DrawingVisual();
                            using (DrawingContext dc = vis.RenderOpen())
                                dc.DrawVideo(player, new System.Windows.Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight));

                            // Renders at the video's natural pixel size at 96 DPI, so each bitmap
                            // pixel matches one video pixel before scaling.
                            RenderTargetBitmap target = new RenderTargetBitmap(player.NaturalVideoWidth, player.NaturalVideoHeight, 96, 96, PixelFormats.Pbgra32);
                            target.Render(vis);
                            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(target));
                            MemoryStream stream = new System.IO.MemoryStream();
                            encoder.Save(stream);
                            if (stretch)
                            {
                                // The JPEG bytes in the stream are decoded again as a
                                // System.Drawing bitmap so the same scalers used for image files
                                // can be applied.
                                using (Bitmap frame = new Bitmap(stream))
                                    img = PreviewHelper.PreviewCenter(frame, Math.Min(width, heigth));
                            }
                            else
                            {
                                using (Bitmap frame = new Bitmap(stream))
                                    img = PreviewHelper.Preview(frame, width, heigth);
                            }
                        }
                        catch
                        { }
                        finally
                        {
                            // If rendering threw, img is still null and the success callback
                            // receives null.
                            try
                            {
                                if (succeedCallback != null)
                                {
                                    // The callback runs asynchronously, and the event is set only
                                    // after EndInvoke in its completion, so the blocked caller
                                    // resumes after the callback has returned.
                                    succeedCallback.BeginInvoke(img, (ar) =>
                                    {
                                        try
                                        {
                                            succeedCallback.EndInvoke(ar);
                                        }
                                        catch
                                        { }
                                        finally
                                        {
                                            (args as System.Threading.AutoResetEvent).Set();
                                        }
                                    }, null);
                                }
                                else
                                {
                                    (args as System.Threading.AutoResetEvent).Set();
                                }
                                player.Close();
                            }
                            catch
                            { }
                            // Ends the Dispatcher.Run loop started below, which lets the work item
                            // return.
                            Dispatcher.ExitAllFrames();
                        }
                    };
                    player.MediaFailed += (s, e) =>
                    {
                        try
                        {
                            if (FailedCallback != null)
                                FailedCallback.BeginInvoke((ar) =>
                                {
                                    try
                                    {
                                        FailedCallback.EndInvoke(ar);
                                    }
                                    catch { }
                                    finally
                                    {
                                        (args as System.Threading.AutoResetEvent).Set();
                                    }
                                }, null);
                            else
                                (args as System.Threading.AutoResetEvent).Set();
                            player.Close();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // CurrentDispatcher here is the worker thread's dispatcher because the
                            // handler runs on it; another pool thread shuts it down after one
                            // second, which ends Dispatcher.Run.
                            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    (a as Dispatcher).InvokeShutdown();
                                }, System.Windows.Threading.Dispatcher.CurrentDispatcher);
                        }
                    };
                    // Open is asynchronous; MediaOpened or MediaFailed is raised later from inside
                    // the dispatcher loop.
                    player.Open(new System.Uri(file));
                    // Blocks this pool thread, pumping messages until the loop is exited or the
                    // dispatcher shuts down.
                    Dispatcher.Run();
                }
                catch {
                    (args as System.Threading.AutoResetEvent).Set();
                }
            });
            System.Threading.AutoResetEvent set = new System.Threading.AutoResetEvent(false);
            // If the work item cannot be queued, the method returns at once without calling either
            // callback.
            if(System.Threading.ThreadPool.QueueUserWorkItem(w, set))
            {
                set.WaitOne();
            }
        }

        /// <summary>
        /// Scales so the shorter side equals size, then crops the centre. For a 400 by 200 image
        /// and size 100, hr is 2 and the image is scaled to 200 by 100. It is then cropped at left
        /// (200-100)/2 = 50 to 100 by 100.
        /// </summary>
        public static Bitmap PreviewCenter(Image image, int size)
        {
            if (image.Width > image.Height)
            {
                double hr = image.Height / (double)size;
                int width = (int)(image.Width / hr);
                using (Bitmap zoomImg = new Bitmap(image, width, size))
                    return (Bitmap)zoomImg.Clone(new Rectangle((width - size) / 2/*left*/, 0/*top*/, size, size), image.PixelFormat);
            }
            else
            {
                // Square images also take this branch, giving height equal to size and a crop at
                // top 0. This branch rounds the scaled height, while the landscape branch
                // truncates the width.
                double hr = image.Width / (double)size;
                int height = (int)Math.Round(image.Height / hr);
                using (Bitmap zoomImg = new Bitmap(image, size, height))
                    return (Bitmap)zoomImg.Clone(new Rectangle(0/*left*/, (height - size) / 2/*top*/, size, size), image.PixelFormat);
            }
        }

        /// <summary>
        /// Fits the image inside the box by applying the smaller of the two scale ratios to both
        /// sides. Images smaller than the box are enlarged.
        /// </summary>
        public static Bitmap Preview(Image image, int width, int height)
        {
            double icoWidth = width;
            double icoHeigth = height;
            double iwidth = image.Width;
            double iheigth = image.Height;
            double hp = icoWidth / iwidth;
            double hp2 = icoHeigth / iheigth;
            Bitmap img = null;
            // For 800 by 400 into 200 by 200, hp is 0.25 and hp2 is 0.5, so the width ratio
            // applies and the result is 200 by 100.
            if (hp < hp2)
            {
                img = new Bitmap(image, width, (int)(iheigth * hp));
            }
            else if (hp > hp2)
            {
                img = new Bitmap(image, (int)(iwidth * hp2), height);
            }
            else
            {
                // Equal ratios mean the aspect ratios already match, so the box size is used
                // directly.
                img = new Bitmap(image, width, height);
            }
            return img;
        }

        public static byte[] ImageToData(System.Drawing.Image image)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // Always encodes as JPEG, whatever format the image was loaded from, and ToArray
                // returns only the written bytes.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

    }
}

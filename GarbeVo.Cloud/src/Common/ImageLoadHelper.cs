/*
 * Handles the Loaded and Unloaded events of WPF Image controls and chooses the preview source by
 * the type of the control's DataContext. For items known by file ID, Loaded records the ID for the
 * control and stores a GetFileImageWork for it in ServerHelper.GetFileImageWorkThread, keyed by
 * that ID. Unloaded removes that entry again. For upload items, a 125x125 preview is built from
 * the local file and cached by path in ServerHelper.ImageCache, and nothing is recorded for
 * unload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using GPClient;
using GPClient.Entity;
using GPProtocol.Entity;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.Converters;
using Image = System.Windows.Controls.Image;
namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 图片加载帮助类
    /// 显示图片使用EventTrigger 订阅Loaded事件
    /// </summary>
    class ImageLoadHelper
    {
        /// <summary>
        /// Links each loaded control to the file ID it registered, so Unloaded can find the
        /// matching work entry.
        /// </summary>
        Dictionary<Image, long> binding = new Dictionary<Image, long>();
        FileTypeConverter typeConvert = new FileTypeConverter();
        public void Image_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Image)
            {
                Image img = sender as Image;
                // Any exception in the branches below is swallowed, so a failed preview leaves the
                // control unchanged.
                try
                {
                    // These four branches differ only in where the file ID is read from: ID, Id,
                    // FileId, or FileInfo.ID.
                    if (img.DataContext is ClientFileInfo)
                    {
                        ClientFileInfo data = img.DataContext as ClientFileInfo;
                        binding[img] = data.ID;
                        ServerHelper.GetFileImageWorkThread[data.ID] = new GarbeVo.Cloud.Common.GetFileImageWork(img, data.ID);
                    }
                    else if (img.DataContext is DiskOperate)
                    {
                        
                        DiskOperate data = img.DataContext as DiskOperate;
                        binding[img] = data.Id;
                        ServerHelper.GetFileImageWorkThread[data.Id] = new GarbeVo.Cloud.Common.GetFileImageWork(img, data.Id);
                    }
                    else if (img.DataContext is TaskFinish)
                    {
                        
                        TaskFinish data = img.DataContext as TaskFinish;
                        binding[img] = data.FileId;
                        ServerHelper.GetFileImageWorkThread[data.FileId] = new GarbeVo.Cloud.Common.GetFileImageWork(img, data.FileId);
                    }
                    else if (img.DataContext is DownloadTask)
                    {
                        DownloadTask data = img.DataContext as DownloadTask;
                        binding[img] = data.FileInfo.ID;
                        ServerHelper.GetFileImageWorkThread[data.FileInfo.ID] = new GarbeVo.Cloud.Common.GetFileImageWork(img, data.FileInfo.ID);

                    }
                    else if (img.DataContext is UploadTask)
                    {

                        BitmapSource bs;
                        UploadTask data = img.DataContext as UploadTask;
                        // Upload items get a preview built from the local file path instead of a
                        // file ID, and the result is cached by that path.
                        if (!ServerHelper.ImageCache.TryGetValue(data.FilePath,out bs))
                        {
                            // The GDI+ preview is made first; the dispatcher call then turns it
                            // into a BitmapSource and disposes the Bitmap.
                            Bitmap b = PreviewHelper.CreatePreview(data.FilePath, 125, 125, true);
                            img.Dispatcher.Invoke(new Action(()=>{
                                bs = ImageHelper.BitmapToBitmapSource(b);
                                if (b != null)
                                    b.Dispose();
                                if (bs != null)
                                {
                                    ServerHelper.ImageCache[data.FilePath] = bs;
                                    // The preview is cached in any case. It is set on the control
                                    // only if the control still shows the same item.
                                    if (img.DataContext == data)
                                        img.Source = bs;
                                }
                            }));
                        }
                        else
                        {
                            // A cached preview is set directly, with no dispatcher call.
                            if (bs != null)
                                img.Source = bs;
                        }
                    }
                    else if (img.DataContext is UpLoadFileInfo)
                    {
                        // Same as the UploadTask branch, keyed by the local file's full path.
                        BitmapSource bs;
                        UpLoadFileInfo data = img.DataContext as UpLoadFileInfo;
                        if (!ServerHelper.ImageCache.TryGetValue(data.LocalFile.FullName,out bs))
                        {
                            Bitmap b = PreviewHelper.CreatePreview(data.LocalFile.FullName, 125, 125, true);

                            img.Dispatcher.Invoke(new Action(() =>
                            {
                                bs = ImageHelper.BitmapToBitmapSource(b);
                                if (b != null)
                                    b.Dispose();
                                if (bs != null)
                                {
                                    ServerHelper.ImageCache[data.LocalFile.FullName] = bs;
                                    if (img.DataContext == data)
                                        img.Source = bs;
                                }
                            }));
                        }
                        else
                        {
                            if (bs != null)
                                img.Source = bs;
                        }
                    }
                }
                catch
                {
                }

                
            }
            else
            {
                // Senders that are not Image controls are only written to an attached debugger's
                // log.
                Debugger.Log(1, "", "sender:"+sender+"\r\n");
            }
        }

        public void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is Image)
            {
                Image img = sender as Image;
                long id;
                // Only controls that registered file-ID work in Loaded have an entry here.
                if (binding.TryGetValue(img, out id))
                {
                    binding.Remove(img);
                    GetFileImageWork task;
                    ServerHelper.GetFileImageWorkThread.TryGetValue(id, out task);
                    // The entry is keyed only by file ID, so this also drops work that another
                    // control showing the same file stored.
                    if (task != null && task.FileId == id)
                    {
                        ServerHelper.GetFileImageWorkThread.Remove(id);
                    }
                }
            }
        }
    }
}

/*
 * Turns a user ID into a BitmapImage for binding. The first conversion of each ID in a run asks
 * the server to download that user's small head image. The image is then built from the cached
 * JPEG if it exists, or from the default head image resource if it does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.Converters
{
    /// <summary>
    /// 用户ID转头像：本地缓存的小头像，本次运行第一次用到时从服务器下载；没有头像时为默认头像。
    /// 结果是带StreamSource的BitmapImage（GroupMemberManagerUC卸载图片时关闭该流）
    /// </summary>
    public class IdToHeadImgConverter : IValueConverter
    {
        /// <summary>
        /// 本次运行已下载过头像的用户
        /// </summary>
        private static readonly HashSet<long> downloaded = new HashSet<long>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long id = (long)value;
            // HashSet.Add returns true only the first time an ID is added, and the set is static,
            // so each ID causes at most one download request per run across all converter
            // instances.
            if (downloaded.Add(id))
            {
                ServerHelper.Server.DownloadUserHeader(id, PreviewType.PreviewSmallSize);
            }
            string path = ServerHelper.Server.userHeadSmallImagePath + id + ".jpg";
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // For ID 42 the file read is userHeadSmallImagePath + "42.jpg". Its bytes are copied
            // into a MemoryStream, so the image holds no open file handle.
            image.StreamSource = File.Exists(path) ? new MemoryStream(File.ReadAllBytes(path)) : Application.GetResourceStream(ServerHelper.DefaultHeadImage.UriSource).Stream;
            image.EndInit();
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

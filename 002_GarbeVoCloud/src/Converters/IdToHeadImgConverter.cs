using System;
using System.Windows.Data;
using GarbeVo.Cloud.Common;

namespace GarbeVo.Cloud.Converters
{
    /// <summary>
    /// 用户ID转头像；现为默认头像（按用户取头像见下一步）
    /// </summary>
    public class IdToHeadImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ServerHelper.DefaultHeadImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

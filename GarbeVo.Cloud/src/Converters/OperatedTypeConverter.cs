/*
 * Maps an OperateType value to the pack URI of the icon for that disk operation: new folder,
 * delete, download, rename or upload. A null value gives null. The binding then shows no image.
 */
using GPClient.Entity;
using GarbeVo.Cloud.Model;
using System;
using System.Windows.Data;

namespace GarbeVo.Cloud.Converters
{
    public class OperatedTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The unboxing cast throws InvalidCastException when the boxed value is not an
            // OperateType, so only a null value is guarded.
            switch ((OperateType)value)
            {
                case OperateType.CreateFolder:
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/diskOperateType/newFolder.png";
                    }
                case OperateType.Delete:
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/diskOperateType/delete.png";
                    }
                case OperateType.Download:
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/diskOperateType/download.png";
                    }
                case OperateType.ReName:
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/diskOperateType/rename.png";
                    }
                case OperateType.Upload:
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/diskOperateType/upLoad.png";
                    }
            }
            // Reached for any OperateType value without a case above. It gives no icon, the same
            // as null input.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Formats a byte count for display in KB, MB, GB or TB, using the current culture's "F" number
 * format.
 */
using GPClient.Entity;
using System;
using System.Windows.Data;

namespace GarbeVo.Cloud.Converters
{
    public class LongToMemmoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast works only on a boxed long. An int or a null value throws here.
            long size = (long)value;
            // A negative size shows as an empty string.
            if (size < 0)
                return "";
            else if (size > 1024 * 1024)
            {
                if (size > 1024 * 1024 * 1024)
                {
                    // The L suffix makes this long arithmetic, because 1024^4 overflows int.
                    if (size > 1024 * 1024 * 1024 * 1024L)
                    {
                        return (size / 1024.0 / 1024.0 / 1024.0 / 1024.000).ToString("F") + " TB";
                    }
                    else
                        return (size / 1024.0 / 1024.0 / 1024.0).ToString("F") + " GB";
                }
                return (size / 1024.0 / 1024.0).ToString("F") + " MB";
            }
            // Every size from 0 up to 1 MB lands here in KB; for example, 1536 becomes 1.50 KB in
            // a culture with two decimal digits.
            return (size / 1024.00).ToString("F") + " KB";
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

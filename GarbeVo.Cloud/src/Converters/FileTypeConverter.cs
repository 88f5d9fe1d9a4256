/*
 * Picks the icon image for a folder, a file or a file name and returns it as a pack URI string for
 * a WPF binding. A ClientFolderInfo gets one of two folder icons, chosen by its ID. A
 * ClientFileInfo or a plain string is reduced to a file name, and its extension selects an icon
 * from the list of known types. Unknown or missing extensions fall back to a default icon, and a
 * null or empty name yields null. ConvertBack is not supported.
 */
using GPClient.Entity;
using System;
using System.Linq;
using System.Windows.Data;

namespace GarbeVo.Cloud.Converters
{
    class FileTypeConverter : IValueConverter
    {
        /// <summary>
        /// 文件类型
        /// </summary>
        private string fileType = ".3gp.amr.apk.avi.bat.bmp.dat.dll.doc.docx.exe.flv.gif.html.java.jpg.log.mov.mp3.mp4.mpeg.mpg.pdf.png.ppt.ps.psd.rar.raw.rm.rmvb.sql.txt.vcd.vob.wav.wma.wmv.wps.xls.xml.zip.";
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ClientFolderInfo)
            {
                // An ID of -2 marks the sync folder, which gets its own icon. Every other folder
                // gets the plain folder icon.
                if ((value as ClientFolderInfo).ID == -2)//同步文件夹类型
                {
                    return "/GarbeVo.Cloud.Resources;component/Images/fileTypeImg/syncFolder.png";
                }
                else
                {
                    return "/GarbeVo.Cloud.Resources;component/Images/fileTypeImg/folder.png";
                }
            }
            else
            {
                string fileName = null;
                if (value is ClientFileInfo)
                {
                    var file = value as ClientFileInfo;
                    fileName = file.Name;
                }
                // When the value is neither a ClientFileInfo nor a string, fileName stays null and
                // the method returns null.
                if (value is string)
                {
                    fileName = value as string;
                }

                if (String.IsNullOrEmpty(fileName))
                {
                    return null;
                }
                else
                {
                    // GetExtension keeps the leading dot, for example ".mp3" from "song.mp3", and
                    // returns an empty string when the name has no extension.
                    var exten = System.IO.Path.GetExtension(fileName);
                    if (String.IsNullOrEmpty(exten) || !fileType.Contains(exten.ToLower() + "."))
                    {
                        return "/GarbeVo.Cloud.Resources;component/Images/fileTypeImg/default.png";
                    }
                    else
                    {
                        // Substring(1) drops the dot, so "song.mp3" maps to
                        // ".../fileTypeImg/mp3.png".
                        return String.Format("/GarbeVo.Cloud.Resources;component/Images/fileTypeImg/{0}.png", exten.Substring(1));
                    }
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Makes sure folders exist before files are written: one method creates the parent folder of a
 * path, and the other creates the path itself.
 */
using System.IO;

namespace GarbeVo.Cloud.Tool
{
    /// <summary>
    /// 文件夹工具
    /// </summary>
    public static class FileTool
    {
        /// <summary>
        /// 创建文件或以\结尾的路径所在的文件夹
        /// </summary>
        public static void CheckDirectory(string path)
        {
            // For "C:\a\b.txt" this creates C:\a, and for "C:\a\" it also creates C:\a, because
            // the directory name of a path that ends in a separator is that path without the
            // separator.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// 创建文件夹本身
        /// </summary>
        public static void CheckFolder(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}

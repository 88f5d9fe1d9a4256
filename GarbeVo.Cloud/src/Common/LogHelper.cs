using System;
using System.IO;

namespace GarbeVo.Cloud.Common
{
    /// <summary>
    /// 日志：逐行追加到 我的文档\GarbevoData\log.txt
    /// </summary>
    public static class LogHelper
    {
        private static readonly string logPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GarbevoData\\log.txt";

        public static void WriteLinInfo(string info)
        {
            lock (logPath)
            {
                try
                {
                    GarbeVo.Cloud.Tool.FileTool.CheckDirectory(logPath);
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + info + "\r\n");
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

/*
 * Holds cloud count limits and startup settings, most of them read once from the application
 * config file.
 */
using System;
using System.Configuration;
using GalaSoft.MvvmLight;

namespace GarbeVo.Cloud.Common
{
    public class ConstDefine
    {

        public const int MaxCloud = 5;
        public const int MinCloud = 2;
        /// <summary>
        /// Falls back to a default host when the key is absent from appSettings.
        /// </summary>
        public static string UserServerAddress = ConfigurationManager.AppSettings["UserServerAddress"] == null ? "userserver.example" : ConfigurationManager.AppSettings["UserServerAddress"].ToString();
        /// <summary>
        /// The comparison ignores case, so "true" or "True" also enables it.
        /// </summary>
        public static bool DeleteFileOnExit = ConfigurationManager.AppSettings["DeleteFileOnExit"].ToString().ToUpper() == "TRUE";
        public static bool MainWindowClose = ConfigurationManager.AppSettings["MainWindowClose"].ToString().ToUpper() == "TRUE";
        public static DateTime LoginTime = System.DateTime.Now;
        public static string LocalFolderPath = "";
        /// <summary>
        /// Evaluated once at type initialization from the value LocalFolderPath holds then, and not
        /// recomputed when LocalFolderPath is later assigned.
        /// </summary>
        public static bool FolderSyncEnable = string.IsNullOrEmpty(LocalFolderPath) ? false : true;
    }
}

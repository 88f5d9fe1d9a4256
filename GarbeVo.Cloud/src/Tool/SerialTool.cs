/*
 * Saves objects to files and loads them back with BinaryFormatter; a save creates or overwrites
 * the file, and a load turns any failure into null.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GarbeVo.Cloud.Tool
{
    /// <summary>
    /// 二进制序列化到文件
    /// </summary>
    public static class SerialTool
    {
        public static void SerialByBinary(object obj, string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(fs, obj);
            }
        }

        /// <summary>
        /// 文件不存在或无法读取时返回null
        /// </summary>
        public static T DeSerialByBinary<T>(string path) where T : class
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The as cast also gives null when the file holds an object of another type,
                    // so a caller cannot tell a wrong type from a missing or broken file.
                    return new BinaryFormatter().Deserialize(fs) as T;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * Builds per-product folder paths from a Windows special folder, a fixed subfolder and the
 * product's enum member name, creating each folder through CreatePath.
 */
using System;
using System.IO;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 产品的系统文件路径（注册文件及其备份）
    /// </summary>
    internal static class SollaTraFilePathUtility
    {
        /// <summary>
        /// 获取产品的系统文件夹，不存在时创建
        /// </summary>
        public static string GetSystemFilePath(SollaTraProduct product)
        {
            // CommonApplicationData is shared by all users, unlike the per-user ApplicationData of
            // the backup path below.
            return CreatePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SollaTra\\" + Enum.GetName(typeof(SollaTraProduct), product));
        }

        /// <summary>
        /// 获取产品授权文件的备份文件夹，不存在时创建
        /// </summary>
        public static string GetSoftAuthFileBackupPath(SollaTraProduct product)
        {
            return CreatePath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SollaTra\\SoftAuth\\" + Enum.GetName(typeof(SollaTraProduct), product));
        }

        private static string CreatePath(string path)
        {
            // Errors from checking or creating are swallowed, so the path comes back whether or
            // not the folder exists.
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }
            return path;
        }
    }
}

/*
 * Wraps directory operations so that exceptions become a false result instead of propagating.
 * IsEmpty and DeleteToRecycleBin answer questions about a path or forward to a helper.
 */
using System;
using System.IO;


namespace Beldator.Utilities
{
    public sealed class DZDirectory
    {
        public static Boolean Create(String path)
        {
            try
            {
                return Directory.CreateDirectory(path) != null;
            }
            catch
            {
                return false;
            }
        }

        public static Boolean Delete(String path)
        {
            // A path that does not exist counts as already deleted and returns true.
            if (!Directory.Exists(path)) return true;

            try
            {
                Directory.Delete(path, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static Boolean Rename(String oldPath, String newPath)
        {
            if (!Directory.Exists(oldPath)) return true;
            // Paths differing only in letter case are treated as the same path, so the call
            // returns true without moving anything.
            if (oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase)) return true;

            try
            {
                Directory.Move(oldPath, newPath);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查文件夹是否为空
        /// </summary>
        public static bool IsEmpty(String path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                // A missing or unreadable folder makes this return false, meaning it is not
                // reported as empty.
                return di.GetDirectories().Length == 0 && di.GetFiles().Length == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除到回收站。
        /// </summary>
        public static Boolean DeleteToRecycleBin(String path)
        {
            // Forwards to FileName.DeleteToRecycleBin and returns its result.
            return FileName.DeleteToRecycleBin(path);
        }
    }
}

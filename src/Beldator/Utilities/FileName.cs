using System;
using System.IO;

namespace Beldator.Utilities
{
    /// <summary>
    /// 文件名称的辅助函数
    /// </summary>
    public static class FileName
    {
        /// <summary>
        /// The folder part of a file name, without a trailing separator.
        /// </summary>
        public static string GetFilePath(string fileName)
        {
            return Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// The folder with a trailing backslash, so that a file name can be appended.
        /// </summary>
        public static string GetSafePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            if (path.EndsWith(@"\") || path.EndsWith("/"))
                return path;
            return path + @"\";
        }

        /// <summary>
        /// The same file name with another extension ("." included in newExtension).
        /// </summary>
        public static string GetNewExtFileName(string fileName, string newExtension)
        {
            return Path.ChangeExtension(fileName, newExtension);
        }

        /// <summary>
        /// The full name of the running program.
        /// </summary>
        public static string GetExeFile()
        {
            return System.Reflection.Assembly.GetEntryAssembly().Location;
        }

        /// <summary>
        /// Moves a file, replacing the target; false when it fails.
        /// </summary>
        public static bool MoveFile(string from, string to)
        {
            try
            {
                if (File.Exists(to))
                    File.Delete(to);
                File.Move(from, to);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a file or folder to the recycle bin; false when it fails.
        /// </summary>
        public static bool DeleteToRecycleBin(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                else
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

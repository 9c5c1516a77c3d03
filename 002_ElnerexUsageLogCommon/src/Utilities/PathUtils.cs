/*
 * Helpers for a log folder's size and cleanup. One finds and deletes the file with the earliest
 * creation time; the other totals file sizes in whole megabytes. Both let every exception reach
 * the caller.
 */
namespace Elnerex.UsageLog.Common.Utilities
{
    using System;
    using System.IO;

    public class PathUtils
    {
        #region Delete Oldest File

            public static void DeleteOldestFile(string folderPath)
            {
                try
                {
                    DirectoryInfo logFolder = new DirectoryInfo(folderPath);
                    FileInfo[] fileList = logFolder.GetFiles();

                    // Starting at the current time means only files created before now can be
                    // chosen; with equal times, the first one listed is kept.
                    DateTime oldestCreationTime = DateTime.Now;
                    FileInfo oldestFile = null;

                    foreach (FileInfo file in fileList)
                    {
                        if (file.CreationTime < oldestCreationTime)
                        {
                            oldestCreationTime = file.CreationTime;
                            oldestFile = file;
                        }
                    }

                    // An empty folder leaves oldestFile null, so this throws
                    // NullReferenceException to the caller.
                    File.Delete(oldestFile.FullName);
                }
                catch
                {
                    throw;
                }
            }

        #endregion

        #region Get Folder Size

        public static long GetFolderSizeInMegabytes(string folderPath)
        {
            long size = 0;
            try
            {
                DirectoryInfo info = new DirectoryInfo(folderPath);
                // GetFiles lists only the folder's top level; files in subfolders are not counted.
                FileInfo[] fileList = info.GetFiles();
                foreach (FileInfo fileInfo in fileList)
                {
                    size += fileInfo.Length;
                }
            }
            catch 
            { 
                throw; 
            }
            // Integer division rounds down: 1572864 bytes (1.5 MB) gives 1, and anything under
            // 1048576 bytes gives 0.
            return size / Constants.BytesPerMegabyte;
        }

        #endregion
    }
}

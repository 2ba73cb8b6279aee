/*
 * Finds a configuration file beside an assembly and opens it. Also keeps a directory's matching
 * files within a size budget by deleting them oldest first, using CompareByLastWrite to order them
 * by write time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace FenraLor
{
    static class AppHelpers
    {
        public static Configuration OpenConfiguration(Type myType)
        {
            // dllファイルのパスを取得
            string path = myType.Assembly.Location + StringResources.ld(9046);

            if (!File.Exists(path))
            {
                throw new Exception();
            }

            // dllのコンフィグファイルを開く
            return ConfigurationManager.OpenMappedExeConfiguration(
                                        new ExeConfigurationFileMap()
                                        {
                                            ExeConfigFilename = path
                                        },
                                        ConfigurationUserLevel.None);
        }

        public static bool EnsureFreeSpace(string path)
        {
            System.IO.DriveInfo drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(path));
            long creatableSize = (long)(drive.AvailableFreeSpace * 0.1);

            long limit = creatableSize;
            // The budget is a tenth of the drive's free space, capped at 128 MiB. For example, 500
            // MiB free gives a 50 MiB limit.
            long threshold = 1024 * 1024 * 128;
            if (limit > threshold)
            {
                limit = threshold;
            }

            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(path));
            List<System.IO.FileInfo> list = new List<FileInfo>();
            // Files matching either of two patterns in path's directory count against the budget.
            list.AddRange(dir.GetFiles(StringResources.ld(9559)));
            list.AddRange(dir.GetFiles(StringResources.ld(9269)));
            long currentTotalSize = 0;
            foreach (System.IO.FileInfo info in list)
            {
                currentTotalSize += info.Length;
            }

            // With a 50 MiB limit and 60 MiB of files, spaceSize is -10 MiB. Deleting a 4 MiB file
            // and then an 8 MiB file raises it to +2 MiB, and the method returns true. A total
            // exactly equal to the limit still counts as over.
            long spaceSize = limit - currentTotalSize;
            if (spaceSize > 0)
            {
                return true;
            }

            list.Sort(CompareByLastWrite);
            foreach (System.IO.FileInfo info in list)
            {
                spaceSize += info.Length;
                info.Delete();

                if (spaceSize > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static int CompareByLastWrite(FileInfo left, FileInfo right)
        {
            return left.LastWriteTime.CompareTo(right.LastWriteTime);
        }
    }
}

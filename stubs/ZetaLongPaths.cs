// Stand-in for the ZetaLongPaths library (long-path file helpers): only the members
// the sources call, each handing on to System.IO.
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        // Creates every missing folder along the path.
        public static void CreateDirectory(string directoryPath)
        {
            Directory.CreateDirectory(directoryPath);
        }

        // Like the library: a folder that is not there is not an error.
        public static void DeleteDirectory(string folderPath, bool recursive)
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, recursive);
            }
        }

        // Like the library: a file that is not there is not an error.
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public static void CopyFile(string sourceFilePath, string destinationFilePath, bool overwriteExisting)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwriteExisting);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath)
        {
            return GetFiles(directoryPath, "*", SearchOption.TopDirectoryOnly);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, SearchOption searchOption)
        {
            return GetFiles(directoryPath, "*", searchOption);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, string pattern, SearchOption searchOption)
        {
            string[] paths = Directory.GetFiles(directoryPath, pattern, searchOption);
            ZlpFileInfo[] result = new ZlpFileInfo[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                result[i] = new ZlpFileInfo(paths[i]);
            }
            return result;
        }

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath)
        {
            return GetDirectories(directoryPath, "*");
        }

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, string pattern)
        {
            string[] paths = Directory.GetDirectories(directoryPath, pattern);
            ZlpDirectoryInfo[] result = new ZlpDirectoryInfo[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                result[i] = new ZlpDirectoryInfo(paths[i]);
            }
            return result;
        }

        // The Win32 attribute bits of the path. As with Win32 GetFileAttributes, a path that
        // cannot be read gives INVALID_FILE_ATTRIBUTES (all bits set) instead of throwing.
        // A name starting with '.' counts as Hidden, as Mono reports it on Linux.
        public static Native.FileAttributes GetFileAttributes(string filePath)
        {
            uint attributes;
            try
            {
                attributes = (uint)File.GetAttributes(filePath);
            }
            catch (IOException)
            {
                return (Native.FileAttributes)0xFFFFFFFF;
            }
            catch (System.UnauthorizedAccessException)
            {
                return (Native.FileAttributes)0xFFFFFFFF;
            }

            string name = ZlpPathHelper.GetFileNameFromFilePath(filePath.TrimEnd(Path.DirectorySeparatorChar));
            if (name.StartsWith(".") && name != "." && name != "..")
            {
                attributes |= (uint)Native.FileAttributes.Hidden;
            }
            return (Native.FileAttributes)attributes;
        }
    }

    public static class ZlpPathHelper
    {
        private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        // Everything after the last separator.
        public static string GetFileNameFromFilePath(string filePath)
        {
            if (filePath == null)
            {
                return null;
            }
            int last = filePath.LastIndexOfAny(Separators);
            return last < 0 ? filePath : filePath.Substring(last + 1);
        }

        // Everything before the last separator (the root stays the root).
        public static string GetDirectoryNameFromFilePath(string filePath)
        {
            if (filePath == null)
            {
                return null;
            }
            int last = filePath.LastIndexOfAny(Separators);
            if (last < 0)
            {
                return string.Empty;
            }
            if (last == 0)
            {
                return filePath.Substring(0, 1);
            }
            return filePath.Substring(0, last);
        }
    }

    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public static bool Exist(string path)
        {
            return Directory.Exists(path);
        }
    }

    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }
    }
}

namespace ZetaLongPaths.Native
{
    // Win32 FILE_ATTRIBUTE_* values; the same numbers System.IO.FileAttributes uses.
    [System.Flags]
    public enum FileAttributes : uint
    {
        Readonly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Device = 0x00000040,
        Normal = 0x00000080,
        Temporary = 0x00000100,
        SparseFile = 0x00000200,
        ReparsePoint = 0x00000400,
        Compressed = 0x00000800,
        Offline = 0x00001000,
        NotContentIndexed = 0x00002000,
        Encrypted = 0x00004000
    }
}

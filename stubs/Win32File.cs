// Stand-in for the Win32File long-file-name helper (CreateFileW wrappers returning a
// FileStream): only the members the sources call, each handing on to System.IO.
namespace System.IO
{
    public static class Win32File
    {
        // Read/write access, not shared, as the original's two-argument Open.
        public static FileStream Open(string filePath, FileMode mode)
        {
            return new FileStream(filePath, mode, FileAccess.ReadWrite, FileShare.None);
        }

        public static FileStream Open(string filePath, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(filePath, mode, access, share);
        }

        // Opens (creating it if missing) a file that is both read back and appended to:
        // read/write access, other readers allowed, positioned at the end so that writes append.
        public static FileStream OpenReadAppend(string filePath)
        {
            FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            stream.Seek(0, SeekOrigin.End);
            return stream;
        }

        // The callers use it exactly as OpenReadAppend (append to a per-item version file).
        public static FileStream OpenReadAppend2(string filePath)
        {
            return OpenReadAppend(filePath);
        }

        // Like Win32 MoveFile: renames a file or a folder (callers rename folders too),
        // and fails if the destination already exists.
        public static void Move(string sourcePath, string destinationPath)
        {
            if (Directory.Exists(sourcePath))
            {
                Directory.Move(sourcePath, destinationPath);
            }
            else
            {
                File.Move(sourcePath, destinationPath);
            }
        }
    }
}

using System.IO;

namespace Tangle
{
    /// <summary>
    /// Path helpers; FileExists counts a directory as existing, so TryGetFileSize on a directory
    /// path reaches FileInfo.Length.
    /// </summary>
    public static class FileUtlis
    {
        /// <summary>
        /// Checks if a file exists at the specified path.
        /// </summary>
        /// <param name="filePath">the path to check</param>
        /// <returns>true if file exists, false if not</returns>
        public static bool FileExists(string filePath)
        {
            return Directory.Exists(filePath) || File.Exists(filePath);
        }

        /// <summary>
        /// Gets the file size in megabytes from specified path if it exists.
        /// </summary>
        /// <param name="filePath">the path to check</param>
        /// <param name="fileSize">file size in megabytes. -1 if file does not exist</param>
        /// <returns>file size in megabytes</returns>
        public static bool TryGetFileSize(string filePath, out float fileSize)
        {
            // On a missing path fileSize is -1 and the result false; callers should check the bool
            // before using the size.
            if (!FileExists(filePath))
            {
                fileSize = -1;
                return false;
            }

            fileSize = GetMBFileSizeFromPath(filePath);
            return true;
        }

        /// <summary>
        /// Gets file size in megabytes from path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>the file size in megabytes</returns>
        private static long GetMBFileSizeFromPath(string path)
        {
            // Integer division truncates before the value is widened to float, so any file under
            // 1024000 bytes reports 0.
            var length = new FileInfo(path).Length;
            // The divisor is 1024000, not 1048576; a 2048000 byte file reports 2.
            return length / 1024000;
        }
    }
}

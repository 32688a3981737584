using System.IO;

namespace Tangle
{
    /// <summary>
    /// Path helpers; FileExists counts a directory as existing, while TryGetFileSize only accepts
    /// a path naming a file.
    /// </summary>
    public static class FileUtils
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
            if (!File.Exists(filePath))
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
        private static float GetMBFileSizeFromPath(string path)
        {
            var length = new FileInfo(path).Length;
            // A megabyte is 1048576 bytes; a 524288 byte file reports 0.5.
            return length / 1048576f;
        }
    }
}

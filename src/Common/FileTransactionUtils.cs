using System.IO;

namespace MiroNex.Common
{
    internal static class FileTransactionUtils
    {
        /// <summary>
        /// Writes a temporary file beside the target and moves it over the target, so a crash
        /// never leaves a half-written file.
        /// </summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            var tempPath = path + ".tmp";
            File.WriteAllBytes(tempPath, bytes);
            File.Move(tempPath, path, true);
        }
    }
}

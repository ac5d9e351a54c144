/*
 * File-system helpers shared by the parts that write files beside existing ones.
 */
using System.IO;

namespace Utils
{
    public static class FileManager
    {
        /// <summary>
        /// Returns path itself when nothing stands there, else the first free "name (1).ext",
        /// "name (2).ext", ... in the same folder.
        /// </summary>
        public static string MakeFilenameUnique(string path)
        {
            var folder = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            var unique = path;
            for (int i = 1; File.Exists(unique) || Directory.Exists(unique); i++)
            {
                unique = Path.Combine(folder, name + " (" + i + ")" + extension);
            }
            return unique;
        }
    }
}

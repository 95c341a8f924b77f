// Stand-in for SevenZipSharp (namespace SevenZip; not served), with only the members that
// PDEmailSender calls. The code asks for the Zip format, so the archives are written with the
// framework's System.IO.Compression (ZipArchive) and no 7-Zip library is loaded.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    public enum OutArchiveFormat
    {
        Zip
    }

    public enum CompressionMode
    {
        /// <summary>Starts a new archive, replacing one that is there.</summary>
        Create,
        /// <summary>Adds to the archive, or starts it when it is not there yet.</summary>
        Append
    }

    public class SevenZipCompressor
    {
        public OutArchiveFormat ArchiveFormat { get; set; }
        public CompressionMode CompressionMode { get; set; }
        /// <summary>
        /// With CompressDirectory: keeps the folder's own name above its entries.
        /// </summary>
        public bool PreserveDirectoryRoot { get; set; }

        /// <summary>
        /// Where the 7-Zip library would be loaded from; Zip needs none, so the path is not used.
        /// </summary>
        public static void SetLibraryPath(string path)
        {
        }

        /// <summary>
        /// Adds each file under its own name.
        /// </summary>
        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            using (ZipArchive archive = Open(archiveName))
            {
                foreach (string file in fileFullNames)
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// Adds every file below the folder under its path relative to the folder.
        /// </summary>
        public void CompressDirectory(string directory, string archiveName)
        {
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
            string prefix = PreserveDirectoryRoot ? Path.GetFileName(root) + "/" : string.Empty;
            using (ZipArchive archive = Open(archiveName))
            {
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    archive.CreateEntryFromFile(file, prefix + relative);
                }
            }
        }

        private ZipArchive Open(string archiveName)
        {
            if (CompressionMode == CompressionMode.Append && File.Exists(archiveName))
            {
                return ZipFile.Open(archiveName, ZipArchiveMode.Update);
            }
            File.Delete(archiveName);
            return ZipFile.Open(archiveName, ZipArchiveMode.Create);
        }
    }
}

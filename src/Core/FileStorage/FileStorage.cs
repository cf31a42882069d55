using System;
using System.Collections.Generic;
using System.IO;

using TrackIt.Core.BOM;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;

namespace TrackIt.Core.FileStorage
{
    public static class FileStorageFactory
    {
        public static FileStorage GetInstance(SecurityCredentials credentials)
        {
            return new FileStorage();
        }
    }

    /// <summary>
    /// Files kept on disk under the root folder that the settings name, one folder per
    /// repository. Paths are relative to the repository.
    /// </summary>
    public class FileStorage : IDisposable
    {
        private static readonly string Root = SettingsFile.ResolvePath(
            SettingsFile.GetSection("FileStorage").GetParameter("Root").GetAttribute("Path").Value);

        /// <summary>
        /// Removes the file or the folder with all it holds; a missing path is left alone.
        /// </summary>
        public void Delete(string repository, string path)
        {
            string fullPath = Locate(repository, path);
            if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, true);
            }
            else if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Copies the file into each destination folder under its own name.
        /// </summary>
        public void Copy(string repository, string sourcePath, ICollection<string> destinationFolders)
        {
            foreach (string folder in destinationFolders)
            {
                string destination = Directory.CreateDirectory(Locate(repository, folder)).FullName;
                File.Copy(Locate(repository, sourcePath), Path.Combine(destination, Path.GetFileName(sourcePath)), true);
            }
        }

        /// <summary>
        /// The names of the files in the folder; none when it does not exist.
        /// </summary>
        public IList<string> GetFileNames(string repository, string folder)
        {
            List<string> names = new List<string>();
            string fullPath = Locate(repository, folder);
            if (Directory.Exists(fullPath))
            {
                foreach (string file in Directory.GetFiles(fullPath))
                {
                    names.Add(Path.GetFileName(file));
                }
                names.Sort(StringComparer.Ordinal);
            }
            return names;
        }

        public void Dispose()
        {
        }

        private static string Locate(string repository, string path)
        {
            return Path.Combine(Root, repository, path);
        }
    }

    /// <summary>
    /// The paths of an order's attachments: each order has a folder named after its Id.
    /// </summary>
    public static class FileStoragePath
    {
        public static string GetFileStoragePath(int purchaseOrderId, string name)
        {
            return Path.Combine(purchaseOrderId.ToString(), name);
        }

        public static ICollection<string> GetFileStoragePaths(IdCollection purchaseOrderIds)
        {
            List<string> folders = new List<string>();
            foreach (int id in purchaseOrderIds)
            {
                folders.Add(id.ToString());
            }
            return folders;
        }
    }
}

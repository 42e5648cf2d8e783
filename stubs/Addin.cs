// Stand-in for the vault add-in libraries that the CAD host loads: the active login, and each local
// file's status found by comparing it with the copy stored in the vault folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Autodesk.DataManagement.Addin.Framework.Currency
{
    public interface IFile
    {
        string LocalPath { get; }
    }

    public interface IFileIcon
    {
        int SortOrder { get; }

        Icon Icon { get; }

        string Description { get; }

        string Tooltip { get; }
    }

    public interface IFileStatus
    {
        IFileIcon GetIcon(object options);
    }
}

namespace Autodesk.DataManagement.Addin.Framework.Services
{
    public class File : IFile
    {
        public File(string localPath)
        {
            LocalPath = localPath;
        }

        public string LocalPath { get; }
    }
}

namespace Autodesk.DataManagement.Addin.Vault.Entry
{
    public static class Options
    {
        public static bool DisplayStatusIcon { get; set; }
    }

    /// <summary>
    /// The host's login to the vault: set to log in, cleared to log out.
    /// </summary>
    public static class ActiveConnection
    {
        // The statuses that the stand-in tells apart.
        private static readonly FileIcon notInVault = new FileIcon(1, "Not in vault", "This file is not in the vault.");
        private static readonly FileIcon upToDate = new FileIcon(2, "Up to date", "This file matches the latest version in the vault.");
        private static readonly FileIcon locallyModified = new FileIcon(3, "Locally modified", "This file differs from the latest version in the vault.");
        private static readonly FileIcon notOnThisComputer = new FileIcon(4, "Not on this computer", "The vault holds this file but this computer does not.");

        public static Connection Connection { get; set; }

        public static bool IsConnected
        {
            get { return Connection != null; }
        }

        public static IList<IFileIcon> GetAllFileIcons()
        {
            return new List<IFileIcon> { notInVault, upToDate, locallyModified, notOnThisComputer };
        }

        /// <summary>
        /// The $/ path of a local file under the working folder, else null.
        /// </summary>
        public static string ComputeVaultPath(string localPath)
        {
            if (Connection == null)
                return null;

            string fullPath = Path.GetFullPath(localPath);
            string folder = Connection.WorkingFolder + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(folder, StringComparison.Ordinal))
                return null;

            return "$/" + fullPath.Substring(folder.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        public static IList<IFileStatus> GetFileStatus(List<IFile> files, bool refresh, object options)
        {
            if (!Options.DisplayStatusIcon)
                throw new InvalidOperationException("File statuses are only given while status icons are displayed.");

            return files.Select(file => (IFileStatus)new FileStatus(StatusOf(file.LocalPath))).ToList();
        }

        private static FileIcon StatusOf(string localPath)
        {
            string vaultPath = ComputeVaultPath(localPath);
            string storedPath = vaultPath == null ? null : Connection.StoredPath(vaultPath);
            if (storedPath == null || !System.IO.File.Exists(storedPath))
                return notInVault;

            if (!System.IO.File.Exists(localPath))
                return notOnThisComputer;

            return System.IO.File.ReadAllBytes(localPath).SequenceEqual(System.IO.File.ReadAllBytes(storedPath)) ? upToDate : locallyModified;
        }

        private class FileIcon : IFileIcon
        {
            public FileIcon(int sortOrder, string description, string tooltip)
            {
                SortOrder = sortOrder;
                Description = description;
                Tooltip = tooltip;
                // A blank placeholder: the stand-in ships no art.
                using (Bitmap blank = new Bitmap(16, 16))
                {
                    Icon = Icon.FromHandle(blank.GetHicon());
                }
            }

            public int SortOrder { get; }

            public Icon Icon { get; }

            public string Description { get; }

            public string Tooltip { get; }
        }

        private class FileStatus : IFileStatus
        {
            private readonly IFileIcon icon;

            public FileStatus(IFileIcon icon)
            {
                this.icon = icon;
            }

            public IFileIcon GetIcon(object options)
            {
                return icon;
            }
        }
    }
}

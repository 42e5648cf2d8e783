// Stand-in for the vault server and its client libraries: the vault is a folder on disk whose tree
// is the vault's $/ tree, each file in it the latest version. Only what HomeBaseVaultCommands calls.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>
    /// A file as the vault server describes it.
    /// </summary>
    public class File
    {
        public string Name { get; internal set; }

        internal string VaultPath { get; set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections
{
    /// <summary>
    /// A login to a vault folder, with the local working folder that its files are copied to.
    /// </summary>
    public class Connection
    {
        public Connection(string vaultFolder, string workingFolder)
        {
            VaultFolder = Path.GetFullPath(vaultFolder);
            WorkingFolder = Path.GetFullPath(workingFolder).TrimEnd(Path.DirectorySeparatorChar);
            PropertyManager = new PropertyManager();
            WebServiceManager = new WebServiceManager(this);
        }

        public PropertyManager PropertyManager { get; }

        public WebServiceManager WebServiceManager { get; }

        internal string VaultFolder { get; }

        internal string WorkingFolder { get; }

        /// <summary>
        /// Where the latest version of a $/ path is stored in the vault folder.
        /// </summary>
        internal string StoredPath(string vaultPath)
        {
            return Path.Combine(VaultFolder, vaultPath.Substring(2).Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public class WebServiceManager
    {
        internal WebServiceManager(Connection connection)
        {
            DocumentService = new DocumentService(connection);
        }

        public DocumentService DocumentService { get; }
    }

    public class DocumentService
    {
        private readonly Connection connection;

        internal DocumentService(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// One entry per path, null where the vault folder holds no such file.
        /// </summary>
        public Autodesk.Connectivity.WebServices.File[] FindLatestFilesByPaths(string[] vaultPaths)
        {
            var files = new Autodesk.Connectivity.WebServices.File[vaultPaths.Length];
            for (int i = 0; i < vaultPaths.Length; i++)
            {
                string storedPath = connection.StoredPath(vaultPaths[i]);
                if (System.IO.File.Exists(storedPath))
                    files[i] = new Autodesk.Connectivity.WebServices.File { Name = Path.GetFileName(storedPath), VaultPath = vaultPaths[i] };
            }
            return files;
        }
    }

    public class PropertyManager
    {
        // The system properties of a file, each computed from the stored file when it is read.
        private static readonly PropertyDefinition[] fileDefinitions =
        {
            new PropertyDefinition("FileName", "File Name", it => new FileInfo(it.StoredPath).Name),
            new PropertyDefinition("FileSize", "File Size", it => new FileInfo(it.StoredPath).Length),
            new PropertyDefinition("LastWriteTime", "Date Modified", it => System.IO.File.GetLastWriteTime(it.StoredPath)),
            new PropertyDefinition("VaultFolder", "Vault Folder", it => it.VaultPath.Substring(0, it.VaultPath.LastIndexOf('/'))),
        };

        internal PropertyManager()
        {
        }

        public PropertyDefinitionDictionary GetPropertyDefinitions(string entityClassId, object entityClassFilter, PropertyDefinitionFilter filter)
        {
            var definitions = new PropertyDefinitionDictionary();
            if (entityClassId == "FILE")
            {
                foreach (PropertyDefinition definition in fileDefinitions)
                    definitions.Add(definition.SystemName, definition);
            }
            return definitions;
        }

        public PropertyValues GetPropertyValues(IEnumerable<IEntity> entities, IEnumerable<PropertyDefinition> definitions, object settings)
        {
            return new PropertyValues(entities, definitions);
        }
    }

    /// <summary>
    /// The values of some properties of some entities, read when asked.
    /// </summary>
    public class PropertyValues
    {
        private readonly List<IEntity> entities;
        private readonly List<PropertyDefinition> definitions;

        internal PropertyValues(IEnumerable<IEntity> entities, IEnumerable<PropertyDefinition> definitions)
        {
            this.entities = new List<IEntity>(entities);
            this.definitions = new List<PropertyDefinition>(definitions);
        }

        public object GetValue(IEntity entity, PropertyDefinition definition)
        {
            if (!entities.Contains(entity) || !definitions.Contains(definition))
                return null;

            return definition.Read((FileIteration)entity);
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities
{
    public interface IEntity
    {
    }

    /// <summary>
    /// One version of a vault file.
    /// </summary>
    public class FileIteration : IEntity
    {
        public FileIteration(Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections.Connection connection, Autodesk.Connectivity.WebServices.File file)
        {
            VaultPath = file.VaultPath;
            StoredPath = connection.StoredPath(file.VaultPath);
        }

        internal string VaultPath { get; }

        internal string StoredPath { get; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties
{
    public enum PropertyDefinitionFilter
    {
        OnlySystem
    }

    /// <summary>
    /// Property definitions keyed by system name, in the order they were added.
    /// </summary>
    public class PropertyDefinitionDictionary : Dictionary<string, PropertyDefinition>
    {
    }

    public class PropertyDefinition
    {
        private readonly string displayName;

        internal PropertyDefinition(string systemName, string displayName, Func<FileIteration, object> read)
        {
            SystemName = systemName;
            this.displayName = displayName;
            Read = read;
        }

        internal string SystemName { get; }

        internal Func<FileIteration, object> Read { get; }

        public override string ToString()
        {
            return displayName;
        }
    }
}

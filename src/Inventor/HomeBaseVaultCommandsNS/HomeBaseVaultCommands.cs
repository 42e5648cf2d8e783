/*
 * Exposes static, COM-visible queries that read file status icons, system property definitions and
 * property values from the active Vault connection into lists and dictionaries the caller
 * supplies. Each public entry first checks the connection and returns a sentinel (false, 0 or -1)
 * instead of throwing, and exceptions from the calls inside are caught and turned into the same
 * kind of sentinel. The full icon set is fetched once and cached in allIcons, which
 * GetVaultIconsCount and GetVaultStatusBulkData share. GetVaultStatusOfFiles refuses to run until
 * that cache is filled, and ResetHaveVaultBulkData empties it. Property lookups map a local path
 * to a file iteration, then read values for the definitions chosen by the shared filter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Vault.Entry;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities;


namespace Autodesk.Inventor.HomeBaseVaultCommandsNS
{
    /// <summary>
    /// Creates the methods for the HomeBase Command object.  
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6b2aa9de-a900-4392-96fc-e029705d48bd")]
    public static class HomeBaseVaultCommands
    {
        //global variables
        private static IList<IFileIcon> allIcons = null;

        // declare a filter. In this sample we're looking for system properties.
        private static Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionFilter ePropDefinitionFilter =
            Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionFilter.OnlySystem;

        public static bool LoggedIntoVaultServer()
        {
            return ActiveConnection.IsConnected;
        }

        public static bool HaveVaultBulkData()
        {
            // True once the icon cache has been filled; GetVaultStatusOfFiles depends on this.
            return allIcons != null;
        }

        public static void ResetHaveVaultBulkData()
        {
            // Emptying the cache makes the next GetVaultIconsCount or GetVaultStatusBulkData call
            // fetch the icon list from the server again.
            allIcons = null;
        }

        /// <summary>
        /// Get the total number of statuses available.
        /// </summary>
        public static int GetVaultIconsCount()
        {
            // -1 tells "not connected" apart from a connection that has zero icons.
            if (LoggedIntoVaultServer() == false)
                return -1;

            // Lazily fills the shared cache, so repeated calls reuse one server fetch.
            if (allIcons == null)
                allIcons = ActiveConnection.GetAllFileIcons();

            return allIcons.Count;
        }

        public static int GetVaultPropertyColumnCount()
        {
            // Returns 0 when not connected or on failure, which the caller cannot tell apart from
            // having no definitions.
            if (LoggedIntoVaultServer() == false)
                return 0;

            Connection connection = ActiveConnection.Connection;
            if (connection == null)
                return 0;

            Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionDictionary propDefs = null;
            try
            {
                // Asks for "FILE" definitions with the shared filter, the same arguments used when
                // listing columns and reading values, so the keys line up across those calls.
                propDefs = connection.PropertyManager.GetPropertyDefinitions("FILE", null, ePropDefinitionFilter);
            }
            catch
            {
                return 0;
            }

            return propDefs.Count;
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them, so the result also counts entries
        /// that were already present.
        /// </summary>
        public static int GetVaultPropertyColumns(List<string> propertyKeys, List<string> propertyNames)
        {
            if (LoggedIntoVaultServer() == false)
                return 0;

            Connection connection = ActiveConnection.Connection;
            if (connection == null)
                return 0;

            try
            {
                Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionDictionary propDefs = connection.PropertyManager.GetPropertyDefinitions("FILE", null, ePropDefinitionFilter);
                if (propDefs.Count > 0)
                {
                    // iterate over our collection
                    foreach (var propDef in propDefs)
                    {
                        string key = propDef.Key;
                        // Entries with a null key are skipped in both lists, so index i in
                        // propertyKeys always pairs with index i in propertyNames.
                        if (key != null)
                        {
                            string name = propDef.Value.ToString();

                            propertyKeys.Add(key);
                            propertyNames.Add(name);
                        }
                    }
                }
            }
            catch
            {
                // An exception partway through still leaves the entries added so far in both
                // lists.
                return 0;
            }

            return propertyKeys.Count;
        }

        /// <summary>
        /// Values are added to the existing dictionary, so a key that is already present makes the
        /// helper fail and this method return false.
        /// </summary>
        public static bool GetPropertyValues(string strFile, ref Dictionary<string, string> TFilePropValues)
        {
            if (strFile == null)
                return false;

            if (LoggedIntoVaultServer() == false)
                return false;

            Connection connection = ActiveConnection.Connection;
            if (connection == null)
                return false;

            int count = 0;
            try
            {
                // Null when the path cannot be mapped or the server file name does not match the
                // path, leaving count at 0 and the result false.
                FileIteration fileEntity = getFileIteration(connection, strFile);
                if (fileEntity != null)
                {
                    Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionDictionary propDefs =
                        connection.PropertyManager.GetPropertyDefinitions("FILE", null, ePropDefinitionFilter);

                    if (propDefs.Count > 0)
                    {
                        count = GetPropertyValues(connection, fileEntity, propDefs, ref TFilePropValues);
                    }
                }
            }
            catch
            {
                return false;
            }

            // Because the helper returns the dictionary's total count, entries present before the
            // call also count toward true.
            return count > 0;
        }

        public static bool GetVaultStatusBulkData(List<string> sortOrderArray, List<string> iconsArray, List<string> descriptionsArray)
        {
            if (LoggedIntoVaultServer() == false)
                return false;

            if (allIcons == null)
                allIcons = ActiveConnection.GetAllFileIcons();

            try
            {
                int index = 0;
                foreach (IFileIcon icon in allIcons)
                {
                    sortOrderArray.Add(icon.SortOrder.ToString());

                    // Names depend only on position; for example, the third icon becomes
                    // VaultIcon2.png in the temp folder. Later calls overwrite the same files.
                    string bitmapFileName = System.IO.Path.GetTempPath() + "VaultIcon" + index.ToString() + ".png";
                    using (System.Drawing.Bitmap bitmap = icon.Icon.ToBitmap())
                    {
                        bitmap.Save(bitmapFileName, System.Drawing.Imaging.ImageFormat.Png);
                    }

                    // The three lists stay parallel, with one entry per cached icon in cache
                    // order.
                    iconsArray.Add(bitmapFileName);
                    descriptionsArray.Add(icon.Description);

                    index++;
                }
            }
            catch
            {
                // A failure partway leaves the lists partly filled.
                return false;
            }

            // An empty icon set reports false even though nothing failed.
            return allIcons.Count > 0;
        }

        public static bool GetVaultStatusOfFiles(List<string> pathsArray, List<string> sortOrderArray, List<string> tooltipsArray)
        {
            // set the global options to enable us to fetch Vault status
            Autodesk.DataManagement.Addin.Vault.Entry.Options.DisplayStatusIcon = true;

            // The display option is set before the connection check, so it stays on even when this
            // call returns false.
            if (LoggedIntoVaultServer() == false)
                return false;

            // Call GetVaultIconsCount or GetVaultStatusBulkData first to fill the cache, or this
            // always returns false.
            if (HaveVaultBulkData() == false)
                return false;

            return GetVaultStatus(pathsArray, sortOrderArray, tooltipsArray);
        }

        private static string ConvertLocalPathToVaultPath(Connection connection, string strLocalFileName)
        {
            return ActiveConnection.ComputeVaultPath(strLocalFileName);
        }

        private static FileIteration getFileIteration(Connection connection, string strLocalFileName)
        {
            FileIteration fileiteration = null;

            string vaultPath = ConvertLocalPathToVaultPath(connection, strLocalFileName);
            if (vaultPath == null)
                return fileiteration;

            // this code gets all of the Vault instances of this item

            string[] stringPathsArray = { vaultPath };
            // Looks up the latest server version for the single mapped path.
            Autodesk.Connectivity.WebServices.File[] vaultFiles = connection.WebServiceManager.DocumentService.FindLatestFilesByPaths(stringPathsArray);
            if (vaultFiles == null)
                return fileiteration;

            // Only the first entry is used, matching the one path that was sent.
            Autodesk.Connectivity.WebServices.File file = vaultFiles[0];
            if (file == null || file.Name == null)
                return fileiteration;
            
            // Takes the tail of the local path with the server name's length. For example,
            // "C:\W\Part1.ipt" with server name "Part1.ipt" yields "Part1.ipt". A server name
            // longer than the local path makes Substring throw, which the caller's catch turns
            // into false.
            string name = strLocalFileName.Substring(strLocalFileName.Length - file.Name.Length);
            if (name == null)
                return fileiteration;

            // Case-insensitive, so "part1.IPT" still matches "Part1.ipt".
            if (name.Equals(file.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                fileiteration = new FileIteration(connection, file);
            }

            return fileiteration;
        }

        private static int GetPropertyValues(Connection connection, IEntity fileEntity,
            Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties.PropertyDefinitionDictionary propDefs,
            ref Dictionary<string, string> TPropValues)
        {
            if (LoggedIntoVaultServer() == false)
                return 0;

            try
            {
                List<IEntity> filelistFileEntities = new List<IEntity>();

                filelistFileEntities.Add(fileEntity);

                // One batch request covers the single entity and every definition.
                var filePropertyValues = connection.PropertyManager.GetPropertyValues(filelistFileEntities, propDefs.Values, null);

                foreach (var item in propDefs)
                {
                    object oValue = filePropertyValues.GetValue(fileEntity, item.Value);
                    // A missing value becomes an empty string, so every definition key still gets
                    // an entry.
                    if (oValue == null)
                        oValue = "";

                    // Add throws on a duplicate key; the catch then returns 0, but the entries
                    // added before it remain.
                    TPropValues.Add(item.Key, oValue.ToString());
                }
            }
            catch
            {
                return 0;
            }

            return TPropValues.Count;
        }

        private static bool GetVaultStatus(List<string> pathsArray, List<string> sortOrderArray, List<string> tooltipsArray)
        {
            bool ok = true;
            Connection connection = ActiveConnection.Connection;

            List<IFile> lfiles = new List<IFile>();

            // Builds one file object per path, in input order.
            foreach(string path in pathsArray)
            {
                lfiles.Add(new Autodesk.DataManagement.Addin.Framework.Services.File(path));
            }

            try
            {
                IList<IFileStatus> fileStatuses = ActiveConnection.GetFileStatus(lfiles, true, null);
                // Appends one sort order and one tooltip per returned status, keeping the two
                // output lists parallel.
                foreach (IFileStatus status in fileStatuses)
                {
                    IFileIcon fileIcon = status.GetIcon(null);
                    sortOrderArray.Add(fileIcon.SortOrder.ToString());
                    tooltipsArray.Add(fileIcon.Tooltip);
                }
            }
            catch
            {
                // Reports failure while keeping any entries already appended.
                ok = false;
            }

            return ok;
        }        
    }
}

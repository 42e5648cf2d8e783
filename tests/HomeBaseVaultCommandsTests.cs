/*
 * Checks HomeBaseVaultCommands against a vault folder and a working folder built afresh in a
 * temporary directory for each test. The constructor lays out three local parts in known states:
 * one matching its vault copy, one changed, and one absent from the vault. Each test logs in by
 * setting ActiveConnection.Connection, calls the commands and compares their outputs. Both the
 * constructor and Dispose log out and reset the bulk-data flag, so static state does not carry
 * from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.DataManagement.Addin.Vault.Entry;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.Inventor.HomeBaseVaultCommandsNS;
using Xunit;

namespace Autodesk.Inventor.HomeBaseVaultCommandsNS.Tests
{
    // One class, so that no two tests touch the static state at once.
    public class HomeBaseVaultCommandsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string vault;
        private readonly string work;

        public HomeBaseVaultCommandsTests()
        {
            vault = Path.Combine(root, "vault");
            work = Path.Combine(root, "work");
            Directory.CreateDirectory(Path.Combine(vault, "parts"));
            Directory.CreateDirectory(Path.Combine(work, "parts"));
            // bracket.ipt holds the same bytes in both folders. plate.ipt differs, with three
            // bytes in the vault against seven locally. bolt.ipt has no vault copy.
            File.WriteAllText(Path.Combine(vault, "parts", "bracket.ipt"), "one");
            File.WriteAllText(Local("bracket.ipt"), "one");
            File.WriteAllText(Path.Combine(vault, "parts", "plate.ipt"), "two");
            File.WriteAllText(Local("plate.ipt"), "changed");
            File.WriteAllText(Local("bolt.ipt"), "new");
            // Starts every test logged out with no bulk data, whatever ran before.
            ActiveConnection.Connection = null;
            HomeBaseVaultCommands.ResetHaveVaultBulkData();
        }

        public void Dispose()
        {
            ActiveConnection.Connection = null;
            HomeBaseVaultCommands.ResetHaveVaultBulkData();
            Directory.Delete(root, true);
        }

        private string Local(string name)
        {
            return Path.Combine(work, "parts", name);
        }

        private void LogIn()
        {
            ActiveConnection.Connection = new Connection(vault, work);
        }

        [Fact]
        public void LoggedIntoVaultServer_IsTrueOnlyAfterLogIn()
        {
            Assert.False(HomeBaseVaultCommands.LoggedIntoVaultServer());
            LogIn();
            Assert.True(HomeBaseVaultCommands.LoggedIntoVaultServer());
        }

        [Fact]
        public void GetVaultStatusBulkData_SavesEachIconAndCachesUntilReset()
        {
            LogIn();
            Assert.Equal(4, HomeBaseVaultCommands.GetVaultIconsCount());
            List<string> sortOrders = new List<string>(), icons = new List<string>(), descriptions = new List<string>();

            Assert.True(HomeBaseVaultCommands.GetVaultStatusBulkData(sortOrders, icons, descriptions));

            // Sort orders come back as strings, in the order GetAllFileIcons lists the icons.
            Assert.Equal(new[] { "1", "2", "3", "4" }, sortOrders);
            Assert.Equal(new[] { "Not in vault", "Up to date", "Locally modified", "Not on this computer" }, descriptions);
            // Each entry in icons is the path of a loadable image file, and 16 is the width of the
            // bitmaps FileIcon builds.
            foreach (string icon in icons)
            {
                using (Image image = Image.FromFile(icon))
                    Assert.Equal(16, image.Width);
            }
            Assert.True(HomeBaseVaultCommands.HaveVaultBulkData());
            HomeBaseVaultCommands.ResetHaveVaultBulkData();
            Assert.False(HomeBaseVaultCommands.HaveVaultBulkData());
        }

        [Fact]
        public void GetVaultStatusOfFiles_GivesEachFilesStatusInOrder()
        {
            LogIn();
            // The icon count is read while logged in before statuses are asked for; the refusal
            // test shows that after LogIn alone GetVaultStatusOfFiles gives false.
            HomeBaseVaultCommands.GetVaultIconsCount();
            List<string> sortOrders = new List<string>(), tooltips = new List<string>();

            Assert.True(HomeBaseVaultCommands.GetVaultStatusOfFiles(
                new List<string> { Local("bracket.ipt"), Local("plate.ipt"), Local("bolt.ipt") }, sortOrders, tooltips));

            // bracket matches its vault copy and gives 2, plate differs and gives 3, and bolt has
            // no stored copy and gives 1. The answers follow the input order.
            Assert.Equal(new[] { "2", "3", "1" }, sortOrders);
            // Three distinct tooltips show that each file got the tooltip of its own status.
            Assert.Equal(3, new HashSet<string>(tooltips).Count);
        }

        [Fact]
        public void VaultStatus_IsRefusedWithoutLogInOrCatalog()
        {
            List<string> paths = new List<string> { Local("bracket.ipt") };
            // With no login the icon count is -1, whereas the property column count below is 0.
            Assert.Equal(-1, HomeBaseVaultCommands.GetVaultIconsCount());
            Assert.False(HomeBaseVaultCommands.GetVaultStatusBulkData(new List<string>(), new List<string>(), new List<string>()));
            Assert.False(HomeBaseVaultCommands.HaveVaultBulkData());
            Assert.False(HomeBaseVaultCommands.GetVaultStatusOfFiles(paths, new List<string>(), new List<string>()));

            LogIn();
            List<string> sortOrders = new List<string>();
            // The icon count read before LogIn does not satisfy the precondition, and a refused
            // call also leaves the output lists empty.
            Assert.False(HomeBaseVaultCommands.GetVaultStatusOfFiles(paths, sortOrders, new List<string>()));
            Assert.Empty(sortOrders);
        }

        [Fact]
        public void GetVaultPropertyColumns_GivesKeysAndNamesInMatchingOrder()
        {
            LogIn();
            List<string> keys = new List<string>(), names = new List<string>();

            Assert.Equal(4, HomeBaseVaultCommands.GetVaultPropertyColumnCount());
            Assert.Equal(4, HomeBaseVaultCommands.GetVaultPropertyColumns(keys, names));

            Assert.Equal(new[] { "FileName", "FileSize", "LastWriteTime", "VaultFolder" }, keys);
            Assert.Equal(new[] { "File Name", "File Size", "Date Modified", "Vault Folder" }, names);
        }

        [Fact]
        public void GetPropertyValues_GivesTheStoredFilesValues()
        {
            LogIn();
            Dictionary<string, string> values = new Dictionary<string, string>();

            Assert.True(HomeBaseVaultCommands.GetPropertyValues(Local("plate.ipt"), ref values));

            Assert.Equal("plate.ipt", values["FileName"]);
            // 3 is the length of the vault copy "two", not of the local "changed" (7), so the
            // values are read from the stored file.
            Assert.Equal("3", values["FileSize"]);
            // The vault path $/parts/plate.ipt is cut at its last slash.
            Assert.Equal("$/parts", values["VaultFolder"]);
        }

        [Fact]
        public void PropertyCalls_FailOnBadPathsDuplicateKeysAndWithoutLogIn()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            Assert.False(HomeBaseVaultCommands.GetPropertyValues(Local("bracket.ipt"), ref values));
            Assert.Equal(0, HomeBaseVaultCommands.GetVaultPropertyColumnCount());
            Assert.Equal(0, HomeBaseVaultCommands.GetVaultPropertyColumns(new List<string>(), new List<string>()));

            LogIn();
            Assert.False(HomeBaseVaultCommands.GetPropertyValues(null, ref values));
            // This path lies under the vault folder, not the working folder, so it has no $/ path.
            Assert.False(HomeBaseVaultCommands.GetPropertyValues(Path.Combine(vault, "parts", "bracket.ipt"), ref values));
            Assert.False(HomeBaseVaultCommands.GetPropertyValues(Local("bolt.ipt"), ref values));
            // None of the failed calls added anything to the dictionary.
            Assert.Empty(values);

            // A key already present makes the call fail, even for a file that is in the vault.
            values.Add("FileSize", "");
            Assert.False(HomeBaseVaultCommands.GetPropertyValues(Local("bracket.ipt"), ref values));
        }
    }
}

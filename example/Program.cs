// Does the CAD host's part: logs in to a vault folder, asks HomeBaseVaultCommands what the vault
// knows of the local files named, prints each answer and logs out.
using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Vault.Entry;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.Inventor.HomeBaseVaultCommandsNS;

namespace HomeBaseVaultExample
{
    /// <summary>
    /// Logs in by setting ActiveConnection.Connection, prints each HomeBaseVaultCommands answer in
    /// turn, then logs out by clearing it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The vault folder and working folder are required, but the file list may be empty, in
            // which case the per-file loop and the file status list print nothing.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono HomeBaseVaultExample.exe <vault folder> <working folder> [local file ...]");
                // A usage error exits with 1 before any login, so no connection has to be cleared.
                return 1;
            }

            // Connection turns both folders into full paths, so relative arguments work.
            ActiveConnection.Connection = new Connection(args[0], args[1]);
            List<string> files = new List<string>(args);
            // Dropping the two folder arguments leaves only the local file paths, in the order
            // given.
            files.RemoveRange(0, 2);

            Console.WriteLine("LoggedIntoVaultServer: " + HomeBaseVaultCommands.LoggedIntoVaultServer());
            // Reading the icon count while logged in comes before the file statuses asked for
            // below; the tests get false from GetVaultStatusOfFiles after a login with no such
            // read.
            Console.WriteLine("GetVaultIconsCount: " + HomeBaseVaultCommands.GetVaultIconsCount());

            // The three lists are filled in parallel, one entry per icon at the same index.
            List<string> sortOrders = new List<string>(), icons = new List<string>(), descriptions = new List<string>();
            Console.WriteLine("GetVaultStatusBulkData: " + HomeBaseVaultCommands.GetVaultStatusBulkData(sortOrders, icons, descriptions));
            for (int i = 0; i < sortOrders.Count; i++)
                Console.WriteLine("  " + sortOrders[i] + " " + icons[i] + " " + descriptions[i]);

            Console.WriteLine("HaveVaultBulkData: " + HomeBaseVaultCommands.HaveVaultBulkData());
            Console.WriteLine("GetVaultPropertyColumnCount: " + HomeBaseVaultCommands.GetVaultPropertyColumnCount());

            List<string> keys = new List<string>(), names = new List<string>();
            Console.WriteLine("GetVaultPropertyColumns: " + HomeBaseVaultCommands.GetVaultPropertyColumns(keys, names));
            for (int i = 0; i < keys.Count; i++)
                Console.WriteLine("  " + keys[i] + " = " + names[i]);

            foreach (string file in files)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                // A fresh dictionary is used for each file because the tests show a call failing
                // when the dictionary already holds a key it would add.
                Console.WriteLine("GetPropertyValues " + file + ": " + HomeBaseVaultCommands.GetPropertyValues(file, ref values));
                foreach (KeyValuePair<string, string> value in values)
                    Console.WriteLine("  " + value.Key + " = " + value.Value);
            }

            List<string> fileSortOrders = new List<string>(), tooltips = new List<string>();
            Console.WriteLine("GetVaultStatusOfFiles: " + HomeBaseVaultCommands.GetVaultStatusOfFiles(files, fileSortOrders, tooltips));
            // Answers line up with files by index, one per file in input order; a refused call
            // leaves the lists empty, so nothing is printed.
            for (int i = 0; i < fileSortOrders.Count; i++)
                Console.WriteLine("  " + files[i] + ": " + fileSortOrders[i] + " " + tooltips[i]);

            HomeBaseVaultCommands.ResetHaveVaultBulkData();
            // After the reset this prints False, as the tests also check.
            Console.WriteLine("HaveVaultBulkData: " + HomeBaseVaultCommands.HaveVaultBulkData());

            ActiveConnection.Connection = null;
            return 0;
        }
    }
}

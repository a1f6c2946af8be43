/*
 * Drives FileDirectoryManager against files and folders on computer WS01 in the namespace given by
 * Wmi, whose data the constructor resets for each test. Item wraps one path, action type and
 * optional destination in the list that Create, Update and Delete take. Results are checked
 * through the returned message, through the manager's list and info tables, or by a direct WQL
 * query. Both single calls and bulk lists report any failed item as an error.
 */
using System.Collections.Generic;
using System.Data;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Files and folders of the stand-in's computer WS01 (FileDirectoryManager); paths are written
    /// as in a WQL string, backslashes doubled.
    /// </summary>
    public class FileTests
    {
        /// <summary>
        /// Verbatim string, so the doubled backslashes reach the manager unchanged.
        /// </summary>
        private const string Public = @"c:\\users\\public";
        private readonly FileDirectoryManager manager = new FileDirectoryManager(TestDomain.Id, TestDomain.Admin());

        public FileTests()
        {
            Wmi.Reset();
        }

        /// <summary>
        /// Builds a one-item list; tests join several with AddRange to make a bulk call.
        /// </summary>
        private static List<FileDirectory> Item(string source, string actionType, string destination = null)
        {
            return new List<FileDirectory> { new FileDirectory { ComputerName = "WS01", SourcePath = source, DestinationPath = destination, ActionType = actionType } };
        }

        [Fact]
        public void AFolderIsMadeAndAFileCopiedIntoItRenamedAndShown()
        {
            Assert.False(manager.Create(Item(Public + @"\\i11", "CreateDirectory"), Wmi.Namespace).IsError);
            Assert.False(manager.Update(Item(Public + @"\\notes.txt", "CopyFile", Public + @"\\i11\\notes.txt"), Wmi.Namespace).IsError);
            Assert.False(manager.Update(Item(Public + @"\\i11\\notes.txt", "RenameFile", Public + @"\\i11\\todo.txt"), Wmi.Namespace).IsError);

            DataTable files = new DataTable();
            Assert.Equal("Success", manager.GetDirectoryAndFileList(Public + @"\\i11", Wmi.Namespace, "WS01", "FilesList", ref files));
            // The FileName column holds the name without its extension.
            Assert.Equal("todo", Assert.Single(files.Select())["FileName"]);
            DataTable info = new DataTable();
            Assert.Equal("Success", manager.GetDirectoryAndFileInfo(Public + @"\\i11\\todo.txt", Wmi.Namespace, "WS01", "FileInfo", ref info));
            Assert.Equal("512 bytes", info.Rows[0]["FileSize"]);

            // Deleting the folder also removes the file inside it, as the query below confirms.
            Assert.False(manager.Delete(Item(Public + @"\\i11", "DeleteDirectory"), Wmi.Namespace).IsError);
            Assert.Empty(Wmi.Query("WS01", @"SELECT * FROM CIM_DataFile WHERE Name='c:\\users\\public\\i11\\todo.txt'"));
        }

        [Fact]
        public void FailedChangesAreReportedWithTheirReason()
        {
            // notes.txt is a file, so no folder can be made beneath it; the call errors and
            // nothing is created.
            TortatiaMessage created = manager.Create(Item(Public + @"\\notes.txt\\sub", "CreateDirectory"), Wmi.Namespace);
            Assert.True(created.IsError);
            Assert.Empty(Wmi.Query("WS01", @"SELECT * FROM Win32_Directory WHERE Name='c:\\users\\public\\notes.txt\\sub'"));

            manager.Create(Item(Public + @"\\i11", "CreateDirectory"), Wmi.Namespace);
            TortatiaMessage renamed = manager.Update(Item(Public + @"\\i11", "RenameDirectory", @"c:\\users"), Wmi.Namespace);
            Assert.True(renamed.IsError);
            Assert.Equal("The object specified already exists.", renamed.Description);

            DataTable info = new DataTable();
            // The info call reports a missing source as returned text rather than a message.
            Assert.Equal("The specified source path could not find, please enter valid path",
                manager.GetDirectoryAndFileInfo(Public + @"\\missing.txt", Wmi.Namespace, "WS01", "FileInfo", ref info));
        }

        [Fact]
        public void AListWithAFailedItemIsReportedAsAFailure()
        {
            // The first item fails and the second would succeed, yet the list as a whole is
            // reported as an error.
            List<FileDirectory> folders = Item(Public + @"\\notes.txt\\sub", "CreateDirectory");
            folders.AddRange(Item(Public + @"\\i11", "CreateDirectory"));
            Assert.True(manager.Create(folders, Wmi.Namespace).IsError);

            List<FileDirectory> items = Item(Public + @"\\missing.txt", "DeleteFile");
            items.AddRange(Item(Public + @"\\i11", "DeleteDirectory"));
            TortatiaMessage deleted = manager.Delete(items, Wmi.Namespace);
            Assert.True(deleted.IsError);
            // A partly failed bulk delete carries the BULK_OPERATION_ERR_MSG code.
            Assert.Equal("BULK_OPERATION_ERR_MSG", deleted.Code);
        }
    }
}

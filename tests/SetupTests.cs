using System;
using System.IO;
using CommonUtils;
using Core;
using Microsoft.Win32;
using Setup.Service;
using Xunit;

// Log.ErrorCount is static: tests that read it must not run beside tests that raise it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    public class ConfigureTests
    {
        [Fact]
        public void ShippedConfigureGivesDefaultPathAndRequiredSpace()
        {
            // Reads the Configure.xml beside the test assembly; the asserted values are those of
            // that file.
            ContextService.LoadConfigure();

            Assert.Equal("SampleProduct", ContextService.configure.ProductName);
            Assert.Equal(@"D:\Program Files\SampleProduct\Client", ContextService.SetupPath);
            Assert.Equal("800MB", ContextService.configure.Size.FileSize());
        }
    }

    public class PathHelperTests
    {
        [Fact]
        public void MissingDriveIsSwappedForC()
        {
            // Assumes the machine has no Q: drive.
            var path = @"Q:\SampleProduct\Client";

            Assert.False(PathHelper.DiskPartitionExists(path, out var diskFullName));
            Assert.Equal(@"Q:\", diskFullName);
            // Replacing the returned root swaps only the drive prefix.
            Assert.Equal(@"C:\SampleProduct\Client", path.Replace(diskFullName, "C:\\"));
        }

        [Fact]
        public void PathWithoutDriveHasNoDiskName()
        {
            // Without a drive letter, diskFullName stays empty.
            Assert.False(PathHelper.DiskPartitionExists(@"\SampleProduct", out var diskFullName));
            Assert.Equal("", diskFullName);
        }

        [Fact]
        public void FilePathRightNeedsDriveAndAllowedCharacters()
        {
            Assert.True(PathHelper.FilePathRight(@"D:\Program Files\SampleProduct\Client"));
            Assert.False(PathHelper.FilePathRight(@"D:\Sample*Product"));
            // A missing drive letter fails even when the remaining characters are allowed.
            Assert.False(PathHelper.FilePathRight(@"\Program Files\SampleProduct"));
        }
    }

    public class FileUtilsTests
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own GUID folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void FileOpenInSubfolderMakesDirUsing()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "sub"));
            var file = Path.Combine(_dir, "sub", "a.dll");
            // The handle is held with FileShare.None in a subfolder, which shows the recursive
            // search. After disposal the directory reads as free.
            using (File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(FileUtils.IsDirUsing(_dir));
            }
            Assert.False(FileUtils.IsDirUsing(_dir));
            Assert.False(FileUtils.IsDirUsing(Path.Combine(_dir, "missing")));
        }

        [Fact]
        public void DeleteDirRemovesNestedFolderWithoutError()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "sub"));
            File.WriteAllText(Path.Combine(_dir, "sub", "a.txt"), "a");
            // The shared static is reset; the count is reliable only because parallelization is
            // disabled.
            Log.ErrorCount = 0;

            FileUtils.DeleteDir(_dir);

            Assert.False(Directory.Exists(_dir));
            Assert.Equal(0, Log.ErrorCount);
        }
    }

    public class LogTests
    {
        [Fact]
        public void ErrorAndFatalRaiseErrorCount()
        {
            // Resets the shared count, so this test depends on serial execution.
            Log.ErrorCount = 0;
            Log.Write(Log.LogType.INFO, "{0}", "info");
            Assert.Equal(0, Log.ErrorCount);
            Log.Write(Log.LogType.ERROR, "error");
            Log.Write(Log.LogType.FATAL, "fatal");
            Assert.Equal(2, Log.ErrorCount);
        }

        [Fact]
        public void UnusedArgsAndBracesInFormatAreWritten()
        {
            // "{b}" makes string.Format throw, so the format is kept verbatim and both args are
            // appended.
            Log.Write(Log.LogType.INFO, "at <>c.{b} {0}", "title", "message");
            // Only arg 0 is consumed, so "import" is appended after the formatted message.
            Log.Write(Log.LogType.INFO, "missing {0}", @"C:\a.dll", "import");

            // Reads today's file; a run crossing midnight would look in the wrong file.
            var log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("INFO at <>c.{b} {0} title message", log);
            Assert.Contains(@"INFO missing C:\a.dll import", log);
        }
    }

    public class UnInstallOldProductServerTests
    {
        [Fact]
        public void OldProductFolderAndUninstallEntryAreDeleted()
        {
            // Uses the real uninstall key name for the configured product, so runs need elevation
            // and remove any existing entry of that name.
            ContextService.LoadConfigure();
            var keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ContextService.configure.ProductName;
            var oldDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(oldDir, "sub"));
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("InstallLocation", oldDir);
            }

            Assert.True(UnInstallOldProductServer.DeleteOldProduct());
            Assert.False(Directory.Exists(oldDir));
            Assert.Null(Registry.LocalMachine.OpenSubKey(keyName));
            // With the key already gone, the second call returns false.
            Assert.False(UnInstallOldProductServer.DeleteOldProduct());
        }
    }
}

/*
 * Tests General.FileProcess and SysInfo inside a temp root with a random name. xUnit creates a new
 * instance for each test and calls Dispose after it, so each test gets its own root and the root
 * is deleted afterwards.
 */
using System;
using System.IO;
using General;
using Ionic.Zip;
using Xunit;

namespace General.Tests
{
    public class FileProcessTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "GeneralTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void IsCrc32Match_ComparesTheFilesCrc()
        {
            Directory.CreateDirectory(root);
            string path = Path.Combine(root, "data.txt");
            File.WriteAllText(path, "123456789");

            // CRC-32 of "123456789" is CBF43926.
            Assert.True(FileProcess.IsCrc32Match(path, "cbf43926"));
            // The lowercase hex above still matched, so the comparison ignores case. A change of
            // one digit fails.
            Assert.False(FileProcess.IsCrc32Match(path, "CBF43927"));
            // A missing file gives false, not an exception.
            Assert.False(FileProcess.IsCrc32Match(Path.Combine(root, "missing.txt"), "CBF43926"));
        }

        [Fact]
        public void TempFolders_AreEmptyWhenTheDiskLacksRoom()
        {
            // With a size of int.MaxValue bytes the disk lacks room, so no folder is made and an
            // empty string comes back. GetTempFolderPath likewise returns empty, while a size of 1
            // byte gives the PELRAVEL folder under the temp path.
            Assert.Equal("", FileProcess.CreateTempFolder(new Driver { Name = "Huge", SizeInt = int.MaxValue }, root));
            Assert.False(Directory.Exists(Path.Combine(root, "Huge")));
            Assert.Equal("", SysInfo.GetTempFolderPath(int.MaxValue));
            Assert.Equal(Path.Combine(Path.GetTempPath(), "PELRAVEL"), SysInfo.GetTempFolderPath(1));
        }

        [Fact]
        public void Unzip_UnpacksIntoTheDriversFolder_AndDeleteFolderKeepsTheRoot()
        {
            var driver = new Driver { Name = "Audio", File = "audio.zip" };
            // The folder is the root plus the driver's Name. The zip is saved there under the
            // driver's File name, and Unzip reads it from that place.
            string folder = FileProcess.CreateTempFolder(driver, root);
            Assert.Equal(Path.Combine(root, "Audio"), folder);
            using (var zip = new ZipFile())
            {
                zip.AddEntry("setup.exe", "payload");
                zip.Save(Path.Combine(folder, "audio.zip"));
            }

            FileProcess.Unzip(driver, root);

            Assert.Equal(Driver.ProcessStatus.StatusUnzipFinish, driver.CurrentStatus);
            Assert.Equal("payload", File.ReadAllText(Path.Combine(folder, "setup.exe")));

            // Passing the root itself as the folder to delete leaves everything in place. Only the
            // driver's own folder is removed, and the root survives.
            FileProcess.DeleteFolder(driver, root, root);
            Assert.True(Directory.Exists(folder));
            FileProcess.DeleteFolder(driver, root, folder);
            Assert.False(Directory.Exists(folder));
            Assert.True(Directory.Exists(root));
        }
    }
}

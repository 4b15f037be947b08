/*
 * Tests DataSet's update lists and helpers. The first test merges server JSON into per-category
 * lists of items needing update. The second reads the Intel processor generation from a processor
 * name. The third saves and reloads the new-hotfix file, including one that cannot be parsed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using General;
using Xunit;

namespace General.Tests
{
    public class DataSetTests
    {
        [Fact]
        public void CheckForDriverAndAppUpdates_ReplacesOneCategorysItems()
        {
            // Without WMI the machine's facts are empty, not an error.
            var dataSet = new DataSet();
            Assert.Equal("", dataSet.MarketingName);
            Assert.Equal(0, dataSet.IntelProcessorGeneration);

            // One Utility item and one Driver item are loaded first, so the later call shows which
            // category it replaces and which it leaves.
            dataSet.CheckForDriverAndAppUpdates("[{\"Name\":\"Old tool\",\"DisplayVersion\":\"1.0\"}]", Driver.DriverCategory.Utility);
            dataSet.CheckForDriverAndAppUpdates("[{\"Name\":\"Stale\",\"DisplayVersion\":\"0.1\"}]", Driver.DriverCategory.Driver);
            // The second Driver call replaces Stale. Audio and LAN keep their JSON order, and
            // Audio's SizeInt and Crc are carried over from the JSON.
            dataSet.CheckForDriverAndAppUpdates(
                "[{\"Name\":\"Audio\",\"DisplayVersion\":\"6.0.1\",\"SizeInt\":12,\"Crc\":\"CBF43926\",\"Guid\":\"{A}\"}," +
                "{\"Name\":\"LAN\",\"DisplayVersion\":\"2.3\"}]", Driver.DriverCategory.Driver);

            var drivers = dataSet.DrvLst_NeedToBeUpdated.Where(d => d.Category == "Driver").ToList();
            Assert.Equal(new[] { "Audio", "LAN" }, drivers.Select(d => d.Name));
            Assert.Equal(12, drivers[0].SizeInt);
            Assert.Equal("CBF43926", drivers[0].Crc);
            // Only the first item of a category is marked as starting its group.
            Assert.True(drivers[0].IsFirstItemInGroup);
            Assert.False(drivers[1].IsFirstItemInGroup);
            // Items the machine lacks get "Not installed" and count as newer on the server, with a
            // download button shown.
            Assert.All(drivers, d => Assert.Equal("Not installed", d.InstalledVersion));
            Assert.All(drivers, d => Assert.True(d.ServerHasNewerVersion && d.IsShowingDownloadButton));
            // The Driver calls leave the Utility item from the first call untouched.
            Assert.Equal("Old tool", dataSet.DrvLst_NeedToBeUpdated.Single(d => d.Category == "Utility").Name);
            // An item that was never installed does not count as successfully installed.
            Assert.False(dataSet.IsSuccessfullyInstalled(drivers[0]));
        }

        /// <summary>
        /// The generation comes from the model number: 7700HQ gives 7, 10750H gives 10 and 1165G7
        /// gives 11. A non-Intel name gives 0.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) i7-7700HQ CPU @ 2.80GHz", 7)]
        [InlineData("Intel(R) Core(TM) i7-10750H CPU @ 2.60GHz", 10)]
        [InlineData("11th Gen Intel(R) Core(TM) i7-1165G7 @ 2.80GHz", 11)]
        [InlineData("AMD Ryzen 7 5800H with Radeon Graphics", 0)]
        public void IntelProcessorGeneration_ReadsTheModelNumber(string processorName, int generation)
        {
            Assert.Equal(generation, DataSet.GetIntelProcessorGeneration(processorName));
        }

        [Fact]
        public void HotfixFile_RoundTrips_AndABadFileReadsAsEmpty()
        {
            // The test writes the real file in the settings folder, so finally deletes it whatever
            // the outcome.
            string path = Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_HOTFIX_NEW_LIST__);
            var dataSet = new DataSet();
            try
            {
                // reboot, SizeInt and CurrentStatus are each checked after the reload, so the file
                // must keep all three.
                dataSet.SaveNewHotfixToFile(new List<Driver>
                {
                    new Driver { Name = "KB1", DisplayVersion = "KB1", reboot = "true", SizeInt = 3, CurrentStatus = Driver.ProcessStatus.Downloaded }
                });
                dataSet.LoadNewHotfixFromFile();
                Driver hotfix = Assert.Single(dataSet.HotfixLst_NeedToBeUpdated);
                Assert.Equal("true", hotfix.reboot);
                Assert.Equal(3, hotfix.SizeInt);
                Assert.Equal(Driver.ProcessStatus.Downloaded, hotfix.CurrentStatus);

                // Content that cannot be parsed must leave the hotfix list empty rather than
                // throw.
                File.WriteAllText(path, "not json");
                dataSet.LoadNewHotfixFromFile();
                Assert.Empty(dataSet.HotfixLst_NeedToBeUpdated);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

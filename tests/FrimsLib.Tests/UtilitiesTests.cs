/*
 * Checks the static helpers in Utilities, SysInfo, Json and Log, plus the quiet finalizing of
 * Result. Folder tests build their own directory under the temp path with a fresh GUID name, so
 * they never share files, and the path tests expect backslash separators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrimsLib.ords;
using Xunit;

namespace FrimsLib.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void SysInfoPathsSitUnderTheLastFixedDisk()
        {
            SysInfo info = new SysInfo();
            // Server paths hang off GetHardDisk() plus brimswebservice\server; the local message
            // folder uses local instead of server.
            string server = info.GetHardDisk() + "\\brimswebservice\\server";

            Assert.Equal(server + "\\orders", info.GetServerOrderPath());
            Assert.Equal(server + "\\dc", info.GetDocumentCapturePath());
            Assert.Equal(info.GetHardDisk() + "\\brimswebservice\\local\\messages", info.GetLocalMessagePath());
            // Only existence is checked, so the call has to leave the image folder on disk.
            Assert.True(Directory.Exists(info.GetServerOrderImgPath()));
        }

        [Fact]
        public void CheckDbDataEscapesQuotesAndStripsMarkup()
        {
            // Traced: the quote doubles, the backslash and the < each become a space, and the
            // trailing CR LF leaves nothing, giving O''Neil b c.
            Assert.Equal("O''Neil b c", Utilities.CheckDbData("O'Neil\\b<c\r\n"));
            Assert.Null(Utilities.CheckDbData(null));
        }

        [Fact]
        public void CheckSumAddsDigitsAndFailsOnOthers()
        {
            // 1+2+3+4 is 10, so 10 passes and 11 fails; 12a4 fails even though its digits 1+2+4
            // make the asked 7.
            Assert.True(Utilities.CheckSum("1234", 10));
            Assert.False(Utilities.CheckSum("1234", 11));
            Assert.False(Utilities.CheckSum("12a4", 7));
        }

        [Fact]
        public void WriteFileReportsErrorsInsteadOfThrowing()
        {
            string name = Path.GetTempFileName();
            Assert.Null(Utilities.WriteFile(name, new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(name));
            // Null means written; here the folder does not exist, so a message comes back instead
            // of an exception.
            Assert.NotNull(Utilities.WriteFile(Path.Combine(name + ".missing", "x"), new byte[] { 1 }));
        }

        [Fact]
        public void QuickCheckSubPathMakesYearMonthDay()
        {
            string main = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(main);
            // Month and day are not zero-padded, so 3 May 2024 gives 2024\5\3, and the folders are
            // created.
            string path = Utilities.QuickCheckSubPath(main, new DateTime(2024, 5, 3));
            Assert.Equal(main + "\\2024\\5\\3", path);
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public void ClearFolderDeletesWeekOldFilesAndEmptyFolders()
        {
            string main = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(main, "empty"));
            Directory.CreateDirectory(Path.Combine(main, "old"));
            string oldFile = Path.Combine(main, "old", "a.txt"), newFile = Path.Combine(main, "b.txt");
            File.WriteAllText(oldFile, "a");
            File.WriteAllText(newFile, "b");
            // Mono reports the last write time as the creation time.
            File.SetCreationTime(oldFile, DateTime.Now.AddDays(-8));
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-8));

            // The eight-day-old file goes, its folder is then empty and goes too, the empty folder
            // goes, and only the fresh file stays.
            Utilities.ClearFolder(main);

            Assert.Equal(new[] { newFile }, Directory.GetFileSystemEntries(main));
        }

        [Fact]
        public void JsonRoundTripsItemsAndLists()
        {
            Order order = new Order { ID = 7, Ord = 1001, Adr = "1 Main St", Lat = 45.5, Lon = -75.25 };
            Order back = Json.Deserialize<Order>(Json.Serialize<Order>(order));
            Assert.Equal(new object[] { 7L, 1001L, "1 Main St", 45.5, -75.25 }, new object[] { back.ID, back.Ord, back.Adr, back.Lat, back.Lon });

            List<Order> list = Json.GetList<Order>(Json.Serialize(new List<Order> { order, new Order { ID = 8 } }));
            Assert.Equal(new long[] { 7, 8 }, list.Select(o => o.ID));
            // GetList also takes a list of separate JSON object strings instead of one array.
            Assert.Equal(new long[] { 7, 8 }, Json.GetList<Order>(new List<string> { Json.Serialize(order), "{\"ID\":8}" }).Select(o => o.ID));
        }

        [Fact]
        public void LogWritesAStampedLineInTheDaysFolder()
        {
            // The day's log folder is created first so WriteLog has a place to write; null from
            // WriteLog means success.
            Directory.CreateDirectory(Log.GetLogFullPath());
            Assert.Null(Log.WriteLog("route solved"));
            string mError = null;
            string file = Log.GetLogFileName(ref mError);
            Assert.EndsWith(" - route solved", File.ReadAllLines(file).Last());
            Assert.EndsWith(":\\cytanix\\service\\FrimsApi\\log", Utilities.GetLogPath());
        }

        [Fact]
        public void ResultWithoutDataIsFinalizedQuietly()
        {
            // The GC calls force the finalizers of the dropped Results to run now, so a finalizer
            // that throws on null data would surface during this test.
            for (int i = 0; i < 100; i++)
                new Result().data = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}

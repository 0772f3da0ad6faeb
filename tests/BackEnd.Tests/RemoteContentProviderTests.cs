/*
 * Checks the helpers that list a folder, find a parent folder and show file sizes, running them
 * against the test server's file system on real files. Each test that touches disk makes its own
 * folder through TestData, so no test sees another's files.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using SRT.Titan.Interop;
using Xunit;

public class RemoteContentProviderTests
{
    [Theory]
    [InlineData(ListFilter.NoFilter, "a.txt File,sub Folder")]
    [InlineData(ListFilter.Folders, "sub Folder")]
    [InlineData(ListFilter.Files, "a.txt File")]
    public void SelectDirectoryContentKeepsWhatTheFilterAsksFor(ListFilter filter, string expected)
    {
        // The path is as the service sees it, such as "/<guid>"; Local turns it into the file name
        // on disk under the run's temporary root.
        string folder = TestData.NewFolder();
        File.WriteAllText(TestData.Local(folder + "/a.txt"), "hello");
        Directory.CreateDirectory(TestData.Local(folder + "/sub"));
        ServerAPIResult result;

        // The server's answer comes back through the out parameter, and only the items are
        // returned.
        IEnumerable items = RemoteContentProvider.SelectDirectoryContent(new TestServer().CreateFileSystem(), "s", filter, folder, out result);

        Assert.Equal(0, result.ErrorCode);
        // Sorting removes any dependence on the order the file system lists entries; each item is
        // written as its name and type, so the file gives "a.txt File".
        Assert.Equal(expected, string.Join(",", items.Cast<FileElement>().Select(e => e.Name + " " + e.Type).OrderBy(n => n)));
        // Each item's Path must be the listed folder and its name joined by "/".
        Assert.All(items.Cast<FileElement>(), e => Assert.Equal(folder + "/" + e.Name, e.Path));
    }

    [Fact]
    public void GetParentDirectoryGivesTheFolderAbove()
    {
        // The root has no parent, so null; an entry directly under the root has "/" as its parent.
        Assert.Null(RemoteContentProvider.GetParentDirectory("/"));
        Assert.Equal("/", RemoteContentProvider.GetParentDirectory("/docs"));
        Assert.Equal("/docs", RemoteContentProvider.GetParentDirectory("/docs/a.txt"));
    }

    [Fact]
    public void FileElementShowsBytesThenKBytesThenGroupedKBytes()
    {
        // Size is formatted with the current culture, so the invariant culture fixes the group
        // separator to "," for the last check.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        TestDataRow row = new TestDataRow();
        row["Name"] = "a.txt";
        row["LastModified"] = DateTime.Now.ToOADate();
        row["Attributes"] = 0;
        row["FileSize"] = 1023;
        FileElement element = new FileElement(row);

        Assert.Equal("1023 Bytes", element.Size);
        // 1024 * 999 + 1023 = 1023999 bytes, or 999.999 KB, which must show as 999: the division
        // drops the fraction rather than rounding up. 1023 above stays in bytes.
        element.ByteSize = 1024 * 999 + 1023;
        Assert.Equal("999 KBytes", element.Size);
        // 1263616 bytes is exactly 1234 KB, which shows with a group separator.
        element.ByteSize = 1024 * 1234;
        Assert.Equal("1,234 KBytes", element.Size);
    }
}

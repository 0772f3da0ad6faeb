/*
 * Calls the WebService methods directly, in this process, against the test server's file system,
 * and reads each answer from the XmlDocument it returns. Every answer has a root named after the
 * method plus "Response", holding errorCode and, where given, result or errorMessage. xUnit builds
 * a new instance for each test, so the field initializers give every test its own folder and
 * service.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

public class WebServiceTests
{
    /// <summary>
    /// A new folder for each test, since xUnit creates this class again for every test.
    /// </summary>
    readonly string _folder = TestData.NewFolder();
    readonly WebService _service = new WebService();

    /// <summary>
    /// Gives null when nothing matches, so a missing element can be told apart from an empty one.
    /// </summary>
    static string Text(XmlDocument doc, string xpath)
    {
        XmlNode node = doc.SelectSingleNode(xpath);
        return node == null ? null : node.InnerText;
    }

    [Fact]
    public void TestAnswersHi()
    {
        // The whole answer is an empty HI element.
        Assert.Equal("<HI />", _service.Test().OuterXml);
    }

    [Fact]
    public void ListGivesTheItemsOfAFolder()
    {
        File.WriteAllText(TestData.Local(_folder + "/a.txt"), "hello");
        Directory.CreateDirectory(TestData.Local(_folder + "/sub"));

        XmlDocument doc = _service.List("s", _folder, 0, 0);

        Assert.Equal("0", Text(doc, "/ListResponse/errorCode"));
        XmlNodeList names = doc.SelectNodes("/ListResponse/result/Name");
        // Sorted, since the file system need not list entries in a fixed order.
        Assert.Equal(new[] { "a.txt", "sub" }, names.Cast<XmlNode>().Select(n => n.InnerText).OrderBy(n => n));
        // 5 is the byte length of "hello".
        Assert.Equal("5", Text(doc, "/ListResponse/result/FileSize"));
    }

    [Fact]
    public void ListOfAMissingFolderFails()
    {
        // A folder that does not exist gives -1, not a server error code.
        Assert.Equal("-1", Text(_service.List("s", _folder + "/missing", 0, 0), "/ListResponse/errorCode"));
    }

    [Fact]
    public void CreateFolderCreatesTheFolder()
    {
        Assert.Equal("0", Text(_service.CreateFolder("s", _folder + "/new"), "/CreateFolderResponse/errorCode"));
        Assert.True(Directory.Exists(TestData.Local(_folder + "/new")));
    }

    [Fact]
    public void DeleteFileRemovesAFileAndDeleteFolderAFolder()
    {
        File.WriteAllText(TestData.Local(_folder + "/a.txt"), "hello");
        // The inner folder makes sub non-empty, so DeleteFolder must remove a folder with content.
        Directory.CreateDirectory(TestData.Local(_folder + "/sub/inner"));

        Assert.Equal("0", Text(_service.DeleteFile("s", _folder + "/a.txt"), "/DeleteFileResponse/errorCode"));
        Assert.Equal("0", Text(_service.DeleteFolder("s", _folder + "/sub"), "/DeleteFolderResponse/errorCode"));
        // An empty folder shows both removals took effect.
        Assert.Empty(Directory.GetFileSystemEntries(TestData.Local(_folder)));
    }

    [Fact]
    public void DeleteThatThrowsAnswersAnErrorNotSuccess()
    {
        // A null path makes the call fail inside; the answer must be -1 and not 0.
        Assert.Equal("-1", Text(_service.DeleteFile("s", null), "/DeleteFileResponse/errorCode"));
        Assert.Equal("-1", Text(_service.DeleteFolder("s", null), "/DeleteFolderResponse/errorCode"));
    }

    [Fact]
    public void RenameFileMovesAFile()
    {
        File.WriteAllText(TestData.Local(_folder + "/a.txt"), "hello");

        Assert.Equal("0", Text(_service.RenameFile("s", _folder + "/a.txt", _folder + "/b.txt"), "/RenameFileResponse/errorCode"));
        Assert.Equal("hello", File.ReadAllText(TestData.Local(_folder + "/b.txt")));
        Assert.False(File.Exists(TestData.Local(_folder + "/a.txt")));
    }

    [Fact]
    public void RenameFileOfAMissingFileAnswersTheServersError()
    {
        XmlDocument doc = _service.RenameFile("s", _folder + "/missing.txt", _folder + "/b.txt");

        // The server's own error code, 1 here, is passed on with a non-empty message.
        Assert.Equal("1", Text(doc, "/RenameFileResponse/errorCode"));
        Assert.False(string.IsNullOrEmpty(Text(doc, "/RenameFileResponse/errorMessage")));
    }

    [Fact]
    public void RenameFolderRenamesTheFolder()
    {
        Directory.CreateDirectory(TestData.Local(_folder + "/new"));

        Assert.Equal("0", Text(_service.RenameFolder("s", _folder + "/new", _folder + "/new2"), "/RenameFolderResponse/errorCode"));
        Assert.True(Directory.Exists(TestData.Local(_folder + "/new2")));
        Assert.False(Directory.Exists(TestData.Local(_folder + "/new")));
    }

    [Fact]
    public void GetPropertiesGivesTheFieldsOfTheRecord()
    {
        // Only "Name" is asked for, yet Attributes and DateModified also come back; Name holds the
        // full path given.
        XmlDocument doc = _service.GetProperties("s", "/docs/a.txt", "Name");

        Assert.Equal("0", Text(doc, "/GetPropertiesResponse/errorCode"));
        Assert.Equal("/docs/a.txt", Text(doc, "/GetPropertiesResponse/result/Name"));
        Assert.Equal("RWAD-----", Text(doc, "/GetPropertiesResponse/result/Attributes"));
        Assert.NotNull(Text(doc, "/GetPropertiesResponse/result/DateModified"));
    }

    [Fact]
    public void GetPermissionsGivesThePermissions()
    {
        // An empty string is passed as the third argument.
        XmlDocument doc = _service.GetPermissions("s", "/docs", "");

        Assert.Equal("0", Text(doc, "/GetPermissionsResponse/errorCode"));
        Assert.Equal("RWADNMRLI", Text(doc, "/GetPermissionsResponse/result"));
    }

    [Fact]
    public void LogoffSucceeds()
    {
        // Logoff with session "s" must answer errorCode 0.
        Assert.Equal("0", Text(_service.Logoff("s"), "/LogoffResponse/errorCode"));
    }
}

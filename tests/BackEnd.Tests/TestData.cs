using System;
using System.IO;

// The test server's folder: one temporary folder for the whole run, named by the
// setting TITAN_TEST_DATA before TestFileSystem first reads it. Each test works in a
// folder of its own below it.
static class TestData
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "titan-test-" + Guid.NewGuid().ToString("N"));

    static TestData()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("TITAN_TEST_DATA", Root);
    }

    // Creates an empty folder for one test and gives its path as the web service sees it.
    public static string NewFolder()
    {
        string name = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(Root, name));
        // The path starts with '/', so Local can join it to Root directly, e.g. "/abc" becomes
        // Root + "/abc".
        return "/" + name;
    }

    // The local file name of a path as the web service sees it.
    public static string Local(string path)
    {
        return Root + path;
    }
}

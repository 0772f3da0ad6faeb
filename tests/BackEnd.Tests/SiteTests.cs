/*
 * Runs the whole site as a separate process and checks it over plain HTTP. Site is an xUnit class
 * fixture: one instance starts the server before the first SiteTests test and Dispose stops it
 * after the last. The server reads its data folder from TITAN_TEST_DATA, which Site sets only in
 * the child's environment, so it gets a folder apart from TestData's.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The site served by the README's start command, on a free port of 127.0.0.1, over a
// test server folder holding hello.txt. Apache stops its whole process group, so it
// gets a session of its own.
public class Site : IDisposable
{
    public readonly string Url;
    readonly Process _server;

    public Site()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // the site can bind the same port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";

        string data = Path.Combine(Path.GetTempPath(), "titan-site-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "hello.txt"), "hello");

        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries until start.sh is found; TrimEnd makes GetDirectoryName
        // drop a whole folder, so "/repo/bin/Debug/" becomes "/repo/bin".
        while (!File.Exists(Path.Combine(root, "start.sh")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        ProcessStartInfo start = new ProcessStartInfo("setsid", "bash start.sh " + port);
        start.WorkingDirectory = root;
        start.UseShellExecute = false;
        start.EnvironmentVariables["TITAN_TEST_DATA"] = data;
        _server = Process.Start(start);

        // Polls the Test method once a second. A WebException is swallowed only while the three
        // minutes last and the server is still running; after that it escapes and the fixture
        // fails.
        for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
        {
            try
            {
                Get("TitanWebService.asmx/Test");
                break;
            }
            catch (WebException) when (DateTime.Now < end && !_server.HasExited)
            {
            }
        }
    }

    public Answer Get(string path)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
        // Without this the tests would see the page a redirect leads to, not the 302 and its
        // Location.
        request.AllowAutoRedirect = false;
        // GetResponse throws WebException on error statuses, so Get returns only for success and,
        // with redirects off, redirect statuses.
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return new Answer { Status = (int)response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        }
    }

    public void Dispose()
    {
        // Sends SIGTERM through the kill command, then waits up to 30 seconds for the server to
        // exit.
        Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
        _server.WaitForExit(30000);
    }

    public class Answer
    {
        public int Status;
        public string Location;
        public string Body;
    }
}

public class SiteTests : IClassFixture<Site>
{
    readonly Site _site;

    public SiteTests(Site site)
    {
        _site = site;
    }

    [Fact]
    public void StartPageWithoutASessionRedirectsToLogon()
    {
        // No session cookie is sent, so the page has no session.
        Site.Answer answer = _site.Get("Default.aspx");

        Assert.Equal(302, answer.Status);
        Assert.StartsWith("/Logon.aspx", answer.Location);
    }

    [Fact]
    public void QuickSendLinkListsTheFolderAndNamesTheOriginalFile()
    {
        // A known link code with its password gives the page itself, not a redirect.
        Site.Answer answer = _site.Get("Default.aspx?ql=AA-12-BB&pwd=" + Uri.EscapeDataString("<test-password>"));

        Assert.Equal(200, answer.Status);
        Assert.Contains("hello.txt", answer.Body);
        Assert.Contains("Sales 2009 Report.txt", answer.Body);
    }

    [Fact]
    public void QuickSendLinksThatDoNotLogOnGoWhereSRTPageSends()
    {
        // A wrong password for a known code and an unknown code lead to two different pages; the
        // "test" code with an empty password answers with a page body.
        Assert.StartsWith("/QuickSendLogon.aspx", _site.Get("Default.aspx?ql=AA-12-BB&pwd=wrong").Location);
        Assert.StartsWith("/QuickSendInvalid.aspx", _site.Get("Default.aspx?ql=XX-00-YY&pwd=wrong").Location);
        Assert.Contains("QuickSend Access Test Successful", _site.Get("Default.aspx?ql=test&pwd=").Body);
    }

    [Fact]
    public void WebServiceListAnswersOverHttp()
    {
        // The list comes back as XML, with each field of an item as an element such as Name.
        Site.Answer answer = _site.Get("TitanWebService.asmx/List?session=s&path=/&page=0&count=0");

        Assert.Contains("<errorCode>0</errorCode>", answer.Body);
        Assert.Contains("<Name>hello.txt</Name>", answer.Body);
    }
}

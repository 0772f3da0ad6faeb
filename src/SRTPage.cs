/*
 * Base page that ties each derived page to a file-transfer server and to a per-user session cookie
 * kept in ASP.NET session state. The server is found lazily and cached: SRTConnection reads the
 * connection context from the hosting worker request. SRTServer takes that context's Server or,
 * when there is none and _testServerAllowed is true, a TestServer, and SRTFileSystem asks that
 * server for a file system. Page_Init checks for the cookie and sends users without one to
 * Logon.aspx, or, for dialog pages, injects script into an InjectScript label. The Test* classes
 * below implement the DataRecord, DataTable, Params, ServerAPIResult, SRTStream and FileSystem
 * contracts against a local folder.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using SRT.Titan.Interop;
using SRT.Titan.Hosting;

  /// <summary>
  /// Derived pages override RequiresLogon and IsDialog to change how a missing session is handled;
  /// the lazily found objects are cached per page instance, so once per request.
  /// </summary>
  public class SRTPage : System.Web.UI.Page
    {

      /// <summary>
      /// When true, GetServer may fall back to a TestServer if no connection context is found; when
      /// false it returns null in that case.
      /// </summary>
      protected bool _testServerAllowed = true;
      /// <summary>
      /// Starts true and is cleared only by GetServer when it falls back to TestServer, so it tells
      /// whether the live connection's server is in use.
      /// </summary>
      protected bool _usingService = true;
      private ConnectionContext mHttpContext;
      private IServer mServer;
      private FileSystem _fileSystem;

      public SRTPage()
      {

      }

      private ConnectionContext SRTConnection
      {
          get
          {
              // Only a non-null result sticks; a null from GetActiveConnection is looked up again
              // on the next access.
              if (mHttpContext == null)
              {
                  mHttpContext = GetActiveConnection();
              }

              return mHttpContext;
          }
      }

      public IServer SRTServer
      {
          get
          {
              // A null from GetServer (no connection and the test fallback disabled) leaves the
              // cache empty, so later accesses look again.
              if (mServer == null)
              { 
                  mServer = GetServer();
              }

              return mServer;
          }
      }

      public FileSystem SRTFileSystem
      {
          get
          {
              if (_fileSystem == null)
              {
                  // One file system is created per page and reused by members that go through this
                  // property, while ValidateModule, QuickLinkLogon and GetQuickLinkInfo each
                  // create their own.
                  _fileSystem = SRTServer.CreateFileSystem();
              }

              return _fileSystem;
          }
      }

      /// <summary>
      /// Hook for derived pages: returning false lets the page run without an SRTCookie in session.
      /// </summary>
      protected virtual bool RequiresLogon()
      {
          return true;
      }

      /// <summary>
      /// Hook for pages shown inside a dialog; it switches the missing-session handling from a
      /// redirect to injected script and turns RedirectToLogin into a no-op.
      /// </summary>
      protected virtual bool IsDialog()
      {
          return false;
      }

      /// <summary>
      /// Sends the full exception text, stack trace included, to the server log; any failure while
      /// logging, including a null server, is swallowed, so this never throws.
      /// </summary>
      protected void LogException(Exception e)
      {
          try
          {
              SRTServer.LogException(e.ToString());
          }
          catch { }
      }

      protected void RedirectToLogin()
      {
          if (IsDialog())
          {
              return;
          }

          Response.Redirect("Logon.aspx?ReturnUrl=" + Request.ServerVariables["PATH_INFO"]);
      }

      /// <summary>
      /// Checks for the cookie only when RequiresLogon is true; an empty or missing cookie sends a
      /// normal page to Logon.aspx with the current path as ReturnUrl, and makes a dialog page emit
      /// its close script instead.
      /// </summary>
      void ValidatePageSession()
      {
          try
          {
              if (RequiresLogon())
              {
                  if (String.IsNullOrEmpty(GetSRTSession()))
                  {
                      if (!IsDialog())
                      {
                          // Redirect(url) ends the response by throwing ThreadAbortException,
                          // which the runtime raises again after the empty catch, so page
                          // processing stops here.
                          Response.Redirect("Logon.aspx?ReturnUrl="+Request.ServerVariables["PATH_INFO"]);
                      }
                      else
                      {
                          CloseDialogAndRedirectToLogin();
                      }
                  }
              }
          }
          catch
          {
          }
      }
      /// <summary>
      /// Bound by name through ASP.NET automatic event wiring; it runs the session check before the
      /// page's load handlers.
      /// </summary>
      protected void Page_Init(object sender, EventArgs e)
      {
          ValidatePageSession();
      }

      /// <summary>
      /// Asks the current HttpContext, as an IServiceProvider, for the hosting worker request and
      /// returns it only if it is an SRTWorkerRequest; it returns null outside a request, under any
      /// other host, or when the lookup throws.
      /// </summary>
      public static SRTWorkerRequest GetWorkerRequest()
      {
          SRTWorkerRequest retVal = null;
          try 
          {
              IServiceProvider svcProvider = HttpContext.Current;
              if (svcProvider != null)
              {
                  HttpWorkerRequest workerRequest = (HttpWorkerRequest)svcProvider.GetService(typeof(HttpWorkerRequest));
                  retVal = workerRequest as SRTWorkerRequest;
              }
          }
          catch { }

          return retVal;
      }

      /// <summary>
      /// Prefers the server of the active connection; the TestServer fallback also clears
      /// _usingService. Returns null when there is no connection and the fallback is disabled, or
      /// when the lookup throws. Unlike SRTServer it doesn't cache, so each call may yield a new
      /// object.
      /// </summary>
      public IServer GetServer()
      {
          IServer retVal = null;

          try
          {
              if (SRTConnection != null)
              {
                  retVal = SRTConnection.Server;
              }
              else if (_testServerAllowed)
              {
                  retVal = new TestServer();
                  this._usingService = false;
              }
          }
          catch { }

          return retVal;
      }

      /// <summary>
      /// Writes a script block that calls the client function onInvalidDialogSession into a Label
      /// with ID InjectScript; a page without that label produces no output.
      /// </summary>
      protected virtual void CloseDialogAndRedirectToLogin()
      {
          Label injectScript = this.Page.FindControl("InjectScript") as Label;
          if (injectScript != null)
          {
              injectScript.Text = "<script>" +
                                  "onInvalidDialogSession();" + 
                                  "</script>";
          }
      }

      /// <summary>
      /// refresh chooses between CloseAndRefreshParentPage and CloseRadDialog on the client; both
      /// need the InjectScript label, and any error is swallowed.
      /// </summary>
      protected virtual void CloseDialog(bool refresh)
      {
          try 
          {
              Label injectScript = this.Page.FindControl("InjectScript") as Label;
              if (injectScript != null)
              {
                  if (refresh)
                  {
                      injectScript.Text = "<script>CloseAndRefreshParentPage();</script>";
                  }
                  else
                  {
                      injectScript.Text = "<script>CloseRadDialog();</script>";
                  }
              }
          }
          catch
          {
          }
      }

      /// <summary>
      /// True only when session item IsQuickLink is exactly the string "1", as QuickLinkLogon sets
      /// it; null, empty or any other value gives false.
      /// </summary>
      public bool GetSessionIsQuickLink()
      {
          string isQuickLink = ((string)Session["IsQuickLink"]);

          Boolean quickLink = false;

          if (!string.IsNullOrEmpty(isQuickLink))
          {
            if ( isQuickLink == "1" )
            {
              quickLink = true;
            }
          }
          return quickLink; 
      
      }

      /// <summary>
      /// Raw read of the SRTCookie session item with no validation; SRTSession adds the check.
      /// </summary>
      public string GetSRTSession()
      {
          return (string)Session["SRTCookie"];

      }

      /// <summary>
      /// Reading runs ValidatePageSession first, so a caller may be redirected before it gets null;
      /// writing stores the value unchecked, and null clears it.
      /// </summary>
      public string SRTSession
      {
          get
          {
              ValidatePageSession();
              return GetSRTSession();
          }
          set
          {
              
              Session["SRTCookie"] = value;
          }
          
          
      }

      /// <summary>
      /// url is a composite format string: "~/App_Themes/{0}/logo.gif" with Theme "main" gives
      /// "~/App_Themes/main/logo.gif".
      /// </summary>
      public string GetThemedUrl(string url)
      {
          return String.Format(url, this.Theme);
      }

      /// <summary>
      /// Logs off while the cookie is still stored, since SRTSession supplies it to Logoff; only
      /// then clears it and the other per-user items. CurRemoteDir is removed rather than nulled,
      /// which reads back as null all the same.
      /// </summary>
      protected void CleanupSession()
      {      
          SRTFileSystem.Logoff(SRTSession);
  
          SRTSession = null;
          Session["DownloadItem"] = null;
          Session["MoveItem"] = null;
          Session["NewFolderParent"] = null;
          Session["PropertySource"] = null;
          Session["RenameOrigin"] = null;
          Session["IsQuickLink"] = null;
          Session["DownloadOriginalFile"] = null;
          Session["QuickLink"] = null;
          Session.Remove("CurRemoteDir");
      
      }

      /// <summary>
      /// Returns the Context of the SRTWorkerRequest serving this request, or null when there is
      /// none or the lookup throws; it is static so it can run without a page.
      /// </summary>
      public static ConnectionContext GetActiveConnection()
      {
          ConnectionContext retVal = null;
          try
          {
              SRTWorkerRequest workerRequest = GetWorkerRequest();
              if (workerRequest != null)
              {
                  retVal = workerRequest.Context;
              }
          }
          catch { }
          return retVal; 
      }

      #region Helper Methods

      /// <summary>
      /// Joins with exactly one slash when path lacks a trailing one: "/docs" or "/docs/" with
      /// "a.txt" both give "/docs/a.txt". A leading slash on leaf is kept, and a null path throws.
      /// </summary>
      protected string ConcatenatePath(string path, string leaf)
      {
          if(!path.EndsWith("/"))
          {
              path += "/";
          }

          return path + leaf;
      }

      /// <summary>
      /// Maps "Folder" to the folder icon and every other string to the file icon; a null or
      /// non-string argument returns null.
      /// </summary>
      protected string GetImageFromType(object imageType)
      {
          string image = null;
           
          string type = imageType as string;
          if(type != null)
          {
              switch(type)
              {
                  case "Folder" :
                  {
                      image = "~/App_Themes/main/Images/folder.gif";
                      break;
                  }
                  default :
                  {
                      image = "~/App_Themes/main/Images/file.jpg";
                      break;
                  }
              }
          }

          return image;
      }
      #endregion
      

      /// <summary>
      /// Probes a feature by logging on with empty credentials and sValidate as the authentication
      /// type. Only error code 5011 acts, redirecting to FeatureNotActivated.aspx; every other
      /// outcome, including a null file system, returns silently. The session from that logon isn't
      /// stored.
      /// </summary>
      public void ValidateModule(String sValidate)
      {
          
          IServer server = SRTServer;
          FileSystem fs = server.CreateFileSystem();

          if (fs != null)
          {
              ServerAPIResult result = fs.Logon("", "", sValidate);
              if (result.ErrorCode == 5011)
              {
                  Response.Redirect("FeatureNotActivated.aspx");
              }

          }
      }

      /// <summary>
      /// Logs on with the quick-link ID from session item QuickLink as the user name and returns
      /// the server's error code, or -1 when no file system is available. On success it stores the
      /// cookie, marks the session as a quick link and loads the link details.
      /// </summary>
      protected int QuickLinkLogon(string passWord, Boolean bRedirect)
      {
          IServer server = SRTServer;
          int errorCode = -1;
          
          FileSystem fs = server.CreateFileSystem();

          if (fs != null)
          {
              string quickLinkPath =  ((string)Session["QuickLink"]);
              // A missing ID becomes the empty string, so Logon always receives a non-null user
              // name.
              if(string.IsNullOrEmpty(quickLinkPath))
              {
                quickLinkPath = "";
              }
              ServerAPIResult result = fs.Logon(quickLinkPath, passWord, "QuickSend");
              errorCode = result.ErrorCode;
              // With bRedirect false, any failure returns here before the redirect chain below,
              // letting the caller show its own message; success always continues.
              if (result.ErrorCode != 0)
              {
                if (!bRedirect)
                {
                    return errorCode;
                }
              }              
              // Traced against TestFileSystem: ID "AA-12-BB" with the expected password gives 0
              // and cookie "QLSessionCookie". The same ID with another password gives 5010 and a
              // redirect to QuickSendLogon.aspx. Any other ID gives 4, which falls to
              // QuickSendInvalid.aspx unless the ID is "test".
              if (result.ErrorCode == 0)
              { 
                  Session["SRTCookie"] = result.Result;
                  Session["IsQuickLink"] = "1";  
                  // Must follow the cookie assignment, because GetQuickLinkInfo reads the cookie
                  // through SRTSession.
                  GetQuickLinkInfo();
              }
              else if (result.ErrorCode == 5010)
              {
                Response.Redirect("QuickSendLogon.aspx?ReturnUrl=" + Request.ServerVariables["PATH_INFO"]);
              }
              else if (result.ErrorCode == 5011)
              {
                Response.Redirect("FeatureNotActivated.aspx");
              }
              else if (quickLinkPath == "test")
              {

                // A failed logon for the ID "test" writes a fixed confirmation page and ends the
                // response instead of redirecting.
                Response.Write(
                 @"<html xmlns=""http://www.w3.org/1999/xhtml"" >
                    <head><link href=""App_Themes/main/StyleSheet.css"" type=""text/css"" rel=""stylesheet"" /><title>QuickSend Test Page
                    </title><link href=""App_Themes/main/StyleSheet.css"" type=""text/css"" rel=""stylesheet"" /></head>
                    <body><form name=""form1"" method=""post"" action=""QuickSendInvalid.aspx"" id=""form1"">
                    <div class=srtcls_header><nobr>
                    <img src=""App_Themes/main/Images/applogonheader.gif""/><img src=""App_Themes/main/Images/applogonheader_stretch.gif"" height=""91"" width=""100%"" />
                    <br /></nobr></div>&nbsp;&nbsp;<br />
                    <div class=""dataentry""><b>Cornerstone MFT QuickSend Access Test Successful!</b><br /><br />
                    <div class=""logonpoweredby""><a href=""http://www.vendor.example/products/cornerstone/"" title=""Cornerstone MFT"" target=""_blank"">
                    <img id=""Image1"" src=""Images/applogo_sm_logon.gif"" style=""border-style:None;border-width:0px;"" /></a></div><div class=""logonfooter"">
                    <div class=""logoncopyright"">Copyright © 2003-2010 Example Vendor. All Rights Reserved.</div></div></form></body></html>                    
                ");

                Response.End();
              }
              else
              {
                  Response.Redirect("QuickSendInvalid.aspx");
              }
            }

          return errorCode;
      }

      /// <summary>
      /// Reads the quick link's properties with the stored cookie and copies OriginalName, Expires
      /// and Description into session items. Against TestFileSystem with cookie "QLSessionCookie",
      /// GetProperties returns only OriginalName and Expires, so Description is stored as null.
      /// Every read and cast comes before the first assignment, so an exception there (for example
      /// a non-record result) is logged and leaves the session items untouched.
      /// </summary>
      protected void GetQuickLinkInfo()
      {
          try 
          {
              FileSystem fileSystem = SRTServer.CreateFileSystem();

              if (fileSystem != null)
              {
                  ServerAPIResult propResult = fileSystem.GetProperties(SRTSession, (string)Session["QuickLink"], "QuickLink");
                  if (propResult.ErrorCode == 0)
                  {
                      DataRecord qlDetails = propResult.Result as DataRecord;
                      string originalName = (string)qlDetails["OriginalName"];
                      string expires = (string)qlDetails["Expires"];
                      string description = (string)qlDetails["Description"];

                      Session["DownloadOriginalFile"] = originalName;
                      Session["ExpiresOn"] = expires;
                      Session["Description"] = description;
                  }
              }
          }catch (Exception ex)
          {
            LogException(ex);
          }
      }

    }

    /// <summary>
    /// One name/value pair; TestDataRow keeps these in a list to preserve insertion order and allow
    /// positional access.
    /// </summary>
    class KVP
    {
        public string key;
        public Object value;
    }

    /// <summary>
    /// In-memory record used in TestFileSystem results. A string lookup scans the pairs in
    /// insertion order and returns the first match or null. An int lookup returns the pair at that
    /// position and throws when out of range.
    /// </summary>
    public class TestDataRow : DataRecord
    {
        public string GetColumnName(int idx)
        {
            return _map[idx].key;
        }

        public Object this[Object Index]
        {
            get
            {
                if (Index is string)
                {
                    Object retVal = null;
                    for (int i = 0; i < _map.Count; i++)
                    {
                        if (_map[i].key == (string)Index)
                        {
                            retVal = _map[i].value;
                            break;
                        }
                    }

                    return retVal;
                }
                else
                {
                    // Any non-string index is unboxed as int, so a long or any other type throws
                    // InvalidCastException.
                    return _map[(int)Index].value;
                }
            }

            // Setting always appends rather than replacing, so assigning the same key twice leaves
            // the first value visible to string lookups; the index must be a string or the cast
            // throws.
            set
            {
                this.Add((string)Index, value);
            }
        }

        public int Count
        {
            get
            {
                return _map.Count;
            }

        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Add(string name, Object value)
        {
            KVP kvp = new KVP() { key = name, value = value };
            _map.Add(kvp);
        }

        private List<KVP> _map = new List<KVP>();
    }

    /// <summary>
    /// Ordered rows read back by position, the way SelectDirectoryContent walks a DataTable with
    /// Count and an int index.
    /// </summary>
    public class TestDataTable : DataTable
    {

        public int Count
        {
            get 
            {
                return _rows.Count;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DataRecord this[int Index]
        {
            get 
            {
                return _rows[Index];
            }
        }

        public void AddRecord(TestDataRow tdr)
        {
            _rows.Add(tdr);
        }

        private List<TestDataRow> _rows = new List<TestDataRow>();
    }
    /// <summary>
    /// Holds only ServerName; any other key throws KeyNotFoundException, and a non-string index
    /// throws InvalidCastException.
    /// </summary>
    public class TestParams : Params
    {
        private Dictionary<string, string> _map;

        public TestParams()
        {
            _map = new Dictionary<string, string>();
            _map.Add("ServerName", "TestServer");
        }

        public int Count
        {
            get
            {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }


        public System.Collections.IEnumerator GetEnumerator()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        public string this[object Index]
        {
            get
            {
                return _map[(string)Index];
            }
        }
    }
    /// <summary>
    /// Plain holder; a new instance has ErrorCode 0 and Result null, so methods that set neither
    /// report success.
    /// </summary>
    public class TestServerAPIResult : ServerAPIResult
    {
        private int _errorCode;
        private object _result;

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        public object Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
    }

    /// <summary>
    /// Wraps a local file stream opened at construction; Name is the file name without its folders.
    /// </summary>
    public class TestStream : SRTStream
    {
        public Stream _stream;
        private string _name;

        public TestStream(string path, int mode)
        {
            FileInfo fi = new FileInfo(path);
            _name = fi.Name;
            // Mode 0 opens for reading; any other value opens for writing, and the file is created
            // if it doesn't exist.
            if (mode == 0)
            {
                _stream = fi.OpenRead();
            }
            else
            {
                _stream = fi.OpenWrite();
            }
        }

        public IStream DataStream
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Name
        {
            get { return _name; }
        }

        public object SRTItem
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public void Close()
        {
            if (_stream != null)
            {
                _stream.Close();
            }
        }

        /// <summary>
        /// The argument order is count then buffer, the reverse of Stream.Read; it always fills
        /// from offset 0 and returns the number of bytes read, 0 at end of stream.
        /// </summary>
        public int Read(int cnt, byte[] Buffer)
        {
            return _stream.Read(Buffer, 0, cnt);
        }

        public ServerAPIResult Write(byte[] Buffer, int cnt)
        {
            _stream.Write(Buffer, 0, cnt);
            TestServerAPIResult tsapir = new TestServerAPIResult();
            tsapir.ErrorCode = 1; // send more

            return tsapir;
        }

    }
    /// <summary>
    /// Serves FileSystem calls from a local folder: slash-separated virtual paths are appended to
    /// s_basePath. Session arguments are ignored except for the quick-link cookie
    /// "QLSessionCookie", which changes what GetProperties and OpenFileStream do.
    /// </summary>
    public class TestFileSystem : FileSystem
    {
        #region Static Helpers

        /// <summary>
        /// Root folder for virtual paths, taken from the environment variable TITAN_TEST_DATA when
        /// it is set; it has no trailing separator, so virtual paths are expected to start with
        /// "/".
        /// </summary>
        private static string s_basePath = Environment.GetEnvironmentVariable("TITAN_TEST_DATA") ?? @"C:\TitanTestData";

        /// <summary>
        /// Plain concatenation after switching separators: "/docs/a.txt" under root
        /// C:\TitanTestData gives C:\TitanTestData\docs\a.txt.
        /// </summary>
        private static string GetAbsolutePath(string path)
        {
            return s_basePath+NormalizePath(path);
        }

        private static string NormalizePath(string path)
        {
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        public static bool IsDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(GetAbsolutePath(path));

            return di.Exists;
        }

        /// <summary>
        /// A directory, detected through the Directory flag of the attributes, is removed with all
        /// its content; a file first loses its ReadOnly flag so that Delete doesn't fail on it.
        /// </summary>
        public static void Delete(string path)
        {
            string absPath = GetAbsolutePath(path);
            FileInfo fi = new FileInfo(absPath);
            if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                DirectoryInfo di = new DirectoryInfo(fi.FullName);
                di.Delete(true);
            }
            else
            {
                fi.Attributes &= ~FileAttributes.ReadOnly;
                fi.Delete();
            }
        }

        /// <summary>
        /// Maps a virtual path to its parent's virtual path through the real file system.
        /// "/docs/a.txt" gives C:\TitanTestData\docs; stripping the root leaves \docs, which
        /// becomes "/docs". The folder "/docs" has the root itself as parent, which strips to empty
        /// and so becomes "/". Returns null for a null path or a parent outside s_basePath; the
        /// prefix test ignores case.
        /// </summary>
        public static string GetParentDirectory(string path)
        {
            string retVal = null;
            if(path != null)
            {
                string fullPath = GetAbsolutePath(path);
                FileInfo fi = new FileInfo(fullPath);
                if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    DirectoryInfo di = new DirectoryInfo(fullPath);
                    fullPath = di.Parent.FullName;
                }
                else
                {
                    fullPath = fi.Directory.FullName;
                }

                if (fullPath.StartsWith(s_basePath, StringComparison.OrdinalIgnoreCase))
                {
                    fullPath = fullPath.Substring(s_basePath.Length);
                    if (fullPath.Length == 0)
                    {
                        retVal = "/";
                    }
                    else
                    {
                        retVal = fullPath.Replace("\\", "/");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// DirectoryInfo.Create also creates missing parent folders and does nothing when the
        /// folder already exists.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(GetAbsolutePath(path));
            di.Create();
        }

        /// <summary>
        /// Returns an open read stream that the caller must close, or null when no file exists at
        /// the path.
        /// </summary>
        public static Stream GetFileStream(string path)
        {
            Stream retVal = null;
            FileInfo fi = new FileInfo(GetAbsolutePath(path));

            if (fi.Exists)
            {
                retVal = fi.OpenRead();
            }

            return retVal;
        }

        #endregion

        public ServerAPIResult CreateFolder(string Session, string Path)
        {
            DirectoryInfo di = new DirectoryInfo(GetAbsolutePath(Path));
            di.Create();

            TestServerAPIResult result = new TestServerAPIResult();
            return result;
        }

        public ServerAPIResult CreateQuickLink(string Session, string Path, object Attributes)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Deletes files and folders alike, folders recursively; a path that names nothing is
        /// skipped, and 0 is returned in every case that doesn't throw.
        /// </summary>
        public int DeleteFile(string Session, string Path)
        {
            int retVal = 0;
            
            FileSystemInfo fsi = GetFileItem(Path);
            if (fsi != null)
            {
                DirectoryInfo di = fsi as DirectoryInfo;
                if (di != null)
                {
                    di.Delete(true);
                }
                else
                {
                    fsi.Delete();
                }
            }
            return retVal;
        }

        public int DeleteFolder(string Session, string Path)
        {
            return DeleteFile(Session, Path);
        }

        public int DeleteQuickLink(string Session, string ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        

        /// <summary>
        /// Builds the same record shape as List does for one item: LastModified as an OLE
        /// Automation date (double), Attributes as int, and FileSize only for files. FileElement's
        /// record constructors unbox exactly these types.
        /// </summary>
        public ServerAPIResult GetObject(string Session, string Path)
        {
            FileSystemInfo fsi = GetFileItem(Path);

            TestDataRow tdr = new TestDataRow();

            tdr["Name"] = fsi.Name;
            tdr["LastModified"] = fsi.LastWriteTime.ToOADate();
            tdr["Attributes"] = (int)fsi.Attributes;

            FileInfo fi = fsi as FileInfo;
            if (fi != null)
            {
                tdr["FileSize"] = (int)fi.Length;
            }

            TestServerAPIResult result = new TestServerAPIResult();
            result.ErrorCode = 0;
            result.Result = tdr;

            return result;
        }

        /// <summary>
        /// Every path gets the same fixed permission string and the result 0.
        /// </summary>
        public int GetPermissions(string Session, string Path, out string Permissions)
        {
            Permissions = "RWADNMRLI";

            return 0;
        }

        /// <summary>
        /// Quick-link sessions get OriginalName and Expires, which GetQuickLinkInfo reads; any
        /// other session gets Name, an attribute string and the current time. ErrorCode is never
        /// set, so it stays 0.
        /// </summary>
        public ServerAPIResult GetProperties(string Session, string Path, string Properties)
        {
            TestDataRow result = new TestDataRow();

            // Add the Test data of interest for the item (file or folder)
            if (Session == "QLSessionCookie")
            {
                result.Add("OriginalName", "Sales 2009 Report.txt");
                result.Add("Expires", "July 14, 2020");
            }
            else
            {
                result.Add("Name", Path);
                result.Add("Attributes", "RWAD-----");
                result.Add("DateModified", DateTime.Now.ToString());
            }

            TestServerAPIResult retVal = new TestServerAPIResult();
            retVal.Result = result;

            return retVal;
        }

        public ServerAPIResult GetQuickLinks(string Session, string Path)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public ServerAPIResult GetUserParams(string Session)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public ServerAPIResult Link(string Session, string Path, string Share)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
        /// <summary>
        /// Lists every entry of the folder; page and cnt don't limit the result. A folder that
        /// doesn't exist makes GetFileSystemInfos throw DirectoryNotFoundException.
        /// </summary>
        public ServerAPIResult List(string Session, string Path, int page, int cnt)
        {
            TestDataTable tdt = new TestDataTable();

            DirectoryInfo di = new DirectoryInfo(GetAbsolutePath(Path));
            FileSystemInfo[] items = di.GetFileSystemInfos();
            foreach(FileSystemInfo item in items)
            {
                TestDataRow tdr = new TestDataRow();

                tdr["Name"] = item.Name;
                tdr["LastModified"] = item.LastWriteTime.ToOADate();
                tdr["Attributes"] = (int)item.Attributes;

                FileInfo fi = item as FileInfo;
                if (fi != null)
                {
                    tdr["FileSize"] = (int)fi.Length;
                }

                tdt.AddRecord(tdr);
            }

            TestServerAPIResult retVal = new TestServerAPIResult();
            retVal.ErrorCode = 0;
            retVal.Result = tdt;
            return retVal;
        }

        public int Logoff(string Session)
        {
            return 0;
        }

        /// <summary>
        /// Non-QuickSend logons always succeed with the cookie "SessionCookie". QuickSend checks ID
        /// and password: a wrong ID gives error 4, the right ID with another password gives 5010,
        /// and a full match gives "QLSessionCookie", the value GetProperties and OpenFileStream
        /// test for.
        /// </summary>
        public ServerAPIResult Logon(string UserName, string Password, string AuthenticationType)
        {
            TestServerAPIResult result = new TestServerAPIResult();
            result.ErrorCode = 0;

            if (AuthenticationType == "QuickSend")
            {
                if (UserName == "AA-12-BB" && Password == "<test-password>")
                {
                    result.Result = "QLSessionCookie";
                }
                else if (UserName != "AA-12-BB")
                {
                    result.ErrorCode = 4;
                }
                else
                {
                    result.ErrorCode = 5010;
                }
            }
            else
            {
               result.Result = "SessionCookie";
            }


            return result;
        }

        /// <summary>
        /// Quick-link sessions always read one fixed local file, whatever Path says. Otherwise a
        /// nonzero Mode opens the path for writing only when it isn't a folder; a folder, or Mode
        /// 0, is opened for reading. Size is ignored.
        /// </summary>
        public ServerAPIResult OpenFileStream(string Session, string Path, int Mode, long Size)
        {
            int stMod = 0; // read
            TestStream tStream;
            if (Session == "QLSessionCookie")
            {
                tStream = new TestStream("c:\\temp\\hello.txt", stMod);
            }
            else
            {
                FileInfo fi = new FileInfo(GetAbsolutePath(Path));
                // The value -1 has every bit set, Directory included, so it is matched first to
                // make it count as a file.
                if (fi.Attributes == (FileAttributes)(-1) || (fi.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    if (Mode != 0)
                    {
                        stMod = 1; // write
                    }
                }
                tStream = new TestStream(fi.FullName, stMod);
            }
            TestServerAPIResult tsr = new TestServerAPIResult();
            tsr.Result = tStream;
            return tsr;
        }

        public ServerAPIResult OpenFolderStream(string Session, string Path)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Resolves a virtual path to a FileInfo when a file exists there, else to a DirectoryInfo
        /// when a folder exists, else to null.
        /// </summary>
        private FileSystemInfo GetFileItem(string path)
        {
            path = GetAbsolutePath(path);

            FileSystemInfo fsi = null;
            FileInfo fi = new FileInfo(path);

            if (!fi.Exists)
            {
                DirectoryInfo di = new DirectoryInfo(path);

                if (di.Exists)
                {
                    fsi = di;
                }
            }
            else
            {
                fsi = fi;
            }

            return fsi;
        }

        /// <summary>
        /// ErrorCode starts at 1 and becomes 0 only after a successful move. A missing source, or
        /// any exception from MoveTo such as an existing destination, leaves it at 1.
        /// </summary>
        public ServerAPIResult RenameFile(string Session, string OrigPath, string DestPath)
        {
            TestServerAPIResult retVal = new TestServerAPIResult();
            retVal.ErrorCode = 1;

            FileSystemInfo fsi = GetFileItem(OrigPath);

            if (fsi != null && fsi.Exists)
            {
                try
                {
                    string destPath = GetAbsolutePath(DestPath);

                    FileInfo fi = fsi as FileInfo;
                    if (fi != null)
                    {
                        fi.MoveTo(destPath);
                        retVal.ErrorCode = 0;
                    }
                    else
                    {
                        DirectoryInfo di = fsi as DirectoryInfo;
                        di.MoveTo(destPath);
                        retVal.ErrorCode = 0;
                    }
                }
                catch (Exception)
                {
                    ;//nothing
                }
            }

            return retVal;
        }

        public ServerAPIResult RenameFolder(string Session, string OrigPath, string DestPath)
        {
            return RenameFile(Session, OrigPath, DestPath);
        }

        public int SetPassword(string Session, string OldPassword, string NewPassword, int Encryption)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int SetPermissions(string Session, string Path, string Permissions)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int SetProperties(string Session, string Path, object Properties)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int SetUserParams(string Session, object Params)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ServerAPIResult Share(string Session, string Path)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Unlink(string Session, string Path)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Unshare(string Session, string Path)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

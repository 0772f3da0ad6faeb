using System;
using System.Web;
using System.Web.Services;
using SRT.Titan.Interop;
using System.Text;
using SRT.Titan.Hosting;
using System.Xml;
using System.Security;

    /// <summary>
    /// Lets methods whose file system call returns only an int share the result formatting of
    /// ServerAPIResult.
    /// </summary>
    public class WebServerAPIResult : ServerAPIResult, IServerAPIResult {
        private int _errorCode;
        public int ErrorCode {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        private object _result;
        public object Result {
            get { return _result; }
            set { _result = value; }
        }
    }

    /// <summary>
    /// Web service exposing file system operations of the hosting server.
    /// </summary>
    /// <remarks>
    /// This Titan WebService implementation is an example implementation to acccess files on a remote server.
    /// For production use, the Titan WebService should-
    ///   1. Run using SSL (https)
    ///   2. Require logon for all methods except FolderLogon
    ///   3. Require valid login for web site.
    ///    <location path="TitanWebService.asmx">   
    ///        <system.web>
    ///          <authorization>
    ///             <deny users="?"/>
    ///           </authorization>
    ///        </system.web>
    ///     </location>
    ///  4. Have less visible session key (TitanSession is thoroughly exposed in this implementation)
    /// </remarks>
    [WebService(Namespace = "http://fileservice.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public sealed class WebService : System.Web.Services.WebService {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WebService"/> class.
        /// </summary>
        public WebService() {
        }
        #endregion
        
        private ConnectionContext _httpContext;
        private IServer _server;
        protected bool _testServerAllowed = true;
        protected bool _usingService = true;

        #region methods
        /// <summary>
        /// Retrieves the previously assigned SRT Session.
        /// </summary>
        /// <returns></returns>
        public string GetSRTSession() {
            // Null when no SRTCookie value was stored in this session. A stored value of another
            // type throws InvalidCastException.
            return (string) Session["SRTCookie"];
        }

        /// <summary>
        /// Gets the active connection.
        /// </summary>
        /// <returns>Returns the SRT connection, which will contain a reference to the SRT Server.</returns>
        public static ConnectionContext GetActiveConnection() {
            ConnectionContext result = null;
            // Any failure while reaching the connection yields null, so callers see "no
            // connection" rather than an exception.
            try {
                SRTWorkerRequest wr = GetWorkerRequest();
                if (wr != null) {
                    result = wr.Context;
                }
            } catch { }
            return result;
        }

        /// <summary>
        /// Gets the server, which defaults to the SRT Server unless it is not loaded.
        /// </summary>
        /// <returns></returns>
        public IServer GetServer() {
            IServer result = null;
            try {
                // The server of the active connection takes precedence. A TestServer is created
                // only when there is no connection and _testServerAllowed is set; otherwise the
                // result stays null.
                if (SRTConnection != null) {
                    result = SRTConnection.Server;
                } else {
                    if (_testServerAllowed) {
                        result = new TestServer();
                        // Records that the hosted service is not in use for this instance.
                        _usingService = false;
                    }
                }
            } catch { }
            return result;
        }

        /// <summary>
        /// Performs common error processing and xml document creation for the specified Titan API result.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="result">The result.</param>
        /// <returns>An XML doc containing an error code and result</returns>
        private XmlDataDocument ProcessAPIResult(string methodName, ServerAPIResult result) {
            XmlDataDocument doc = new XmlDataDocument();
            // The root element is the method name plus "Response", e.g. "List" gives ListResponse,
            // matching the documented return shapes.
            StringBuilder str = new StringBuilder("<");
            str.Append(methodName);
            str.Append("Response>");
            // -1 marks a call that threw or returned no result object, as opposed to a code
            // reported by the server. Without a server, SRTServer is null and the call throws, so
            // every web method then answers -1.
            str.Append(string.Format("<errorCode>{0}</errorCode>\r\n", (result == null ? -1 : result.ErrorCode)));
            if (result != null) {
                if (result.ErrorCode != 0) {
                    // A nonzero code carries the server's message instead of any payload. The
                    // message is escaped because it is inserted as element text.
                    str.Append(string.Format("<errorMessage>{0}</errorMessage>\r\n", SecurityElement.Escape(SRTServer.GetErrorMessage(result.ErrorCode))));
                } else {
                    // The payload may be a table, a single record or a string. Any other type,
                    // including null, adds no result element.
                    DataTable dt = result.Result as DataTable;
                    DataRecord record = result.Result as DataRecord;
                    if (dt != null || record != null) {
                        str.Append("<result>\r\n");
                        // A single record is handled as a one-row table so both shapes share the
                        // loop below. An empty table still produces an empty result element.
                        int count = (dt != null ? dt.Count : 1);
                        if (count > 0) {
                            for (int i = 0; i < count; i++) {
                                DataRecord row = (dt != null ? dt[i] : record);
                                for (int fieldCount = row.Count, j = 0; j < fieldCount; j++) {
                                    string columnName = row.GetColumnName(j);
                                    object value = row[j];
                                    // Unnamed columns and null values are skipped, so a row can
                                    // add fewer elements than it has fields. Rows are not wrapped:
                                    // for two rows with Name and Size the result is
                                    // <Name>a</Name><Size>3</Size><Name>b</Name><Size>7</Size>,
                                    // one flat sequence. Values are escaped; column names become
                                    // element names as they are.
                                    if (!string.IsNullOrEmpty(columnName) && value != null) {
                                        str.Append("<" + columnName + ">");
                                        str.Append(SecurityElement.Escape(value.ToString()));
                                        str.Append("</" + columnName + ">\r\n");
                                    }
                                }
                            }
                        }
                        str.Append("</result>\r\n");
                    } else if (result.Result is string) {
                        str.Append(string.Format("<result>{0}</result>\r\n", SecurityElement.Escape((string) result.Result)));
                    }
                }
            }
            str.Append("</");
            str.Append(methodName);
            str.Append("Response>");
            // The response is assembled as text and parsed only here. Any text that is not
            // well-formed XML raises XmlException from this method, outside the callers' try
            // blocks.
            doc.LoadXml(str.ToString());
            return doc;
        }

        /// <summary>
        /// Gets the worker request.
        /// </summary>
        /// <returns>SRTWorkerRequest instance, which provides access to the SRT HTTP Connection.</returns>
        public static SRTWorkerRequest GetWorkerRequest() {
            SRTWorkerRequest result = null;
            try {
                // HttpContext.Current is null outside a request, which also makes the result null.
                IServiceProvider sp = HttpContext.Current;
                if (sp != null) {
                    // The cast throws if the service is not an HttpWorkerRequest; the catch below
                    // turns that into null.
                    HttpWorkerRequest wr = (HttpWorkerRequest) sp.GetService(typeof (HttpWorkerRequest));
                    // The worker request is an SRTWorkerRequest only when the SRT host serves the
                    // request. Under any other host this yields null and GetServer falls back to
                    // the test server.
                    result = wr as SRTWorkerRequest;
                }
            } catch { }
            return result;
        }
        #endregion

        /// <summary>
        /// Gets the status of the SRT Server.
        /// </summary>
        /// <value>The SRT server.</value>
        public IServer SRTServer {
            get {
                // The server is cached per instance. A null result is not cached, so each access
                // retries the lookup.
                if (_server == null) {
                    _server = GetServer();
                }
                return _server;
            }
        }

        /// <summary>
        /// Gets the SRT Connection information for the active HTTP Connection.
        /// </summary>
        /// <value>The SRT connection.</value>
        private ConnectionContext SRTConnection {
            get {
                // A null connection is not cached, so the lookup repeats on every access until one
                // is found.
                if (_httpContext == null) {
                    _httpContext = GetActiveConnection();
                }
                return _httpContext;
            }
        }

        /// <summary>
        /// Performs a basic connectivity check.
        /// </summary>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;HI/&gt;<br/>
        /// </returns>
        [WebMethod]
        public XmlDataDocument Test() {
            XmlDataDocument doc = new XmlDataDocument();
            // No server is touched, so this succeeds even when SRTServer would be null.
            doc.InnerXml = "<HI/>";
            return doc;
        }

        /// <summary>
        /// Performs a folder report on the specified path.
        /// </summary>
        /// <param name="session">The session. (required)</param>
        /// <param name="path">The path. (required).</param>
        /// <param name="page">The page, used for paging the result. Specify zero (0) to retrieve all items in a folder.</param>
        /// <param name="count">Items per page. Specify zero (0) to retrieve all items in a folder.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;ListResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result&gt;<br/>
        /// [API XML Result]<br/>
        /// &lt;/result&gt;<br/>
        /// &lt;/ListResponse&gt;<br/>
        /// or<br/>
        /// &lt;ListResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/ListResponse&gt;<br/>
        /// </returns>
        [WebMethod]
        public XmlDataDocument List(string session, string path, int page, int count) {
            ServerAPIResult result = null;
            try {
                // page and count are passed through unchanged; zero for either requests all items,
                // as documented above. Any exception leaves result null and is reported as -1.
                result = SRTServer.CreateFileSystem().List(session, path, page, count);
            }catch { }
            return ProcessAPIResult("List", result);
        }

        /// <summary>
        /// Creates a Folder.<br/>
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="path">The path (required).<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;CreateFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/CreateFolderResponse&gt;<br/>
        /// or <br/>
        /// &lt;CreateFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/CreateFolderResponse&gt;<br/>
        /// </returns>
        [WebMethod]
        public XmlDataDocument CreateFolder(string session, string path) {
            ServerAPIResult result = null;
            try {
                result = SRTServer.CreateFileSystem().CreateFolder(session, path);
            } catch {}
            return ProcessAPIResult("CreateFolder", result);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="path">The path (required).<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;DeleteFileResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/DeleteFileResponse&gt;<br/>
        /// or <br/>
        /// &lt;DeleteFileResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/DeleteFileResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument DeleteFile(string session, string path) {
            // Only a bare error code comes back, so it is wrapped to pass through
            // ProcessAPIResult. On an exception the wrapper is replaced by null, so the response
            // shows -1 instead of the wrapper's default code of 0.
            WebServerAPIResult result = new WebServerAPIResult();
            try {
                result.ErrorCode = SRTServer.CreateFileSystem().DeleteFile(session, path);
            } catch { result = null; }
            return ProcessAPIResult("DeleteFile", result);
        }

        /// <summary>
        /// Deletes the folder.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="path">The path (required).<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;DeleteFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/DeleteFolderResponse&gt;<br/>
        /// or <br/>
        /// &lt;DeleteFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/DeleteFolderResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument DeleteFolder(string session, string path) {
            WebServerAPIResult result = new WebServerAPIResult();
            try {
                result.ErrorCode = SRTServer.CreateFileSystem().DeleteFolder(session, path);
            } catch { result = null; }
            return ProcessAPIResult("DeleteFolder", result);
        }


        /// <summary>
        /// Gets the file or folder properties for the path.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="path">The path (required).<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        ///<param name="properties">Name,  IsFolder, Size, LastModified, Created</param> 
        /// <returns>An xml document set as follows:<br/>
        /// &lt;GetPropertiesResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result&gt;<br/>
        /// [API XML Result]<br/>
        /// &lt;/result&gt;<br/>
        /// &lt;/GetPropertiesResponse&gt;<br />
        /// or <br/>
        /// &lt;GetPropertiesResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/GetPropertiesResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument GetProperties(string session, string path, string properties) {
            ServerAPIResult result = null;
            try {
                result = SRTServer.CreateFileSystem().GetProperties(session, path, properties);
            } catch {}
            return ProcessAPIResult("GetProperties", result);
        }

        /// <summary>
        /// Gets the file permissions for the path.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="path">The path (required).<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        ///<param name="perms">Name,  IsFolder, Size, LastModified, Created</param> 
        /// <returns>An xml document set as follows:<br/>
        /// &lt;GetPermissionsResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result&gt;<br/>
        /// [permissions]<br/>
        /// &lt;/result&gt;<br/>
        /// &lt;/GetPermissionsResponse&gt;<br />
        /// or <br/>
        /// &lt;GetPermissionsResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/GetPermissionsResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument GetPermissions(string session, string path, string perms) {
            WebServerAPIResult result = new WebServerAPIResult();
            try {
                // The incoming perms value is overwritten by the out argument. The permission
                // string becomes the result text only when the code is zero.
                result.ErrorCode = SRTServer.CreateFileSystem().GetPermissions(session, path, out perms);
                result.Result = perms;
            } catch { result = null; }
            return ProcessAPIResult("GetPermissions", result);
        }


        /// <summary>
        /// Logs off this server instance for the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;LogoffResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/LogoffResponse&gt;<br/>
        /// </returns>
        [WebMethod]
        public XmlDataDocument Logoff(string session) {
            WebServerAPIResult result = new WebServerAPIResult();
            try {
                // A failed or throwing logoff is reported through errorCode only; no payload is
                // added.
                result.ErrorCode = SRTServer.CreateFileSystem().Logoff(session);
            } catch { result = null; }
            return ProcessAPIResult("Logoff", result);
        }

        /// <summary>
        /// Renames the file.<br/>
        /// Origpath and Destpath should refer to the same folder in order to be a valid API call.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="origPath">The original path (required).<br/>
        /// <param name="destPath">The target path.<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;RenameFileResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/RenameFileResponse&gt;<br/>
        /// or <br/>
        /// &lt;RenameFileResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/RenameFileResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument RenameFile(string session, string origPath, string destPath) {
            ServerAPIResult result = null;
            try {
                // The rename is attempted for any pair of paths. A failing call still produces a
                // response document, with -1 when it threw.
                result = SRTServer.CreateFileSystem().RenameFile(session, origPath, destPath);
            } catch {}
            return ProcessAPIResult("RenameFile", result);
        }

        /// <summary>
        /// Renames the file or folder.<br/>
        /// Origpath and Destpath should refer to the same folder in order to be a valid API call.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="origPath">The original path (required).<br/>
        /// <param name="destPath">The target path.<br/>
        ///  Note: Use forward slashes (FileSystemUtil.DirectorySeparatorChar) to delimit folders/files to be within the VRoot of the connection.</param>
        /// <returns>An xml document set as follows:<br/>
        /// &lt;RenameFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;[Error Code]&lt;/errorCode&gt;<br/>
        /// &lt;result /&gt;<br/>
        /// &lt;/RenameFolderResponse&gt;<br/>
        /// or <br/>
        /// &lt;RenameFolderResponse&gt;<br/>
        /// &lt;errorCode&gt;-1&lt;/errorCode&gt;<br/>
        /// &lt;/RenameFolderResponse&gt;<br />
        /// </returns>
        [WebMethod]
        public XmlDataDocument RenameFolder(string session, string origPath, string destPath) {
            ServerAPIResult result = null;
            try {
                result = SRTServer.CreateFileSystem().RenameFolder(session, origPath, destPath);
            } catch {}
            return ProcessAPIResult("RenameFolder", result);
        }
    }

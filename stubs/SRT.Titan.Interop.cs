// Stand-in for the Titan server's interop types (SRT.Titan.Interop). The Titan server
// hosts the real site and is not part of this project; only the types and members that
// this project calls are declared here, so that it builds and runs outside Titan.
namespace SRT.Titan.Interop
{
    public interface IServerAPIResult
    {
        int ErrorCode { get; }
        object Result { get; }
    }

    public interface ServerAPIResult : IServerAPIResult
    {
    }

    public interface DataRecord
    {
        string GetColumnName(int idx);
        object this[object Index] { get; }
        int Count { get; }
    }

    public interface DataTable
    {
        int Count { get; }
        DataRecord this[int Index] { get; }
    }

    public interface Params
    {
    }

    public interface IStream
    {
    }

    public interface SRTStream
    {
    }

    public interface FileSystem
    {
        ServerAPIResult GetObject(string Session, string Path);
        ServerAPIResult List(string Session, string Path, int page, int cnt);
        ServerAPIResult Logon(string UserName, string Password, string AuthenticationType);
        ServerAPIResult GetProperties(string Session, string Path, string Properties);
        int Logoff(string Session);
        ServerAPIResult CreateFolder(string Session, string Path);
        int DeleteFile(string Session, string Path);
        int DeleteFolder(string Session, string Path);
        int GetPermissions(string Session, string Path, out string Permissions);
        ServerAPIResult RenameFile(string Session, string OrigPath, string DestPath);
        ServerAPIResult RenameFolder(string Session, string OrigPath, string DestPath);
    }

    public interface IServer
    {
        string GetErrorMessage(int id);
        FileSystem CreateFileSystem();
        void LogException(string s);
    }
}

// Stand-in for the Titan server's hosting types (SRT.Titan.Hosting). Only Titan hands a
// request to the site through an SRTWorkerRequest; under any other ASP.NET host none is
// found, and SRTPage and WebService take the project's own TestServer instead.
using System.Web;
using SRT.Titan.Interop;

namespace SRT.Titan.Hosting
{
    public abstract class ConnectionContext
    {
        public abstract IServer Server { get; }
    }

    public abstract class SRTWorkerRequest : HttpWorkerRequest
    {
        public abstract ConnectionContext Context { get; }
    }
}

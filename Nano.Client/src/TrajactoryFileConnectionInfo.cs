using System.Net;

namespace Nano.Client
{
    /// <summary>
    /// A recorded trajectory file; its packets appear to come from the loopback address, port 0.
    /// </summary>
    public class TrajactoryFileConnectionInfo : SimboxConnectionInfo
    {
        public readonly string FilePath;

        public TrajactoryFileConnectionInfo(string filePath)
            : base(SimboxConnectionType.File, filePath, IPAddress.Loopback, 0)
        {
            this.FilePath = filePath;
        }
    }
}

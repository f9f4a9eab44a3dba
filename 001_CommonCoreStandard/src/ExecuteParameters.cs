using System.Threading;
using Common.CoreStandard.Model;

namespace Common.CoreStandard
{
    /// <summary>
    /// Options of one web service call.
    /// </summary>
    public class ExecuteParameters
    {
        /// <summary>
        /// The server's calculation quota the call counts against.
        /// </summary>
        public string QuotaId { get; set; }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Sends no ticket.
        /// </summary>
        public bool IsAnonymous { get; set; }

        /// <summary>
        /// Used instead of Settings.Url.
        /// </summary>
        public string CustomUrl { get; set; }

        /// <summary>
        /// Attempts made while the server cannot be reached.
        /// </summary>
        public int TryConnectCount { get; set; } = 1;

        public ClientCertificate Certificate { get; set; }
    }
}

/*
 * Passes each outgoing request through UninstallRecHttpHeaderProvider.Apply, then forwards it to
 * the inner handler.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UninstallRec.Network
{
    public class UninstallRecHeaderHandler : DelegatingHandler
    {
        public UninstallRecHeaderHandler()
            : this(new HttpClientHandler())
        {
        }

        /// <summary>
        /// A null inner handler becomes a new HttpClientHandler, so the chain always ends in a
        /// transport.
        /// </summary>
        public UninstallRecHeaderHandler(HttpMessageHandler innerHandler)
            : base(innerHandler ?? new HttpClientHandler())
        {
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            UninstallRecHttpHeaderProvider.Apply(request);
            return base.SendAsync(request, cancellationToken);
        }
    }
}

// A stand-in for the UninstallRec service, an ad and recommendation service that cannot be had
// here. It is not the service: it answers the four endpoints that ServiceApi calls with the JSON
// files of a data folder and prints what each request carried.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ServiceStub
{
    public sealed class ServiceStubServer : IDisposable
    {
        // Matched by the end of the path, so the server answers under any base address.
        private static readonly string[] Endpoints =
        {
            "yg_config/checkUninstallAdAvailable",
            "client/recommend/getBlacklist",
            "client/recommend/getCandidatePlugins",
            "client/recommend/requestPluginRecommendation"
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly TextWriter _log;

        public ServiceStubServer(string baseUrl, string dataFolder, TextWriter log)
        {
            _listener.Prefixes.Add(baseUrl);
            _dataFolder = dataFolder;
            // Written from the listener's thread and read by the caller.
            _log = TextWriter.Synchronized(log);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    // Closing the listener ends the wait with an exception.
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;

            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var path = request.Url.AbsolutePath;
            _log.WriteLine(
                "{0} {1} deviceid={2} package={3} platform={4} version={5} body={6}",
                request.HttpMethod,
                path,
                request.Headers["x-client-deviceid"],
                request.Headers["x-client-package"],
                request.Headers["x-client-platform"],
                request.Headers["x-client-version"],
                body);

            var endpoint = request.HttpMethod == "POST"
                ? Endpoints.FirstOrDefault(x => path.EndsWith("/" + x, StringComparison.OrdinalIgnoreCase))
                : null;
            // Each endpoint's data lies in the file named after its last segment.
            var file = endpoint == null ? null : Path.Combine(_dataFolder, endpoint.Split('/').Last() + ".json");

            using (var response = context.Response)
            {
                if (file == null || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }

                var bytes = Encoding.UTF8.GetBytes(
                    "{\"status\":true,\"code\":\"0\",\"message\":\"ok\",\"data\":" + File.ReadAllText(file) + "}");
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}

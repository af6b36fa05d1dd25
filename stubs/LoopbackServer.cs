// Base of the loopback stand-in servers (Baidu OCR cloud, the vendor's pay server): an
// HttpListener on 127.0.0.1 and a free port that answers every request with JSON.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public int Port { get; }

        protected LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                object answer;
                lock (this)
                {
                    answer = Answer(context.Request.Url, body);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The form-decoded value of a field of a query or form body, or null. (System.Web's
        /// HttpUtility is not used: under Mono it replaces the process's configuration system.)
        /// </summary>
        protected static string Field(string form, string name)
        {
            return form.TrimStart('?').Split('&').Select(v => v.Split(new[] { '=' }, 2)).Where(v => v[0] == name)
                .Select(v => Uri.UnescapeDataString(v.Length > 1 ? v[1].Replace('+', ' ') : "")).FirstOrDefault();
        }

        /// <summary>
        /// The JSON answer (an object to serialise) to a request for url with the given body.
        /// </summary>
        protected abstract object Answer(Uri url, string body);

        public void Dispose()
        {
            listener.Close();
        }
    }
}

/*
 * Runs a small HttpListener server and checks that the app's HttpGet and HttpPost report body,
 * status and id to the runner through SetHttpResult. xUnit creates a new HttpTests for each test,
 * so each test gets its own server on a fresh port, closed again by Dispose. The tests wait for
 * the expected recorded line with Phone.WaitForCall rather than reading Calls at once.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    // a server on 127.0.0.1, on a port it picks: /missing... is not found; a POST is echoed; anything else answers "hello"
    public class WebServer : IDisposable
    {
        private HttpListener m_server = new HttpListener();

        public WebServer()
        {
            Url = "http://127.0.0.1:" + Phone.FreePort() + "/";
            m_server.Prefixes.Add(Url);
            m_server.Start();
            // The accept loop runs on its own task so the constructor returns as soon as the
            // listener is started.
            Task.Run(Serve);
        }

        public string Url { get; private set; }

        private async Task Serve()
        {
            while (m_server.IsListening)
            {
                HttpListenerContext context = await m_server.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "POST" ? body : "hello");
                // Only the status depends on the path; a GET to /missing still sends "hello" as
                // its body.
                context.Response.StatusCode = context.Request.Url.AbsolutePath.StartsWith("/missing") ? 404 : 200;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_server.Close();
        }
    }

    public class HttpTests : IDisposable
    {
        private WebServer m_server = new WebServer();
        private string m_url;

        public HttpTests()
        {
            m_url = m_server.Url;
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void GetAnswersTheBody()
        {
            Phone.Start().HttpGet(m_url + "page", 7);
            Phone.WaitForCall("SetHttpResult(hello, 200, 7)");
        }

        [Fact]
        public void PostAnswersTheEchoedBody()
        {
            Phone.Start().HttpPost(m_url + "post", "ping", 8);
            Phone.WaitForCall("SetHttpResult(ping, 200, 8)");
        }

        [Fact]
        public void NotFoundAnswersItsStatus()
        {
            Phone.Start().HttpGet(m_url + "missing", 9);
            // The server sent "hello" with this 404, so the empty text shows that the app reports
            // no body for a failed request.
            Phone.WaitForCall("SetHttpResult(, 404, 9)");
        }

        [Fact]
        public void RefusedConnectionAnswersNoStatus()
        {
            ICPPInterface app = Phone.Start();
            // Nothing listens on this port, so both requests are refused and must each report
            // status 0 with empty text.
            string closed = "http://127.0.0.1:" + Phone.FreePort() + "/";
            app.HttpGet(closed, 10);
            app.HttpPost(closed, "ping", 11);
            Phone.WaitForCall("SetHttpResult(, 0, 10)");
            Phone.WaitForCall("SetHttpResult(, 0, 11)");
        }
    }
}

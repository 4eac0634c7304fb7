// Stand-in for Microsoft's WebView2 control (package Microsoft.Web.WebView2), which needs the Edge WebView2 runtime,
// a Windows-only browser engine: under Mono the real control fails in EnsureCoreWebView2Async. This one declares only
// the members that the program calls, with the package's signatures, and hands the work to Debian's headless Chromium
// over the DevTools protocol: pages load and scripts run there, and the control paints the page's screenshot.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly SemaphoreSlim exchange = new SemaphoreSlim(1, 1);
        private Process chromium;
        private string profile;
        private ClientWebSocket socket;
        private int lastId;
        private Size viewport;
        private Bitmap picture;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public async Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 != null)
            {
                return;
            }
            profile = Path.Combine(Path.GetTempPath(), "vtb-chromium-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(profile);
            var start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run"
                + " --disable-background-networking --disable-component-update --disable-sync --remote-debugging-port=0"
                + " --user-data-dir=\"" + profile + "\" about:blank")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            chromium = Process.Start(start);
            chromium.OutputDataReceived += delegate { };
            chromium.ErrorDataReceived += delegate { };
            chromium.BeginOutputReadLine();
            chromium.BeginErrorReadLine();
            var portFile = Path.Combine(profile, "DevToolsActivePort");
            string port = null;
            for (var waited = 0; port == null; waited += 100)
            {
                if (chromium.HasExited || waited > 30000)
                {
                    throw new InvalidOperationException("Chromium did not start its DevTools server.");
                }
                await Task.Delay(100).ConfigureAwait(false);
                try
                {
                    port = File.ReadAllLines(portFile).FirstOrDefault(line => line.Length > 0);
                }
                catch (IOException)
                {
                }
            }
            string list;
            using (var client = new WebClient())
            {
                list = await client.DownloadStringTaskAsync("http://127.0.0.1:" + port + "/json/list").ConfigureAwait(false);
            }
            var page = ((object[])json.DeserializeObject(list)).Cast<Dictionary<string, object>>().First(target => (string)target["type"] == "page");
            socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri((string)page["webSocketDebuggerUrl"]), CancellationToken.None).ConfigureAwait(false);
            CoreWebView2 = new CoreWebView2(this);
        }

        /// <summary>
        /// Each call here also recaptures and repaints the page, and waits on the same lock as a
        /// navigation, so a script sent during a load runs only after the document is complete or
        /// the wait gives up; the library's method runs at once in the current document.
        /// </summary>
        public async Task<string> ExecuteScriptAsync(string script)
        {
            await exchange.WaitAsync().ConfigureAwait(false);
            try
            {
                var answer = await CallAsync("Runtime.evaluate", new { expression = script, returnByValue = true, userGesture = true }).ConfigureAwait(false);
                await PaintAsync().ConfigureAwait(false);
                object value;
                var result = (Dictionary<string, object>)answer["result"];
                return answer.ContainsKey("exceptionDetails") || !result.TryGetValue("value", out value) ? "null" : json.Serialize(value);
            }
            finally
            {
                exchange.Release();
            }
        }

        /// <summary>Loads the address, waits until the document is complete and paints it.</summary>
        internal async Task NavigateAsync(string uri)
        {
            await exchange.WaitAsync().ConfigureAwait(false);
            try
            {
                await CallAsync("Page.navigate", new { url = uri }).ConfigureAwait(false);
                for (var tries = 0; tries < 150; tries++)
                {
                    var answer = await CallAsync("Runtime.evaluate", new { expression = "document.readyState", returnByValue = true }).ConfigureAwait(false);
                    if ((string)((Dictionary<string, object>)answer["result"])["value"] == "complete")
                    {
                        break;
                    }
                    await Task.Delay(100).ConfigureAwait(false);
                }
                await PaintAsync().ConfigureAwait(false);
            }
            finally
            {
                exchange.Release();
            }
        }

        /// <summary>
        /// A new screenshot is taken only after a script or a navigation, so between calls the
        /// control shows a still picture and follows a resize only at the next call; the library's
        /// control shows the live page.
        /// </summary>
        private async Task PaintAsync()
        {
            var size = ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }
            if (size != viewport)
            {
                await CallAsync("Emulation.setDeviceMetricsOverride", new { width = size.Width, height = size.Height, deviceScaleFactor = 1, mobile = false }).ConfigureAwait(false);
                viewport = size;
            }
            var shot = await CallAsync("Page.captureScreenshot", new { format = "png" }).ConfigureAwait(false);
            var next = new Bitmap(new MemoryStream(Convert.FromBase64String((string)shot["data"])));
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(() => ShowPicture(next)));
            }
            else
            {
                ShowPicture(next);
            }
        }

        private void ShowPicture(Bitmap next)
        {
            if (picture != null)
            {
                picture.Dispose();
            }
            picture = next;
            Invalidate();
        }

        /// <summary>Sends one DevTools command and reads messages until its answer; events on the way are passed over.</summary>
        private async Task<Dictionary<string, object>> CallAsync(string method, object parameters)
        {
            var id = ++lastId;
            var request = Encoding.UTF8.GetBytes(json.Serialize(new { id, method, @params = parameters }));
            await socket.SendAsync(new ArraySegment<byte>(request), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            var buffer = new byte[65536];
            while (true)
            {
                using (var message = new MemoryStream())
                {
                    WebSocketReceiveResult received;
                    do
                    {
                        received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                        if (received.MessageType == WebSocketMessageType.Close)
                        {
                            throw new InvalidOperationException("Chromium closed the DevTools connection.");
                        }
                        message.Write(buffer, 0, received.Count);
                    }
                    while (!received.EndOfMessage);
                    var answer = (Dictionary<string, object>)json.DeserializeObject(Encoding.UTF8.GetString(message.ToArray()));
                    object answerId;
                    if (!answer.TryGetValue("id", out answerId) || (int)answerId != id)
                    {
                        continue;
                    }
                    object error;
                    if (answer.TryGetValue("error", out error))
                    {
                        throw new InvalidOperationException(method + ": " + ((Dictionary<string, object>)error)["message"]);
                    }
                    return (Dictionary<string, object>)answer["result"];
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            if (picture != null)
            {
                e.Graphics.DrawImageUnscaled(picture, 0, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && chromium != null)
            {
                exchange.Wait(5000);
                if (!chromium.HasExited)
                {
                    chromium.Kill();
                }
                chromium.WaitForExit(5000);
                chromium.Dispose();
                chromium = null;
                try
                {
                    Directory.Delete(profile, true);
                }
                catch (IOException)
                {
                }
            }
            base.Dispose(disposing);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>Stand-in for WebView2's CoreWebView2 (see WebView2.cs of this folder): navigation in headless Chromium.</summary>
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 view;

        internal CoreWebView2(WinForms.WebView2 view)
        {
            this.view = view;
        }

        /// <summary>
        /// Returns at once and leaves any failure of the load unobserved; the library's Navigate
        /// throws for an address that is not a valid absolute URI, while this one hands any string
        /// to Chromium.
        /// </summary>
        public void Navigate(string uri)
        {
            _ = view.NavigateAsync(uri);
        }
    }
}

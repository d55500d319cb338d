/*
 * Makes sure a local web server is answering on port 5185 and then opens its page in a browser
 * window. The probe sends a HEAD request. If it gets no answer, the launcher starts Node running
 * server.js from the application directory with no console window. It then polls the same probe
 * until the server answers or 30 tries pass. Edge is tried first and Chrome second; if neither is
 * found, the URL goes to the default browser.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace PdfStudioLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            int port = 5185;
            string url = "http://127.0.0.1:" + port + "/";

            // 1. Check if server is running
            bool serverAlive = IsServerAlive(url);

            if (!serverAlive)
            {
                // Start server silently
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "node.exe";
                // The port is passed to server.js as its first argument, so the server listens
                // where the probe and the browser look.
                psi.Arguments = "server.js " + port + " --no-open";
                psi.WorkingDirectory = appDir;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // CreateNoWindow only takes effect when UseShellExecute is false; node.exe has no
                // path, so normal process search rules such as PATH must find it.
                psi.UseShellExecute = false;

                try
                {
                    Process.Start(psi);
                }
                catch (Exception)
                {
                    // Ignore, might fail, but we'll try to connect anyway
                }

                // Wait for server to be ready (up to 3 seconds)
                for (int i = 0; i < 30; i++)
                {
                    // Each try waits 100 ms and then probes with a 500 ms timeout, so the wait can
                    // run well past 3 seconds: up to 30 × 600 ms = 18 s.
                    Thread.Sleep(100);
                    if (IsServerAlive(url))
                    {
                        serverAlive = true;
                        break;
                    }
                }
            }

            // 2. Open UI in browser app window mode
            string edgePath86 = @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe";
            string edgePath64 = @"C:\Program Files\Microsoft\Edge\Application\msedge.exe";
            string chromePath64 = @"C:\Program Files\Google\Chrome\Application\chrome.exe";

            string browserPath = null;
            // The first path that exists on disk wins, in the order Edge x86, Edge 64-bit, Chrome
            // 64-bit.
            if (File.Exists(edgePath86))
                browserPath = edgePath86;
            else if (File.Exists(edgePath64))
                browserPath = edgePath64;
            else if (File.Exists(chromePath64))
                browserPath = chromePath64;

            if (browserPath != null)
            {
                ProcessStartInfo browserPsi = new ProcessStartInfo();
                browserPsi.FileName = browserPath;
                // The Chromium --app flag opens the page in its own window without tabs or an
                // address bar.
                browserPsi.Arguments = "--app=http://localhost:" + port + "/";
                browserPsi.UseShellExecute = true;
                Process.Start(browserPsi);
            }
            else
            {
                // Fallback to standard default browser
                ProcessStartInfo fallbackPsi = new ProcessStartInfo();
                fallbackPsi.FileName = "http://localhost:" + port + "/";
                // With UseShellExecute true, a URL given as FileName opens in the system's default
                // handler.
                fallbackPsi.UseShellExecute = true;
                Process.Start(fallbackPsi);
            }
        }

        private static bool IsServerAlive(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds; a timeout raises WebException, which the catch below
                // maps to false.
                request.Timeout = 500;
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws on error statuses and on timeouts: the catch below returns
                    // true for a 404 and false for the rest.
                    return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NotFound;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                return errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotFound;
            }
            catch
            {
                return false;
            }
        }
    }
}

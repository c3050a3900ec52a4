/*
 * Tests UpdateService against a local HTTP server. The constructor binds an HttpListener to a free
 * loopback port, which serves whatever bytes the tests place in _files by request path. Feed
 * publishes a latest.json and points the updater at it through a temporary storage_settings.json
 * that CheckAsync reads. The download test serves a package, then checks the hash handling, the
 * generated apply_update.ps1, the installer log and the progress reports. Dispose closes the
 * listener, which ends the serve loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace QuadaRel.Tests
{
    /// <summary>
    /// Serves the update feed and package from a listener on 127.0.0.1.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Response bodies keyed by URL path such as /latest.json; any path not present gets a 404.
        /// </summary>
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly string _root;
        private readonly UpdateService _updater;

        public UpdateTests()
        {
            // Binding port 0 lets the OS pick a free port. The probe is then stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_root);
            _listener.Start();
            Task.Run(Serve);
            _updater = new UpdateService(new DatabaseService(new AppPaths()));
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                if (_files.TryGetValue(ctx.Request.Url.AbsolutePath, out var body))
                {
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
                ctx.Response.Close();
            }
        }

        private StorageSettings Feed(object latest)
        {
            _files["/latest.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(latest));
            // The caller must dispose the result so the settings file, and with it the feed URL,
            // is gone before the next check.
            return new StorageSettings(JsonConvert.SerializeObject(new { update_feed_url = _root + "latest.json" }));
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public async Task CheckAsync_OffersOnlyANewerCompleteRelease()
        {
            // With no settings file in place, no update is expected.
            Assert.Null(await _updater.CheckAsync());

            using (Feed(new { version = "v99.1", download_url = _root + "u.zip", sha256 = "ab", release_notes = "یادداشت" }))
            {
                var info = await _updater.CheckAsync();
                Assert.Equal(("v99.1", _root + "u.zip", "یادداشت"), (info.Version, info.DownloadUrl, info.ReleaseNotes));
            }
            // A feed version equal to the running one is not offered.
            using (Feed(new { version = UpdateService.CurrentVersion.ToString(), download_url = _root + "u.zip" }))
            {
                Assert.Null(await _updater.CheckAsync());
            }
            // A newer version without a download URL is incomplete and is ignored.
            using (Feed(new { version = "99.1" }))
            {
                Assert.Null(await _updater.CheckAsync());
            }
        }

        [Fact]
        public async Task DownloadAndInstall_VerifiesTheHashBeforeStartingTheInstaller()
        {
            var package = Encoding.UTF8.GetBytes("not really a zip, only bytes to hash");
            _files["/u.zip"] = package;
            var tempDir = Path.Combine(Path.GetTempPath(), "TorratraUpdate");
            // This hash does not match the package bytes, so the first call must fail and leave no
            // update.zip behind.
            var info = new UpdateInfo { Version = "99.1", DownloadUrl = _root + "u.zip", Sha256 = new string('0', 64) };

            var rejected = await _updater.DownloadAndInstallAsync(info);
            Assert.False(rejected.Success);
            Assert.Contains("SHA-256", rejected.Message);
            Assert.False(File.Exists(Path.Combine(tempDir, "update.zip")));

            // The installer host is the stand-in in stubs/, found on PATH as on Windows.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            // Puts the stubs folder first on PATH, so the installer host is looked up there before
            // anywhere else.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Clearing the last run's script and log makes the checks below read only what this
            // call writes.
            File.Delete(Path.Combine(tempDir, "apply_update.ps1"));
            File.Delete(Path.Combine(tempDir, "apply_update.log"));
            using (var sha = SHA256.Create())
            {
                // BitConverter gives dash-separated uppercase hex pairs. The test expects the
                // updater to accept them with colons and a sha256: prefix.
                info.Sha256 = "sha256:" + BitConverter.ToString(sha.ComputeHash(package)).Replace("-", ":");
            }
            var progress = new List<int>();
            // SyncProgress reports on the calling thread. Progress<T> would post callbacks
            // asynchronously, so the last value might not be in the list when the await returns.
            var installed = await _updater.DownloadAndInstallAsync(info, new SyncProgress(p => progress.Add(p.Percent)));

            Assert.True(installed.Success, installed.Message);
            Assert.Contains("robocopy", File.ReadAllText(Path.Combine(tempDir, "apply_update.ps1")));
            // The installer runs detached, so its log line may come a moment later.
            var log = Path.Combine(tempDir, "apply_update.log");
            for (var i = 0; i < 50 && !File.Exists(log); i++) await Task.Delay(100);
            Assert.Contains("-File " + Path.Combine(tempDir, "apply_update.ps1"), File.ReadAllText(log));
            // The final progress report must be 100 percent.
            Assert.Equal(100, progress[progress.Count - 1]);
        }

        private sealed class SyncProgress : IProgress<UpdateProgressInfo>
        {
            private readonly Action<UpdateProgressInfo> _report;

            public SyncProgress(Action<UpdateProgressInfo> report) => _report = report;

            public void Report(UpdateProgressInfo value) => _report(value);
        }
    }
}

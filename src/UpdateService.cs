/*
 * Checks a JSON update feed for a newer application version and, when asked, downloads the
 * package, verifies its SHA-256 against the feed, and hands installation to a generated PowerShell
 * script. CheckAsync reads the feed URL from the database service and returns an UpdateInfo only
 * when the feed's version is strictly newer than the running assembly's, and null on any other
 * outcome. DownloadAndInstallAsync takes that UpdateInfo and streams the zip into a fixed folder
 * under the temp directory, reporting progress at a limited rate. It rejects the zip on a size or
 * hash mismatch, then writes and launches the script. The script waits for this process to end,
 * replaces program files while keeping databases, settings and media, and restarts the executable,
 * so the caller should let the process exit after a successful result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace QuadaRel
{
    /// <summary>
    /// Its only instance state is the database service used to look up the feed URL, so calls share
    /// nothing except the files left in the temp folder.
    /// </summary>
    internal sealed class UpdateService
    {
        private readonly DatabaseService _db;
        /// <summary>
        /// Applies only to the feed request; the package download sets its own 15-minute timeout
        /// because the zip can be large.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(12);

        public UpdateService(DatabaseService db)
        {
            _db = db;
        }

        public static Version CurrentVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns null in every case where no update should be offered: no feed configured,
        /// required fields missing, unparseable or not-newer version, or any exception while
        /// fetching or parsing.
        /// </summary>
        public async Task<UpdateInfo> CheckAsync()
        {
            string feed = _db.GetUpdateFeedUrl();
            // An empty or blank feed URL means update checks are off, and the method returns
            // without any network call.
            if (string.IsNullOrWhiteSpace(feed))
            {
                return null;
            }

            try
            {
                // Bypasses any system proxy for this request, and the handler and client are
                // disposed after the single call.
                using (var handler = new HttpClientHandler { UseProxy = false })
                using (var http = new HttpClient(handler) { Timeout = RequestTimeout })
                {
                    http.DefaultRequestHeaders.UserAgent.ParseAdd("QuadaRel/" + CurrentVersion);
                    // A network error, timeout or non-success status throws here, and the catch
                    // below turns it into null after logging.
                    string raw = await http.GetStringAsync(feed).ConfigureAwait(false);
                    JObject json = JObject.Parse(raw);

                    // Missing string fields become empty strings. Force is true only when the feed
                    // holds a JSON true, and false when the field is absent, null or false.
                    var info = new UpdateInfo
                    {
                        Version = json.Value<string>("version") ?? string.Empty,
                        DownloadUrl = json.Value<string>("download_url") ?? string.Empty,
                        ReleaseNotes = json.Value<string>("release_notes") ?? string.Empty,
                        MinVersion = json.Value<string>("min_version") ?? string.Empty,
                        Sha256 = json.Value<string>("sha256") ?? string.Empty,
                        Force = json.Value<bool?>("force") == true
                    };

                    // Both a version and a download URL are required, since
                    // DownloadAndInstallAsync needs the URL and the comparison below needs the
                    // version.
                    if (string.IsNullOrWhiteSpace(info.Version) || string.IsNullOrWhiteSpace(info.DownloadUrl))
                    {
                        return null;
                    }

                    // NormalizeVersion pads the feed value to four parts, so "v1.2" parses as
                    // 1.2.0.0.
                    if (!Version.TryParse(NormalizeVersion(info.Version), out Version remote))
                    {
                        return null;
                    }

                    if (remote <= CurrentVersion)
                    {
                        return null;
                    }

                    return info;
                }
            }
            catch (Exception ex)
            {
                AppDiagnostics.LogError("UpdateService.CheckAsync failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Every outcome is returned as an UpdateInstallResult rather than thrown. Success means
        /// only that the package passed its checks and the installer script was started; the
        /// install itself happens later, outside this process.
        /// </summary>
        public async Task<UpdateInstallResult> DownloadAndInstallAsync(UpdateInfo info, IProgress<UpdateProgressInfo> progress = null)
        {
            // The fixed folder name means each run reuses the same location, so the zip and the
            // generated script are overwritten every time.
            string tempDir = Path.Combine(Path.GetTempPath(), "TorratraUpdate");
            Directory.CreateDirectory(tempDir);
            string zipPath = Path.Combine(tempDir, "update.zip");

            // Removes a leftover zip from an earlier run. If deletion fails, FileMode.Create below
            // still truncates the file.
            if (File.Exists(zipPath))
            {
                try { File.Delete(zipPath); } catch { }
            }

            try
            {
                var handler = new HttpClientHandler { UseProxy = false };
                using (var http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(15) })
                {
                    using (var resp = await http.GetAsync(info.DownloadUrl, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        resp.EnsureSuccessStatusCode();
                        // When the response has no Content-Length, total is -1. Progress then
                        // switches to indeterminate mode, and the size check after the copy loop
                        // is skipped.
                        long total = resp.Content.Headers.ContentLength ?? -1L;
                        progress?.Report(new UpdateProgressInfo { Percent = 0, Status = "در حال دانلود فایل بروزرسانی...", Indeterminate = total <= 0 });

                        using (var fs = new FileStream(zipPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var src = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            // Copies in 80 KB chunks so the whole package is never held in memory.
                            byte[] buf = new byte[81920];
                            long copied = 0;
                            DateTime lastUiTick = DateTime.UtcNow;
                            int read;
                            while ((read = await src.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false)) > 0)
                            {
                                await fs.WriteAsync(buf, 0, read).ConfigureAwait(false);
                                copied += read;

                                if (progress != null)
                                {
                                    DateTime now = DateTime.UtcNow;
                                    // Reports at most about four times a second, plus once when
                                    // the last expected byte arrives, so the UI is not flooded by
                                    // per-chunk reports.
                                    if ((now - lastUiTick).TotalMilliseconds >= 250 || (total > 0 && copied >= total))
                                    {
                                        // Percent is capped at 99 so that 100 is shown only after
                                        // the hash check. For example, 5,242,880 of 10,485,760
                                        // bytes gives 50, and the final chunk gives 99.
                                        int percent = total > 0 ? (int)Math.Min(99L, (copied * 100L) / total) : 0;
                                        double mb = copied / 1048576.0;
                                        string statusMsg = total > 0 
                                            ? string.Format("در حال دانلود... {0}% ({1:0.0}MB / {2:0.0}MB)", percent, mb, total / 1048576.0)
                                            : string.Format("در حال دانلود... ({0:0.0}MB)", mb);
                                        
                                        progress.Report(new UpdateProgressInfo { Percent = percent, Status = statusMsg, Indeterminate = total <= 0 });
                                        lastUiTick = now;
                                    }
                                }
                            }

                            // A stream that ends early leaves copied below total. The IOException
                            // is caught below and reported as a failed install.
                            if (total > 0 && copied != total)
                            {
                                throw new IOException(string.Format("دانلود ناقص: مورد انتظار {0} بایت بود اما {1} بایت دریافت شد. ارتباط اینترنتی قطع شده است.", total, copied));
                            }
                        }
                    }
                }

                // Runs after the using blocks have closed the file, so the whole written zip is
                // hashed. A missing or malformed sha256 in the feed also fails here, which blocks
                // the install.
                if (!VerifyHash(zipPath, info.Sha256, out string actual, out string expected))
                {
                    AppDiagnostics.LogError("Update SHA-256 mismatch.", new Exception("expected=" + expected + ", actual=" + actual + ", url=" + info.DownloadUrl));
                    // The rejected zip is deleted so it cannot be picked up later. A failed delete
                    // is ignored because FileMode.Create overwrites it next time.
                    try { File.Delete(zipPath); } catch { }
                    return new UpdateInstallResult
                    {
                        Success = false,
                        Message = "فایل بروزرسانی معتبر نیست (عدم تطابق SHA-256). لطفاً latest.json و لینک دانلود را دوباره بررسی کنید."
                    };
                }

                // Reports 100 percent only here, after the package has passed both the size check
                // and the hash check.
                progress?.Report(new UpdateProgressInfo { Percent = 100, Status = "دانلود کامل شد. آماده\u200Cسازی نصب...", Indeterminate = false });

                // Trims the trailing backslash so the folder path, which is later placed inside
                // the script and its quoted robocopy arguments, ends without a separator.
                string appDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('\\');
                string exePath = Path.Combine(appDir, "QuadaRel.exe");
                // The script waits on this process ID before it overwrites any files.
                int pid = Process.GetCurrentProcess().Id;

                string script = BuildPowerShellUpdater(zipPath, appDir, exePath, pid, tempDir);
                string psPath = Path.Combine(tempDir, "apply_update.ps1");
                // Written with a UTF-8 byte order mark because the script contains non-ASCII text,
                // and Windows PowerShell reads script files without a BOM using the system code
                // page.
                File.WriteAllText(psPath, script, new System.Text.UTF8Encoding(true));

                // ExecutionPolicy Bypass lets the generated, unsigned script run. -STA is needed
                // because the script shows a Windows Forms progress window.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -ExecutionPolicy Bypass -STA -WindowStyle Hidden -File \"" + psPath + "\"",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The script is not awaited, and its exit code is never seen here. Failures during
                // the install are only written to its own log and shown in its popup.
                Process.Start(psi);

                return new UpdateInstallResult
                {
                    Success = true,
                    Message = "بروزرسانی با موفقیت دانلود شد و در حال اعمال است."
                };
            }
            catch (Exception ex)
            {
                AppDiagnostics.LogError("UpdateService.DownloadAndInstallAsync failed", ex);
                return new UpdateInstallResult
                {
                    Success = false,
                    Message = "دانلود/نصب بروزرسانی ناموفق بود. جزئیات در لاگ برنامه ثبت شد."
                };
            }
        }

        /// <summary>
        /// Both out values are filled for logging, even on a mismatch. The method returns false
        /// when the expected hash is blank or malformed, when the hashes differ, or when the file
        /// cannot be read.
        /// </summary>
        private static bool VerifyHash(string filePath, string expectedHashHex, out string actualHashHex, out string normalizedExpectedHashHex)
        {
            actualHashHex = string.Empty;
            normalizedExpectedHashHex = NormalizeHash(expectedHashHex);

            try
            {
                using (SHA256 sha = SHA256.Create())
                using (var fs = File.OpenRead(filePath))
                {
                    byte[] hash = sha.ComputeHash(fs);
                    // Produces 64 lowercase hex characters without dashes, the same form
                    // NormalizeHash returns, so an ordinal comparison is enough.
                    actualHashHex = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();

                    // The actual hash is computed before this check so the mismatch log still
                    // shows it when the feed gave no usable hash.
                    if (string.IsNullOrWhiteSpace(normalizedExpectedHashHex))
                    {
                        return false;
                    }

                    return actualHashHex.Equals(normalizedExpectedHashHex, StringComparison.Ordinal);
                }
            }
            catch
            {
                // Any read or hashing error, such as a missing file, counts as a mismatch.
                return false;
            }
        }

        /// <summary>
        /// Returns either 64 lowercase hex characters or an empty string, which VerifyHash treats
        /// as a failed check.
        /// </summary>
        private static string NormalizeHash(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            string cleaned = raw.Trim();
            // The prefix must be removed before filtering, because its characters a, 2, 5 and 6
            // are hex digits and would otherwise add four characters to the result.
            if (cleaned.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase))
            {
                cleaned = cleaned.Substring("sha256:".Length);
            }

            // Keeps only hex digits, so spaces, colons or dashes between byte pairs are dropped. A
            // SHA-256 is 32 bytes, so exactly 64 digits are required, and any other count returns
            // empty.
            char[] hexOnly = cleaned.Where(Uri.IsHexDigit).ToArray();
            if (hexOnly.Length != 64)
            {
                return string.Empty;
            }

            return new string(hexOnly).ToLowerInvariant();
        }

        /// <summary>
        /// Strips leading v or V and whitespace, so "v1.2" and "1.2" are treated the same.
        /// </summary>
        private static string NormalizeVersion(string raw)
        {
            string v = (raw ?? string.Empty).Trim().TrimStart('v', 'V');
            while (v.Count(c => c == '.') < 3)
            {
                v += ".0";
            }

            return v;
        }

        /// <summary>
        /// In the template, doubled braces are literal PowerShell braces and doubled quotes are
        /// single quote characters of the verbatim string. Each path has its single quotes doubled
        /// because it is placed inside a single-quoted PowerShell string. Placeholders 0, 5 and 6
        /// all receive the temp folder, so the log, backup and stage folders sit beside the zip.
        /// </summary>
        private static string BuildPowerShellUpdater(string zipPath, string appDir, string exePath, int pid, string tempDir)
        {
            // The script runs in this order. It waits up to 30 seconds for the old process, then
            // force-stops remaining instances by name. It backs up the app folder without media
            // files and data folders, extracts into a stage folder stamped to the second, and
            // aborts unless that folder holds the executable. It then robocopies the stage onto
            // the app folder, excluding databases, settings and media, and restores top-level
            // protected files from the backup. Finally it writes a success flag and relaunches.
            // Robocopy codes above 7 count as failure; each copy gets six tries with 2 to 7 second
            // waits. Errors are logged and shown in a popup, without a relaunch.
            return string.Format(@"
$ErrorActionPreference = 'Stop'
$logPath = Join-Path '{0}' 'apply_update.log'
$exe = '{1}'
function Log($m) {{ try {{ Add-Content -Path $logPath -Value ((Get-Date).ToString('s') + ' ' + $m) -Encoding UTF8 }} catch {{}} }}

# Load Windows Forms for graphical progress update
try {{
    Add-Type -AssemblyName System.Windows.Forms
    Add-Type -AssemblyName System.Drawing
    [System.Windows.Forms.Application]::EnableVisualStyles()
}} catch {{
    Log 'Failed to load Windows Forms assembly.'
}}

$form = $null
$progressBar = $null
$lblStatus = $null

try {{
    $form = New-Object System.Windows.Forms.Form
    $form.Text = 'بروزرسانی دفتربان'
    $form.Size = New-Object System.Drawing.Size(460, 200)
    $form.StartPosition = 'CenterScreen'
    $form.FormBorderStyle = 'FixedDialog'
    $form.MaximizeBox = $false
    $form.MinimizeBox = $false
    $form.ControlBox = $false
    $form.RightToLeft = 'Yes'
    $form.RightToLeftLayout = $true
    $form.BackColor = [System.Drawing.Color]::FromArgb(237, 242, 248)

    try {{
        if (Test-Path -LiteralPath $exe) {{
            $icon = [System.Drawing.Icon]::ExtractAssociatedIcon($exe)
            $form.Icon = $icon
        }}
    }} catch {{}}

    $headerPanel = New-Object System.Windows.Forms.Panel
    $headerPanel.Size = New-Object System.Drawing.Size(460, 62)
    $headerPanel.Dock = 'Top'
    $headerPanel.BackColor = [System.Drawing.Color]::White

    $lblTitle = New-Object System.Windows.Forms.Label
    $lblTitle.Text = 'در حال نصب نسخه جدید دفتربان'
    $lblTitle.Font = New-Object System.Drawing.Font('Tahoma', 11, [System.Drawing.FontStyle]::Bold)
    $lblTitle.ForeColor = [System.Drawing.Color]::FromArgb(30, 41, 59)
    $lblTitle.Dock = 'Fill'
    $lblTitle.TextAlign = 'MiddleRight'
    $lblTitle.Padding = New-Object System.Windows.Forms.Padding(15, 0, 15, 0)
    $headerPanel.Controls.Add($lblTitle)

    $lblStatus = New-Object System.Windows.Forms.Label
    $lblStatus.Text = 'آماده‌سازی برای شروع نصب...'
    $lblStatus.Font = New-Object System.Drawing.Font('Tahoma', 9)
    $lblStatus.ForeColor = [System.Drawing.Color]::FromArgb(100, 116, 139)
    $lblStatus.Location = New-Object System.Drawing.Point(15, 76)
    $lblStatus.Size = New-Object System.Drawing.Size(415, 22)
    $lblStatus.TextAlign = 'MiddleRight'

    $progressBar = New-Object System.Windows.Forms.ProgressBar
    $progressBar.Location = New-Object System.Drawing.Point(15, 108)
    $progressBar.Size = New-Object System.Drawing.Size(415, 24)
    $progressBar.Minimum = 0
    $progressBar.Maximum = 100
    $progressBar.Value = 0

    $form.Controls.Add($headerPanel)
    $form.Controls.Add($lblStatus)
    $form.Controls.Add($progressBar)

    $form.Show()
    [System.Windows.Forms.Application]::DoEvents()
}} catch {{
    Log ('Failed to create progress form: ' + $_.Exception.Message)
}}

function Set-ProgressUI([int]$percent, [string]$status) {{
    Log ($status + ' (' + $percent + '%)')
    if ($form -and -not $form.IsDisposed) {{
        try {{
            if ($progressBar) {{ $progressBar.Value = $percent }}
            if ($lblStatus) {{ $lblStatus.Text = $status }}
            [System.Windows.Forms.Application]::DoEvents()
        }} catch {{}}
    }}
}}

function Invoke-Robo([string]$src, [string]$dst, [string]$opts) {{
    $cmd = ""robocopy `""$src`"" `""$dst`"" $opts""
    Log ('Run: ' + $cmd)
    cmd.exe /c $cmd | Out-Null
    $rc = $LASTEXITCODE
    if ($rc -gt 7) {{ throw ""robocopy failed with code $rc"" }}
}}

function Invoke-RoboRetry([string]$src, [string]$dst, [string]$opts, [int]$maxTry = 6) {{
    $lastErr = ''
    for ($i = 1; $i -le $maxTry; $i++) {{
        try {{
            Invoke-Robo $src $dst $opts
            return
        }}
        catch {{
            $lastErr = $_.Exception.Message
            Log (""robocopy attempt $i failed: "" + $lastErr)
            try {{
                Get-Process -Name 'QuadaRel' -ErrorAction SilentlyContinue | Stop-Process -Force -ErrorAction SilentlyContinue
            }} catch {{}}
            Start-Sleep -Seconds ([Math]::Min(10, $i + 1))
        }}
    }}
    throw ""robocopy failed after retries: $lastErr""
}}

try {{
    Log 'Update started.'
    Set-ProgressUI 5 'در حال بستن نرم‌افزار قدیمی...'
    try {{ Wait-Process -Id {2} -Timeout 30 -ErrorAction SilentlyContinue }} catch {{}}
    Start-Sleep -Seconds 1

    # Double check if any instance is still running
    try {{
        Get-Process -Name 'QuadaRel' -ErrorAction SilentlyContinue | Stop-Process -Force -ErrorAction SilentlyContinue
    }} catch {{}}

    $appDir = '{3}'
    $zip = '{4}'
    $okFlag = Join-Path $appDir 'update_success.flag'

    $protected = @('db.sqlite3','storage_settings.json','pdf_folder_settings.json','recording_form_prefs.json','vpn_settings.json','processed_files.txt','service_heartbeat.json')
    $stamp = Get-Date -Format 'yyyyMMdd_HHmmss'
    $backupDir = Join-Path '{5}' ('backup_' + $stamp)
    $stageDir = Join-Path '{6}' ('stage_' + $stamp)
    New-Item -ItemType Directory -Path $backupDir -Force | Out-Null
    New-Item -ItemType Directory -Path $stageDir -Force | Out-Null

    Set-ProgressUI 20 'در حال پشتیبان‌گیری سریع از تنظیمات و دیتابیس...'
    # پشتیبان‌گیری فوق‌سریع و سبک فقط از دیتابیس و تنظیمات (بدون کپی فایل‌های گیگابایتی ویدیو و صدا)
    $fastBackupExclude = '/XF *.mp4 *.webm *.wav *.mp3 *.avi *.mkv *.ve /XD db media recordings videos archive archives storage records recording recorded'
    Invoke-RoboRetry $appDir $backupDir ""/E /R:1 /W:1 /NFL /NDL /NJH /NJS /NP $fastBackupExclude""

    Set-ProgressUI 45 'در حال استخراج بسته‌ بروزرسانی...'
    Add-Type -AssemblyName System.IO.Compression.FileSystem
    [System.IO.Compression.ZipFile]::ExtractToDirectory($zip, $stageDir)
    $newExe = Join-Path $stageDir 'QuadaRel.exe'
    if (-not (Test-Path -LiteralPath $newExe)) {{
        throw 'Staged update does not contain QuadaRel.exe'
    }}

    Set-ProgressUI 70 'در حال کپی و جایگزینی فایل‌های نسخه جدید...'
    # استثنا کردن کامل دیتابیس‌ها، تنظیمات کاربر، ویدیوها، آرشیوهای صدا و تصویر و کلیپ‌ها از جایگزینی
    $excludeOpts = '/XF *.sqlite3 *.sqlite *.db storage_settings.json pdf_folder_settings.json recording_form_prefs.json vpn_settings.json processed_files.txt service_heartbeat.json *.mp4 *.webm *.wav *.mp3 *.avi *.mkv *.ve /XD db media recordings videos archive archives storage records recording recorded'
    Invoke-RoboRetry $stageDir $appDir ""/E /R:1 /W:1 /NFL /NDL /NJH /NJS /NP $excludeOpts""

    Set-ProgressUI 90 'در حال بازگردانی و چک نهایی دیتابیس و تنظیمات...'
    # بازگردانی سریع فایل‌های sqlite دیتابیس و فایل‌های تنظیمات محافظت‌شده در صورت نیاز
    Get-ChildItem -Path $backupDir -File | Where-Object {{ $_.Extension -in @('.sqlite3','.sqlite','.db','.flag') -or $protected -contains $_.Name }} | ForEach-Object {{
        $dst = Join-Path $appDir $_.Name
        try {{ Copy-Item -LiteralPath $_.FullName -Destination $dst -Force; Log ('Restored file ' + $_.Name) }} catch {{ Log ('Restore failed for ' + $_.Name + ': ' + $_.Exception.Message) }}
    }}

    Set-ProgressUI 100 'بروزرسانی کامل شد. در حال راه‌اندازی نسخه جدید...'
    try {{ Set-Content -LiteralPath $okFlag -Value ((Get-Date).ToString('s')) -Encoding UTF8 }} catch {{}}
    Start-Sleep -Seconds 1
    if ($form -and -not $form.IsDisposed) {{
        try {{ $form.Close() }} catch {{}}
    }}
    Start-Process -FilePath $exe -WorkingDirectory $appDir
    Log 'Update completed.'
    try {{ Remove-Item -LiteralPath $zip -Force }} catch {{}}
    try {{ Remove-Item -LiteralPath $stageDir -Recurse -Force }} catch {{}}
}}
catch {{
    Log ('Update FAILED: ' + $_.Exception.Message)
    if ($form -and -not $form.IsDisposed) {{
        try {{ $form.Close() }} catch {{}}
    }}
    try {{
        $errPopup = New-Object -ComObject WScript.Shell
        $errPopup.Popup('بروزرسانی ناموفق بود. لاگ: ' + $logPath, 0, 'خطای آپدیت', 16) | Out-Null
    }} catch {{}}
}}
", tempDir.Replace("'", "''"), exePath.Replace("'", "''"), pid, appDir.Replace("'", "''"), zipPath.Replace("'", "''"), tempDir.Replace("'", "''"), tempDir.Replace("'", "''"));
        }
    }
}

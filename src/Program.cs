/*
 * Starts the WinForms application: registers three global exception hooks that log through
 * AppDiagnostics, then either runs a tray context when "--service" is passed or runs startup
 * checks, builds the database and auth services, shows any pending update notice and runs the main
 * form. The hooks are registered before anything else so that failures during startup are also
 * logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuadaRel
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                // ExceptionObject is not always an Exception, so ex can be null here.
                var ex = e.ExceptionObject as Exception;
                AppDiagnostics.LogError("Unhandled AppDomain exception.", ex);
            };

            // Logs the exception and shows an error box for exceptions on the UI thread.
            Application.ThreadException += (_, e) =>
            {
                AppDiagnostics.LogError("Unhandled UI thread exception.", e.Exception);
                MessageBox.Show(
                    "خطای پیش‌بینی‌نشده رخ داد. جزئیات در لاگ برنامه ثبت شد.",
                    "خطا",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            };

            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                AppDiagnostics.LogError("Unobserved task exception.", e.Exception);
                // Marks the task exception as handled after logging it.
                e.SetObserved();
            };

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The flag may appear anywhere in args and is matched case-insensitively; service
                // mode skips the health check, the update notice and the main form.
                var isService = args.Any(x => string.Equals(x, "--service", StringComparison.OrdinalIgnoreCase));
                if (isService)
                {
                    Application.Run(new TrayServiceContext());
                    return;
                }

                var paths = new AppPaths();
                var startupErrors = StartupHealthCheck.Validate(paths);
                // Check results are only warnings: they are logged and shown, and startup
                // continues.
                if (startupErrors.Count > 0)
                {
                    // The first "- " is added in the message box text, so errors ["a","b"] appear
                    // as "- a" and "- b" on separate lines.
                    var message = string.Join(Environment.NewLine + "- ", startupErrors);
                    AppDiagnostics.LogInfo("Startup warnings: " + string.Join(" | ", startupErrors));
                    MessageBox.Show(
                        "برخی پیش‌نیازها نیاز به بررسی دارند:" + Environment.NewLine + "- " + message,
                        "هشدار شروع برنامه",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

                var databaseService = new DatabaseService(paths);
                var authService = new AuthService(databaseService);
                ShowUpdateSuccessIfAny();
                Application.Run(new frm_main(authService, databaseService));
            }
            catch (Exception ex)
            {
                AppDiagnostics.LogError("Fatal startup error.", ex);
                MessageBox.Show(
                    "شروع برنامه ناموفق بود. جزئیات در لاگ برنامه ثبت شد.",
                    "خطای شروع",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private static void ShowUpdateSuccessIfAny()
        {
            try
            {
                // The flag file in the application folder is deleted before the message is shown,
                // so the notice appears once; a failed delete is ignored, and the notice can then
                // show again on the next launch.
                var flag = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update_success.flag");
                if (!File.Exists(flag)) return;
                try { File.Delete(flag); } catch { }
                MessageBox.Show(
                    "بروزرسانی با موفقیت انجام شد و نسخه جدید اجرا شده است.",
                    "بروزرسانی موفق",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                AppDiagnostics.LogError("ShowUpdateSuccessIfAny failed.", ex);
            }
        }
    }
}

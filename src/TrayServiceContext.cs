using System.Drawing;
using System.Windows.Forms;

namespace QuadaRel
{
    /// <summary>
    /// Service mode: only a tray icon whose menu ends the process. No window opens and no
    /// database is touched.
    /// </summary>
    internal sealed class TrayServiceContext : ApplicationContext
    {
        private readonly NotifyIcon _trayIcon;

        public TrayServiceContext()
        {
            var menu = new ContextMenuStrip { RightToLeft = RightToLeft.Yes };
            menu.Items.Add("خروج از سرویس", null, (_, _) => ExitThread());

            _trayIcon = new NotifyIcon
            {
                Icon = AppBranding.GetAppIcon() ?? SystemIcons.Application,
                Text = "سرویس دفترخانه",
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        /// <summary>
        /// The icon is hidden before the message loop ends, so it does not linger in the tray.
        /// </summary>
        protected override void ExitThreadCore()
        {
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            base.ExitThreadCore();
        }
    }
}

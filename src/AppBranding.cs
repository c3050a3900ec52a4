/*
 * Loads app-icon.png from the application base directory and converts it to a Windows icon once.
 * ApplyFormIcon then hands that same cached Icon to every form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuadaRel
{
    internal static class AppBranding
    {
        /// <summary>
        /// Set only after a successful load. A missing or unreadable file leaves it null, so the
        /// next call tries the file again.
        /// </summary>
        private static Icon _cachedIcon;

        public static Icon GetAppIcon()
        {
            if (_cachedIcon != null)
            {
                return _cachedIcon;
            }

            try
            {
                var iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app-icon.png");
                if (!File.Exists(iconPath))
                {
                    return null;
                }

                using (var png = new Bitmap(iconPath))
                {
                    // The handle from GetHicon is released by DestroyIcon in the finally block,
                    // whether cloning succeeds or throws.
                    var handle = png.GetHicon();
                    try
                    {
                        using (var nativeIcon = Icon.FromHandle(handle))
                        {
                            _cachedIcon = (Icon)nativeIcon.Clone();
                            return _cachedIcon;
                        }
                    }
                    finally
                    {
                        DestroyIcon(handle);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Leaves the form's existing icon in place when no icon could be loaded.
        /// </summary>
        public static void ApplyFormIcon(Form form)
        {
            var icon = GetAppIcon();
            if (icon != null)
            {
                form.Icon = icon;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}

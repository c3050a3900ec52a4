/*
 * Holds the shared color palette and the Tahoma font helpers that the forms use for backgrounds,
 * grid headers, buttons and text.
 */
using System.Drawing;

namespace QuadaRel
{
    internal static class AppUiTheme
    {
        public static readonly Color Surface = Color.FromArgb(237, 242, 248);
        public static readonly Color Card = Color.White;
        public static readonly Color Primary = Color.FromArgb(37, 99, 235);
        public static readonly Color PrimaryDark = Color.FromArgb(30, 64, 175);
        public static readonly Color Accent = Color.FromArgb(8, 145, 178);
        public static readonly Color Success = Color.FromArgb(22, 163, 74);
        public static readonly Color SuccessRow = Color.FromArgb(220, 252, 231);
        public static readonly Color SuccessRowSelected = Color.FromArgb(187, 247, 208);
        public static readonly Color Warning = Color.FromArgb(234, 88, 12);
        public static readonly Color Danger = Color.FromArgb(220, 38, 38);
        public static readonly Color TextPrimary = Color.FromArgb(30, 41, 59);
        public static readonly Color TextSecondary = Color.FromArgb(100, 116, 139);
        /// <summary>
        /// Same RGB value as TextPrimary, so grid headers take the dark text color as their
        /// background. The picker pairs it with white header text.
        /// </summary>
        public static readonly Color GridHeader = Color.FromArgb(30, 41, 59);
        public static readonly Color TabBar = Color.FromArgb(226, 232, 240);
        public static readonly Color TabSelected = Color.White;
        public static readonly Color StatusBarBg = Color.FromArgb(248, 250, 252);
        public static readonly Color BorderSubtle = Color.FromArgb(203, 213, 225);
        /// <summary>
        /// Same value as BorderSubtle.
        /// </summary>
        public static readonly Color Splitter = Color.FromArgb(203, 213, 225);

        /// <summary>
        /// Each call builds a new Font sized in points; for example, UiFont(9.5f) gives 9.5-point
        /// regular Tahoma. Nothing here caches or disposes the returned instance.
        /// </summary>
        public static Font UiFont(float size = 10f, FontStyle style = FontStyle.Regular)
        {
            return new Font("Tahoma", size, style, GraphicsUnit.Point);
        }

        /// <summary>
        /// Shorthand for UiFont(size, FontStyle.Bold).
        /// </summary>
        public static Font UiFontBold(float size = 10f)
        {
            return new Font("Tahoma", size, FontStyle.Bold, GraphicsUnit.Point);
        }
    }
}

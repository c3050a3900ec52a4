/*
 * Writes a letter to disk as a PNG by rendering it with LetterPrintEngine at a fixed pixel size
 * chosen from the paper size, then saving the bitmap to outputPath. Any failure is shown to the
 * user in a message box and reported as false instead of an exception.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuadaRel.Correspondence.Models;

namespace QuadaRel.Correspondence.Services
{
    /// <summary>
    /// موتور خروجی تصویری نامه
    /// </summary>
    public class PdfExportEngine
    {
        /// <summary>
        /// ذخیره خروجی رندر بیت‌مپ و تصویر PNG روی فایل سیستم
        /// </summary>
        public static bool ExportToImage(CorrespondenceLetter letter, OfficeProfile office, string outputPath, string paperSize = "A5")
        {
            try
            {
                LetterPrintEngine engine = new LetterPrintEngine(letter, office, paperSize);
                // A null paperSize gets the 1600 by 2260 size here, while the engine lays it out
                // as A5.
                int width = string.Equals(paperSize, "A5", StringComparison.OrdinalIgnoreCase) ? 1200 : 1600;
                int height = string.Equals(paperSize, "A5", StringComparison.OrdinalIgnoreCase) ? 1700 : 2260;

                using (Bitmap bmp = engine.RenderToBitmap(width, height))
                {
                    bmp.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در خروجی تصویر:\n" + ex.Message, "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}

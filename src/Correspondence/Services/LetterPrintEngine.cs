/*
 * Draws one formal letter page from a letter and an office profile with GDI+, either for a printer
 * through a PrintDocument or onto an in-memory bitmap, and both paths end in RenderPage.
 * RenderPage stacks the titles, recipient, subject, reference and body with a running
 * y-coordinate, while the number/date box, signature block, authenticity box and footer sit at
 * fixed offsets from the top or bottom of the bounds. The paper size fixed at construction selects
 * the page dimensions and the A5 or A4 fonts and padding. Every drawing object is created and
 * disposed within one RenderPage call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using QuadaRel.Correspondence.Models;

namespace QuadaRel.Correspondence.Services
{
    /// <summary>
    /// موتور پرینت و رندر نامه در اندازه‌های A4/A5
    /// </summary>
    public class LetterPrintEngine
    {
        private readonly CorrespondenceLetter _letter;
        /// <summary>
        /// Never null after construction, since a missing profile is replaced with one holding the
        /// default placeholder values.
        /// </summary>
        private readonly OfficeProfile _office;
        private readonly string _paperSize; // "A4" or "A5"

        /// <summary>
        /// A null paperSize falls back to "A5".
        /// </summary>
        public LetterPrintEngine(CorrespondenceLetter letter, OfficeProfile office, string paperSize = "A5")
        {
            _letter = letter ?? throw new ArgumentNullException(nameof(letter));
            _office = office ?? new OfficeProfile();
            // Only "A5" (any case) selects A5 paper, and any other value gives A4. The name is kept
            // upper-case, since RenderPage picks its smaller A5 fonts and padding only for "A5".
            _paperSize = (paperSize ?? "A5").ToUpperInvariant();
        }

        /// <summary>
        /// تولید سند پرینت و تنظیمات صفحه چاپ
        /// </summary>
        public PrintDocument CreatePrintDocument()
        {
            PrintDocument doc = new PrintDocument();
            // Slashes in the letter number become hyphens in the job name, so "1403/101" yields
            // "Letter_1403-101"; LetterNumber must be non-null here, or Replace throws.
            doc.DocumentName = "Letter_" + _letter.LetterNumber.Replace('/', '-');
            // Margins are in hundredths of an inch, a quarter inch per side, and the PrintPage
            // handler passes the area inside them to RenderPage as its bounds.
            doc.DefaultPageSettings.Margins = new Margins(25, 25, 25, 25);
            
            if (_paperSize.Equals("A5", StringComparison.OrdinalIgnoreCase))
            {
                // A5 size in 1/100 inch: 148mm x 210mm => approx 5.83 x 8.27 inches => 583 x 827
                doc.DefaultPageSettings.PaperSize = new PaperSize("A5", 583, 827);
            }
            else
            {
                // A4 size: 210mm x 297mm => approx 8.27 x 11.69 inches => 827 x 1169
                doc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            }

            // The handler never sets HasMorePages, so each print job has exactly one page and body
            // text that does not fit is not continued.
            doc.PrintPage += (s, e) =>
            {
                RenderPage(e.Graphics, e.MarginBounds, _paperSize);
            };

            return doc;
        }

        /// <summary>
        /// تولید تصویر بیت‌مپ نامه برای پیش‌نمایش و ذخیره تصویر
        /// </summary>
        public Bitmap RenderToBitmap(int width = 800, int height = 1130)
        {
            // The bitmap is returned undisposed, so the caller owns it; ExportToImage wraps it in
            // a using block.
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // Clearing first leaves the 20-unit border outside the bounds white; with the
                // default 800 by 1130 size, RenderPage gets a 760 by 1090 area starting at (20,
                // 20), measured in pixels.
                RenderPage(g, new Rectangle(20, 20, width - 40, height - 40), _paperSize);
            }
            return bmp;
        }

        /// <summary>
        /// رسم جزئیات نگارشی نامه رسمی دفترخانه
        /// </summary>
        public void RenderPage(Graphics g, Rectangle bounds, string paperSize)
        {
            // These settings stay on the caller's Graphics after the method returns.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // بوم سفید نگارشی
            using (SolidBrush whiteBrush = new SolidBrush(Color.White))
            {
                g.FillRectangle(whiteBrush, bounds);

                // Font and padding choices compare paperSize with "A5" exactly and
                // case-sensitively; the engine's own calls pass the upper-cased field, but a
                // direct caller passing "a5" gets the A4 sizes.
                using (Font fontTitle = new Font("Tahoma", paperSize == "A5" ? 11f : 13f, FontStyle.Bold))
                using (Font fontOffice = new Font("Tahoma", paperSize == "A5" ? 9f : 10f, FontStyle.Bold))
                using (Font fontSmall = new Font("Tahoma", paperSize == "A5" ? 8.5f : 9.5f, FontStyle.Regular))
                using (Font fontBody = new Font("Tahoma", paperSize == "A5" ? 10f : 11f, FontStyle.Regular))
                using (Font fontBold = new Font("Tahoma", paperSize == "A5" ? 10f : 11f, FontStyle.Bold))
                using (Font fontTiny = new Font("Tahoma", paperSize == "A5" ? 7.5f : 8.5f, FontStyle.Regular))
                using (SolidBrush darkBrush = new SolidBrush(Color.FromArgb(30, 41, 59)))
                using (Pen linePen = new Pen(Color.FromArgb(148, 163, 184), 1.2f))
                using (StringFormat strCenter = new StringFormat { FormatFlags = StringFormatFlags.DirectionRightToLeft, Alignment = StringAlignment.Center })
                using (StringFormat strLeftFlow = new StringFormat { FormatFlags = StringFormatFlags.DirectionRightToLeft, Alignment = StringAlignment.Near })
                {
                    int padding = paperSize == "A5" ? 25 : 40;
                    int yPos = bounds.Top + padding;
                    int pageRight = bounds.Right - padding;
                    int pageLeft = bounds.Left + padding;
                    // For an A5 print, the 583-wide page minus two 25-unit margins gives 533-wide
                    // bounds, so blockWidth is 533 - 2 × 25 = 483 between pageLeft and pageRight.
                    int blockWidth = bounds.Width - (padding * 2);

                    // ۱. هدر و کلیشه رسمی
                    // خط تزئینی آبی بالای کلیشه
                    using (Pen decorPen = new Pen(Color.FromArgb(37, 99, 235), 3f))
                    {
                        // The blue rule marks the top of the content area, and the first title
                        // starts 10 units below it.
                        g.DrawLine(decorPen, pageLeft, yPos, pageRight, yPos);
                    }
                    yPos += 10;

                    // عناوین سربرگ
                    string title1 = "بسمه تعالی";
                    string title2 = "قوه قضائیه - سازمان ثبت اسناد و املاک کشور";
                    string title3 = $"{_office.OfficeTitle} {_office.OfficeNumber} {_office.City}";

                    // Each title advances yPos by slightly more than its rectangle's height,
                    // except the third, whose 24-unit height is covered by the 35-unit step taken
                    // after the info box.
                    g.DrawString(title1, fontOffice, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 20), strCenter);
                    yPos += 22;
                    g.DrawString(title2, fontSmall, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 18), strCenter);
                    yPos += 18;
                    g.DrawString(title3, fontTitle, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 24), strCenter);

                    // ۲. جعبه اطلاعات شماره و تاریخ در گوشه
                    int infoBoxW = paperSize == "A5" ? 140 : 180;
                    int infoBoxH = 65;
                    // The box is anchored to the top of the content area at the left edge, not to
                    // yPos, so it sits beside the centered titles, spanning 10 to 75 below the
                    // rule while the third title ends at 74.
                    Rectangle infoBox = new Rectangle(pageLeft, bounds.Top + padding + 10, infoBoxW, infoBoxH);
                    g.DrawRectangle(linePen, infoBox);

                    // The fill is drawn after the border and inset by one unit, so it covers the
                    // interior without painting over the border lines.
                    using (SolidBrush boxFill = new SolidBrush(Color.FromArgb(248, 250, 252)))
                        g.FillRectangle(boxFill, new Rectangle(infoBox.X + 1, infoBox.Y + 1, infoBox.Width - 1, infoBox.Height - 1));

                    int boxTextY = infoBox.Y + 6;
                    // strLeftFlow pairs right-to-left direction with Near alignment, which places
                    // each line against the right edge of its rectangle.
                    g.DrawString("شماره: " + _letter.LetterNumber, fontSmall, darkBrush, new RectangleF(infoBox.X + 5, boxTextY, infoBoxW - 10, 16), strLeftFlow);
                    boxTextY += 18;
                    g.DrawString("تاریخ: " + _letter.LetterDate, fontSmall, darkBrush, new RectangleF(infoBox.X + 5, boxTextY, infoBoxW - 10, 16), strLeftFlow);
                    boxTextY += 18;
                    // Zero or a negative count both print "ندارد"; a positive count such as 3
                    // prints as "3 برگ".
                    string attStr = _letter.AttachmentCount > 0 ? $"{_letter.AttachmentCount} برگ" : "ندارد";
                    g.DrawString("پیوست: " + attStr, fontSmall, darkBrush, new RectangleF(infoBox.X + 5, boxTextY, infoBoxW - 10, 16), strLeftFlow);

                    // yPos still points at the top of the third title here; 35 clears its 24-unit
                    // line plus an 11-unit gap before the separator.
                    yPos += 35;

                    // ۳. خط جداکننده
                    using (Pen hairPen = new Pen(Color.FromArgb(203, 213, 225), 1f))
                    {
                        g.DrawLine(hairPen, pageLeft, yPos, pageRight, yPos);
                    }
                    yPos += 20;

                    // ۴. مشخصات گیرنده
                    if (!string.IsNullOrWhiteSpace(_letter.RecipientOrg))
                    {
                        string toLine = "به: " + _letter.RecipientOrg;
                        if (!string.IsNullOrWhiteSpace(_letter.RecipientDept)) toLine += " - " + _letter.RecipientDept;
                        if (!string.IsNullOrWhiteSpace(_letter.RecipientPerson)) toLine += " (" + _letter.RecipientPerson + ")";

                        g.DrawString(toLine, fontOffice, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 22), strLeftFlow);
                        yPos += 24;
                    }

                    // ۵. موضوع نامه
                    if (!string.IsNullOrWhiteSpace(_letter.Subject))
                    {
                        g.DrawString("موضوع: " + _letter.Subject, fontBold, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 22), strLeftFlow);
                        yPos += 26;
                    }

                    // ۶. شماره و تاریخ پیرو
                    if (!string.IsNullOrWhiteSpace(_letter.ReferenceNumber))
                    {
                        // Only ReferenceNumber decides whether this line appears; ReferenceDate is
                        // inserted as it is, even when empty.
                        string refText = $"عطف / پیرو: نامه شماره {_letter.ReferenceNumber} مورخ {_letter.ReferenceDate}";
                        g.DrawString(refText, fontSmall, darkBrush, new RectangleF(pageLeft, yPos, blockWidth, 20), strLeftFlow);
                        yPos += 22;
                    }

                    yPos += 10;

                    // ۷. متن اصلی نامه
                    string bodyText = _letter.Body;
                    // Blank or whitespace-only body text is replaced with a fixed notice, so the
                    // body area never prints empty.
                    if (string.IsNullOrWhiteSpace(bodyText))
                    {
                        bodyText = "متن نامه وارد نشده است.";
                    }

                    // رزرو فضای پایان نامه برای امضا و کلیشه
                    int signatureBlockH = padding + 115;
                    // The units reserved here keep the body above the signature, which starts at
                    // Bottom - padding - 110, 5 below the body's end on either paper size.
                    int availH = bounds.Bottom - yPos - signatureBlockH;
                    // Math.Max keeps the body at least 100 units tall, so when availH falls below
                    // 100 the body rectangle reaches into the signature area.
                    RectangleF bodyRect = new RectangleF(pageLeft, yPos, blockWidth, Math.Max(100, availH));
                    // DrawString wraps the body within the rectangle's width and does not draw
                    // lines that fall below its height.
                    g.DrawString(bodyText, fontBody, darkBrush, bodyRect, strLeftFlow);

                    // ۸. فضای امضا و کد اصالت در انتهای صفحه
                    int sigY = bounds.Bottom - padding - 110;

                    // مشخصات امضاکننده (سردفتر)
                    int sigBlockW = 200;
                    // The signature block is 200 units wide on both paper sizes and sits 20 units
                    // in from the left content edge, with its three centered lines at 0, 22 and 44
                    // below sigY.
                    RectangleF sigRect = new RectangleF(pageLeft + 20, sigY, sigBlockW, 70);
                    g.DrawString("با احترام", fontOffice, darkBrush, new RectangleF(sigRect.X, sigRect.Y, sigBlockW, 20), strCenter);
                    g.DrawString($"سردفتر اسناد رسمی شماره {_office.OfficeNumber}", fontOffice, darkBrush, new RectangleF(sigRect.X, sigRect.Y + 22, sigBlockW, 20), strCenter);
                    g.DrawString(_office.NotaryName, fontTitle, darkBrush, new RectangleF(sigRect.X, sigRect.Y + 44, sigBlockW, 24), strCenter);

                    // کادر کد اصالت
                    int captBoxSize = 65;
                    // The authenticity box sits on the right, 10 units in from pageRight and 5
                    // below sigY; its caption starts 18 down inside the 65-unit square.
                    Rectangle captBox = new Rectangle(pageRight - captBoxSize - 10, sigY + 5, captBoxSize, captBoxSize);
                    g.DrawRectangle(linePen, captBox);
                    using (SolidBrush captFill = new SolidBrush(Color.FromArgb(241, 245, 249)))
                        g.FillRectangle(captFill, new Rectangle(captBox.X + 1, captBox.Y + 1, captBox.Width - 1, captBox.Height - 1));

                    g.DrawString("کد اصالت\nنامه رسمی", fontTiny, darkBrush, new RectangleF(captBox.X, captBox.Y + 18, captBoxSize, 30), strCenter);

                    // ۹. پاورقی و آدرس دفترخانه
                    int footerY = bounds.Bottom - padding - 25;
                    using (Pen footPen = new Pen(Color.FromArgb(203, 213, 225), 1f))
                    {
                        g.DrawLine(footPen, pageLeft, footerY, pageRight, footerY);
                    }
                    footerY += 5;
                    string footerText = $"آدرس: {_office.Address} | تلفن: {_office.Phone} | کدپستی: {_office.PostalCode} | وب\u200Cسایت: {_office.Website}";
                    g.DrawString(footerText, fontTiny, darkBrush, new RectangleF(pageLeft, footerY, blockWidth, 18), strCenter);
                }
            }
        }
    }
}

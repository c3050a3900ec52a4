/*
 * Builds a plain-text diagnostic dump of a PDF with PdfPig: the page count, then for up to the
 * first three pages the page's raw text followed by a space-joined list of words rebuilt from its
 * letters. Failures are written into the returned text rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

using UglyToad.PdfPig.Util;

namespace QuadaRel
{
    internal static class PdfDiagnosticTool
    {
        /// <summary>
        /// Returns a message instead of throwing when the file is missing or when opening or
        /// reading it fails.
        /// </summary>
        public static string DumpPdf(string pdfPath)
        {
            if (!File.Exists(pdfPath)) return "PDF not found: " + pdfPath;
            try
            {
                using (var doc = PdfDocument.Open(pdfPath))
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Pages: " + doc.NumberOfPages);
                    // PdfPig page numbers start at 1, and the loop stops at three pages, so a
                    // 10-page file dumps pages 1 to 3 and a 2-page file dumps both.
                    for (int p = 1; p <= Math.Min(3, doc.NumberOfPages); p++)
                    {
                        Page page = doc.GetPage(p);
                        sb.AppendLine($"--- Page {p} (raw) ---");
                        sb.AppendLine(page.Text);

                        // Also extract words from letters if available
                        try
                        {
                            // This inner try covers one page only, so a word-extraction failure
                            // adds a line for that page and the loop continues with the next page.
                            var letters = page.Letters;
                            if (letters != null)
                            {
                                var words = DefaultWordExtractor.Instance.GetWords(letters);
                                sb.AppendLine($"--- Page {p} (words) ---");
                                sb.AppendLine(string.Join(" ", words.Select(w => w.Text)));
                            }
                        }
                        catch (Exception ex) { sb.AppendLine("Word extraction failed: " + ex.Message); }
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                // Unlike the per-page message, ToString includes the exception type and stack
                // trace.
                return "DumpPdf error: " + ex.ToString();
            }
        }
    }
}

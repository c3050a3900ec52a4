/*
 * Builds a small two-page PDF with PdfPig and checks the three outcomes of
 * PdfDiagnosticTool.DumpPdf. A readable PDF gives a text dump that starts with the page count and
 * has a word section per page. A file that is not a PDF gives an error string, and a missing path
 * gives a not-found message.
 */
using System.IO;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace QuadaRel.Tests
{
    public class PdfDiagnosticTests
    {
        [Fact]
        public void DumpPdf_ListsPagesAndWords_OrSaysWhatIsWrong()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A4).AddText("Notary letter one", 12, new PdfPoint(40, 700), font);
            builder.AddPage(PageSize.A4).AddText("Second page", 12, new PdfPoint(40, 700), font);
            var path = Path.Combine(Path.GetTempPath(), "quadarel-diagnostic-test.pdf");
            File.WriteAllBytes(path, builder.Build());

            var dump = PdfDiagnosticTool.DumpPdf(path);
            Assert.StartsWith("Pages: 2", dump);
            Assert.Contains("--- Page 2 (words) ---", dump);
            Assert.Contains("Notary letter one", dump);
            Assert.Contains("Second page", dump);

            // Overwriting the same path with plain text makes parsing fail while the file still
            // exists.
            File.WriteAllText(path, "not a pdf");
            Assert.StartsWith("DumpPdf error: ", PdfDiagnosticTool.DumpPdf(path));
            File.Delete(path);
            Assert.Equal("PDF not found: " + path, PdfDiagnosticTool.DumpPdf(path));
        }
    }
}

/*
 * Exercises the correspondence workflow on the application's database: numbering, saving and
 * reopening letters, attachments, moving between folders, template rendering, the editor form,
 * page rendering and image export. Every test that saves a letter removes it with
 * DeletePermanently, so folder counts and searches in other tests see the same data.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;
using QuadaRel.Correspondence.UI;
using Xunit;

namespace QuadaRel.Tests
{
    public class LetterTests
    {
        private readonly CorrespondenceRepository _repo = new DatabaseService(new AppPaths()).Correspondence;

        /// <summary>
        /// Numbers each letter "T-" plus its subject, so a search on that text can find it, and
        /// dates it with today's Jalali date.
        /// </summary>
        private static CorrespondenceLetter NewLetter(string folder, string subject) =>
            new CorrespondenceLetter { LetterNumber = "T-" + subject, LetterDate = AutoNumberingService.GetCurrentJalaliDate(), FolderType = folder, Subject = subject };

        [Fact]
        public void OutgoingAndIncomingSeries_NumberSavedLettersIndependently()
        {
            var office = new OfficeProfile();
            // Numbers carry the current Persian-calendar year, so the expected strings are built
            // from PersianCalendar.
            var year = new PersianCalendar().GetYear(System.DateTime.Now);
            Assert.Equal($"{year}/102", AutoNumberingService.GenerateOutgoingNumber(office));
            Assert.Equal($"W-{year}/202", AutoNumberingService.GenerateIncomingNumber(office));
            // A second outgoing call returns the next number although nothing was saved, so each
            // call advances its own series. The incoming call in between does not disturb it.
            Assert.Equal($"{year}/103", AutoNumberingService.GenerateOutgoingNumber(office));
            Assert.Matches(@"^\d{4}/\d{2}/\d{2}$", AutoNumberingService.GetCurrentJalaliDate());

            var number = AutoNumberingService.GenerateIncomingNumber(office);
            var incoming = NewLetter("وارده", "وارده آزمون");
            // The generated incoming number is stored both as the letter number and as the
            // incoming number, and the read-back checks both.
            incoming.LetterNumber = incoming.IncomingNumber = number;
            _repo.SaveLetter(incoming);

            var stored = _repo.GetLetters("وارده").Single(l => l.Id == incoming.Id);
            Assert.Equal((number, number), (stored.LetterNumber, stored.IncomingNumber));
            _repo.DeletePermanently(incoming.Id);
        }

        [Fact]
        public void SavedLetter_OpensAndUpdatesInPlace()
        {
            var letter = NewLetter("صادره", "پیش از ویرایش");
            var id = _repo.SaveLetter(letter);

            var opened = _repo.GetLetterById(id);
            opened.Subject = "پس از ویرایش";
            // Saving a letter that already has an Id updates it and returns the same Id.
            Assert.Equal(id, _repo.SaveLetter(opened));

            Assert.Equal("پس از ویرایش", _repo.GetLetterById(id).Subject);
            // The old subject survives only in the letter number, so a single match proves no
            // second row was inserted.
            Assert.Single(_repo.GetLetters("همه", "T-پیش از ویرایش"));
            _repo.DeletePermanently(id);
            Assert.Null(_repo.GetLetterById(id));
        }

        [Fact]
        public void Attachments_AreReadBackWithTheLetter()
        {
            var id = _repo.SaveLetter(NewLetter("صادره", "پیوست"));
            foreach (var name in new[] { "a.txt", "b.pdf" })
            {
                // Only metadata is stored here, so the /tmp paths need not exist.
                _repo.AddAttachment(new LetterAttachment { LetterId = id, FileName = name, FilePath = "/tmp/" + name, FileSize = 5, FileType = Path.GetExtension(name) });
            }

            var opened = _repo.GetLetterById(id);
            Assert.Equal(new[] { "a.txt", "b.pdf" }, opened.Attachments.Select(a => a.FileName).ToArray());
            Assert.Equal(2, opened.AttachmentCount);
            // The folder list does not load attachments; GetLetterById fills them.
            Assert.Empty(_repo.GetLetters("همه").Single(l => l.Id == id).Attachments);
            _repo.DeletePermanently(id);
        }

        [Fact]
        public void MoveToFolder_ArchivesTrashesAndRestores()
        {
            var id = _repo.SaveLetter(NewLetter("صادره", "جابجایی"));
            var start = _repo.GetFolderCounts();

            _repo.MoveToFolder(id, "آرشیو");
            var archived = _repo.GetFolderCounts();
            // Archiving moves the letter from the outgoing count to the archive count, while the
            // همه view still lists it.
            Assert.Equal(start["آرشیو شده"] + 1, archived["آرشیو شده"]);
            Assert.Equal(start["نامه‌های صادره"] - 1, archived["نامه‌های صادره"]);
            Assert.Contains(_repo.GetLetters("آرشیو"), l => l.Id == id);
            Assert.Contains(_repo.GetLetters("همه"), l => l.Id == id);

            // A trashed archive letter shows only in the trash.
            _repo.MoveToFolder(id, "سطل زباله");
            Assert.Equal(start["آرشیو شده"], _repo.GetFolderCounts()["آرشیو شده"]);
            Assert.Contains(_repo.GetLetters("سطل زباله"), l => l.Id == id);
            Assert.DoesNotContain(_repo.GetLetters("همه"), l => l.Id == id);

            _repo.MoveToFolder(id, "صادره");
            var restored = _repo.GetLetterById(id);
            Assert.Equal(("صادره", false, false), (restored.FolderType, restored.IsArchived, restored.IsDeleted));
            // Restoring clears both flags, and the counts equal the starting dictionary entry for
            // entry.
            Assert.Equal(start, _repo.GetFolderCounts());
            _repo.DeletePermanently(id);
        }

        [Fact]
        public void Template_RendersOfficeAndLetterFields()
        {
            var template = _repo.GetTemplates().Single(t => t.BodyTemplate.Contains("{شهر}"));
            var letter = NewLetter("صادره", "قالب");
            // Two placeholders are appended, so the output must end with the letter's date and
            // number in that order.
            var body = TemplateEngine.Render(template.BodyTemplate + " {تاریخ} {شماره_نامه}", letter, new OfficeProfile());

            Assert.Contains("سراوان", body);
            Assert.EndsWith(letter.LetterDate + " " + letter.LetterNumber, body);
            Assert.DoesNotContain("{شهر}", body);
        }

        [Fact]
        public void Editor_ShowsAndKeepsTheConfidentiality()
        {
            var letter = NewLetter("صادره", "محرمانگی");
            letter.Confidentiality = "سری";
            using (var editor = new LetterEditorForm(_repo, new OfficeProfile(), letter))
            {
                // The combo may sit inside nested containers, so every descendant is searched, and
                // the one listing سری must be unique.
                var combo = Descendants(editor).OfType<System.Windows.Forms.ComboBox>().Single(c => c.Items.Contains("سری"));
                Assert.Equal("سری", combo.SelectedItem);
            }
        }

        /// <summary>
        /// Depth-first walk that yields each control before its children, at every nesting level.
        /// </summary>
        private static IEnumerable<System.Windows.Forms.Control> Descendants(System.Windows.Forms.Control parent) =>
            parent.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void LongA4Body_StopsAboveTheSignature()
        {
            // The body is the only difference, so everything from the signature line down must
            // match. RenderToBitmap insets the page by 20 and A4 pads it by 40.
            var shortLetter = NewLetter("صادره", "کوتاه");
            var longLetter = NewLetter("صادره", "بلند");
            // 120 lines are more than an A4 body can hold, so any overflow into the signature area
            // would change the compared rows.
            longLetter.Body = string.Join("\n", Enumerable.Repeat("Body line of a long letter", 120));
            using (var shortPage = new LetterPrintEngine(shortLetter, null, "A4").RenderToBitmap(827, 1169))
            using (var longPage = new LetterPrintEngine(longLetter, null, "A4").RenderToBitmap(827, 1169))
            {
                // Starts at 1169 - 20 - 40 - 110 = 999, so the bottom 170 pixel rows of both pages
                // are compared.
                for (int y = 1169 - 20 - 40 - 110; y < 1169; y++)
                    for (int x = 0; x < 827; x++)
                        Assert.Equal(shortPage.GetPixel(x, y), longPage.GetPixel(x, y));
            }
        }

        [Fact]
        public void ExportToImage_WritesAPng()
        {
            var path = Path.Combine(Path.GetTempPath(), "quadarel-export-test.png");
            // Removes any earlier export so a leftover file cannot pass the checks. File.Delete
            // does nothing when the file is absent.
            File.Delete(path);

            Assert.True(PdfExportEngine.ExportToImage(NewLetter("صادره", "خروجی"), new OfficeProfile(), path, "A4"));
            // Image.FromFile keeps the file open until it is disposed, so the using block must end
            // before the delete below.
            using (var image = System.Drawing.Image.FromFile(path))
            {
                Assert.Equal(new System.Drawing.Size(1600, 2260), image.Size);
            }
            File.Delete(path);
        }
    }
}

/*
 * Runs CorrespondenceRepository queries against the application's own database, whose existing
 * letters must include a match for each search and filter used here. GetLetters takes a folder, a
 * search text, a priority and a category. GetFolderCounts returns counts keyed by folder labels.
 */
using System.Linq;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;
using Xunit;

namespace QuadaRel.Tests
{
    public class LetterListTests
    {
        private readonly CorrespondenceRepository _repo = new DatabaseService(new AppPaths()).Correspondence;

        [Fact]
        public void GetLetters_AppliesFolderSearchAndFilters()
        {
            var found = _repo.GetLetters("همه", "101");
            Assert.NotEmpty(found);
            // A search hit may come from the letter number, the subject or the body.
            Assert.All(found, l => Assert.True(l.LetterNumber.Contains("101") || l.Subject.Contains("101") || l.Body.Contains("101")));

            var urgent = _repo.GetLetters("همه", null, "فوری");
            Assert.NotEmpty(urgent);
            Assert.All(urgent, l => Assert.Equal("فوری", l.Priority));

            var registry = _repo.GetLetters("صادره", null, "همه", "ثبتی");
            Assert.NotEmpty(registry);
            Assert.All(registry, l => Assert.Equal(("صادره", "ثبتی"), (l.FolderType, l.Category)));
            // The folder view leaves out letters that are archived or deleted, even when they
            // match the folder and category.
            Assert.DoesNotContain(registry, l => l.IsArchived || l.IsDeleted);
        }

        [Fact]
        public void GetFolderCounts_CountsASavedDraft()
        {
            var before = _repo.GetFolderCounts()["پیش‌نویس‌ها"];
            var draft = new CorrespondenceLetter { LetterNumber = "T-1", LetterDate = "1405/01/01", FolderType = "پیش‌نویس", Subject = "آزمون شمارش" };
            _repo.SaveLetter(draft);

            Assert.Equal(before + 1, _repo.GetFolderCounts()["پیش‌نویس‌ها"]);
            Assert.Contains(_repo.GetLetters("پیش‌نویس"), l => l.Id == draft.Id);
            _repo.DeletePermanently(draft.Id);
        }
    }
}

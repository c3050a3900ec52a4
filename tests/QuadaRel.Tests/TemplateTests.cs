/*
 * Takes one template through SaveTemplate and DeleteTemplate on the application's database,
 * reading it back through GetTemplates after each step.
 */
using System.Linq;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;
using Xunit;

namespace QuadaRel.Tests
{
    public class TemplateTests
    {
        private readonly CorrespondenceRepository _repo = new DatabaseService(new AppPaths()).Correspondence;

        [Fact]
        public void SaveTemplate_InsertsUpdatesAndDeletes()
        {
            var template = new LetterTemplate { Title = "الگوی آزمون", Category = "سایر", SubjectPattern = "موضوع {شهر}", BodyTemplate = "متن {تاریخ}" };
            var id = _repo.SaveTemplate(template);
            Assert.NotEqual(0, id);
            // SaveTemplate also writes the new id into the template, and the next call depends on
            // that id to update rather than insert.
            Assert.Equal(id, template.Id);

            template.BodyTemplate = "متن ویرایش‌شده";
            template.Category = "ثبتی";
            Assert.Equal(id, _repo.SaveTemplate(template));
            var stored = _repo.GetTemplates().Single(t => t.Id == id);
            // Title and SubjectPattern, left unchanged before the second save, must come back as
            // first saved.
            Assert.Equal(("الگوی آزمون", "ثبتی", "موضوع {شهر}", "متن ویرایش‌شده"), (stored.Title, stored.Category, stored.SubjectPattern, stored.BodyTemplate));

            _repo.DeleteTemplate(id);
            Assert.DoesNotContain(_repo.GetTemplates(), t => t.Id == id);
        }
    }
}

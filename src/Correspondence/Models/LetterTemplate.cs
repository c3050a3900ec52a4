/*
 * Plain data class for a reusable letter layout: subject and body text patterns, optional header
 * and footer images, a watermark and page setup as text, plus default and favorite flags.
 */
namespace QuadaRel.Correspondence.Models
{
    /// <summary>
    /// الگوی آماده متن نامه با متغیرهای جایگزینی
    /// </summary>
    public class LetterTemplate
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string SubjectPattern { get; set; }
        public string BodyTemplate { get; set; }
        public string HeaderImagePath { get; set; }
        public string FooterImagePath { get; set; }
        public string WatermarkText { get; set; }
        public string PaperSize { get; set; }
        public string Orientation { get; set; }
        public bool IsDefault { get; set; }
        public bool IsFavorite { get; set; }
        public string CreatedAt { get; set; }
    }
}

/*
 * Holds one notary office's identity, contact details, letter numbering settings and print
 * defaults as settable properties, each starting from a placeholder value. LetterPrintEngine uses
 * a fresh instance when handed a null profile, so these defaults are what appears on the page
 * then. It and TemplateEngine both read the title, number, city, notary name, address, phone and
 * postal code.
 */
namespace QuadaRel.Correspondence.Models
{
    /// <summary>
    /// پروفایل مشخصات دفتر اسناد رسمی
    /// </summary>
    public class OfficeProfile
    {
        public string OfficeNumber { get; set; } = "۱۶";
        public string OfficeTitle { get; set; } = "دفتر اسناد رسمی شماره";
        public string NotaryName { get; set; } = "نام سردفتر نمونه";
        public string LicenseNumber { get; set; } = "۹۸۷۶۵۴";
        public string Province { get; set; } = "سیستان و بلوچستان";
        public string City { get; set; } = "سراوان";
        public string Address { get; set; } = "خیابان نمونه - پلاک ۱ - ساختمان دفترخانه اسناد رسمی";
        public string PostalCode { get; set; } = "۰۰۰۰۰۰۰۰۰۰";
        public string Phone { get; set; } = "۰۹۰۰۰۰۰۰۰۰۰";
        public string Fax { get; set; } = "۰۰۰-۰۰۰۰۰۰۰۰";
        public string Email { get; set; } = "info@office.example";
        public string Website { get; set; } = "www.office.example";

        // ترتیب شماره‌گذاری سال جاری
        public string OutgoingPrefix { get; set; } = "";
        public string OutgoingFormat { get; set; } = "{YEAR}-{COUNTER}";
        public int OutgoingCounter { get; set; } = 101;

        public string IncomingPrefix { get; set; } = "W-";
        public int IncomingCounter { get; set; } = 201;

        /// <summary>
        /// LetterPrintEngine treats only "A5", in any letter case, as A5 and lays out every other
        /// value as A4.
        /// </summary>
        public string DefaultPaperSize { get; set; } = "A5"; // A5 or A4
        
        public string SignatureImagePath { get; set; } = string.Empty;
        public string StampImagePath { get; set; } = string.Empty;
    }
}

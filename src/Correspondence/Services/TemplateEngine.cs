/*
 * Fills a letter template by replacing a fixed set of Persian brace tokens with office and letter
 * values, one String.Replace call per token applied in sequence. Tokens not in the list stay in
 * the text unchanged, and the office token expands to title, number and city joined by spaces,
 * matching the printed header.
 */
using System;
using QuadaRel.Correspondence.Models;

namespace QuadaRel.Correspondence.Services
{
    /// <summary>
    /// موتور جایگزینی متغیرهای متنی قالب نامه
    /// </summary>
    public static class TemplateEngine
    {
        /// <summary>
        /// جایگزینی کدهای متغیر در متن قالب با مشخصات دفترخانه و نامه
        /// </summary>
        public static string Render(string templateText, CorrespondenceLetter letter, OfficeProfile office)
        {
            // A null or empty template returns before letter or office is read, so only non-empty
            // templates need both to be non-null.
            if (string.IsNullOrEmpty(templateText)) return string.Empty;

            // Each Replace runs on the previous result, so a value containing a later token is
            // replaced too; a null value removes its token, as String.Replace treats a null new
            // value as empty.
            return templateText
                .Replace("{دفترخانه}", office.OfficeTitle + " " + office.OfficeNumber + " " + office.City)
                .Replace("{شماره_دفترخانه}", office.OfficeNumber)
                .Replace("{عنوان_دفترخانه}", office.OfficeTitle)
                .Replace("{نام_سردفتر}", office.NotaryName)
                .Replace("{شهر}", office.City)
                .Replace("{استان}", office.Province)
                .Replace("{آدرس}", office.Address)
                .Replace("{تلفن}", office.Phone)
                .Replace("{کدپستی}", office.PostalCode)
                .Replace("{شماره_نامه}", letter.LetterNumber)
                .Replace("{شماره_صادره}", letter.OutgoingNumber)
                .Replace("{شماره_وارده}", letter.IncomingNumber)
                .Replace("{تاریخ}", letter.LetterDate)
                .Replace("{سازمان_گیرنده}", letter.RecipientOrg)
                .Replace("{بخش_گیرنده}", letter.RecipientDept)
                .Replace("{مسئول_گیرنده}", letter.RecipientPerson)
                .Replace("{موضوع}", letter.Subject)
                .Replace("{شماره_پیرو}", letter.ReferenceNumber)
                .Replace("{تاریخ_پیرو}", letter.ReferenceDate)
                .Replace("{پیوست}", letter.AttachmentCount > 0 ? $"{letter.AttachmentCount} برگ" : "ندارد")
                .Replace("{اولیت}", letter.Priority)
                .Replace("{طبقه_بندی}", letter.Confidentiality);
        }
    }
}

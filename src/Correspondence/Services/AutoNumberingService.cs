using System;
using System.Globalization;
using QuadaRel.Correspondence.Models;

namespace QuadaRel.Correspondence.Services
{
    /// <summary>
    /// سرویس شماره‌گذاری خودکار و سیستماتیک اسناد مکاتبات بر اساس سال شمسی و پیشوندهای اداری
    /// </summary>
    public class AutoNumberingService
    {
        /// <summary>
        /// تولید شماره مکاتبه صادره (مثال: 04/1402/001)
        /// </summary>
        public static string GenerateOutgoingNumber(OfficeProfile office)
        {
            // The year comes from the Persian calendar, so numbering follows the Jalali year, not
            // the Gregorian one.
            var pc = new PersianCalendar();
            DateTime now = DateTime.Now;
            int jYear = pc.GetYear(now);
            // The counter is advanced before formatting, so the first number is 001. D3 pads to
            // three digits but allows more, e.g. 1000.
            string counterText = (++office.OutgoingCounter).ToString("D3");
            // No separator is added after the prefix, so the prefix must carry its own, e.g. "04/"
            // gives 04/1402/001.
            return $"{office.OutgoingPrefix}{jYear}/{counterText}";
        }

        /// <summary>
        /// تولید شماره دبیرخانه وارده (مثال: 04/1402/002)
        /// </summary>
        public static string GenerateIncomingNumber(OfficeProfile office)
        {
            var pc = new PersianCalendar();
            DateTime now = DateTime.Now;
            int jYear = pc.GetYear(now);
            // Incoming letters keep their own counter, apart from outgoing, with the same
            // pre-increment and padding.
            string counterText = (++office.IncomingCounter).ToString("D3");
            return $"{office.IncomingPrefix}{jYear}/{counterText}";
        }

        /// <summary>
        /// تبدیل تاریخ فعلی به رشته تاریخ شمسی رسمی (YYYY/MM/DD)
        /// </summary>
        public static string GetCurrentJalaliDate()
        {
            var pc = new PersianCalendar();
            DateTime now = DateTime.Now;
            // Reads DateTime.Now once so the year, month and day all come from the same moment,
            // e.g. 1402/07/05.
            return $"{pc.GetYear(now):0000}/{pc.GetMonth(now):00}/{pc.GetDayOfMonth(now):00}";
        }
    }
}

/*
 * Stores and reads correspondence letters, letter templates, organization contacts, attachments
 * and audit entries in a single SQLite database file whose path comes from AppPaths. The
 * constructor runs EnsureSchema, which creates the tables, adds any missing letter columns to an
 * older table and fills empty tables with starter rows, once per process behind a static flag and
 * lock. Every public method opens its own short-lived connection, runs one parameterized command
 * and disposes it, so no connection or transaction is shared between calls. Letter writes and
 * folder moves also append a row to the audit table through AddAuditLog, which never throws.
 * Folder membership is the combination of folder_type and the is_archived and is_deleted flags,
 * and GetLetters, MoveToFolder and GetFolderCounts all depend on that same rule.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using QuadaRel.Correspondence.Models;

namespace QuadaRel.Correspondence.Services
{
    /// <summary>
    /// Holds no connection of its own; the only instance state is the paths object, so instances
    /// can be created and discarded freely once the schema has been ensured.
    /// </summary>
    internal class CorrespondenceRepository
    {
        /// <summary>
        /// Read on every Open call, so DatabasePath is resolved at connection time rather than
        /// captured when the repository is built.
        /// </summary>
        private readonly AppPaths _paths;

        /// <summary>
        /// Construction touches the database: the first instance in a process creates tables and
        /// seeds data before the constructor returns, and any exception from that escapes to the
        /// caller.
        /// </summary>
        public CorrespondenceRepository(AppPaths paths)
        {
            _paths = paths;
            EnsureSchema();
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose; each method
        /// wraps it in a using declaration so it closes when the method ends.
        /// </summary>
        private SqliteConnection Open()
        {
            // The file path is placed directly into the connection string, so the database file at
            // that path is opened, and created if the provider's default mode allows it.
            var conn = new SqliteConnection($"Data Source={_paths.DatabasePath}");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Both fields are static, so one schema check guards every repository instance in the
        /// process, whatever AppPaths each instance was given.
        /// </summary>
        private static readonly object _schemaLock = new object();
        private static bool _schemaEnsured = false;

        /// <summary>
        /// Uses double-checked locking: the unlocked read skips the lock once setup has finished,
        /// and the second read inside the lock stops a thread that waited on the lock from
        /// repeating the work another thread just completed.
        /// </summary>
        public void EnsureSchema()
        {
            if (_schemaEnsured) return;
            lock (_schemaLock)
            {
                if (_schemaEnsured) return;
                using var conn = Open();
                using var cmd = conn.CreateCommand();
            // Every statement uses IF NOT EXISTS, so the script is harmless on an existing
            // database, but it will not add new columns to a table that already exists;
            // MigrateCorrespondenceTableSchema covers that case.
            cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS core_correspondence (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    letter_number TEXT NOT NULL,
    incoming_number TEXT DEFAULT '',
    outgoing_number TEXT DEFAULT '',
    letter_date TEXT NOT NULL,
    folder_type TEXT NOT NULL DEFAULT 'صادره',
    recipient_org TEXT NOT NULL DEFAULT '',
    recipient_dept TEXT DEFAULT '',
    recipient_person TEXT DEFAULT '',
    subject TEXT NOT NULL DEFAULT '',
    reference_number TEXT DEFAULT '',
    reference_date TEXT DEFAULT '',
    priority TEXT NOT NULL DEFAULT 'عادی',
    confidentiality TEXT NOT NULL DEFAULT 'عادی',
    category TEXT NOT NULL DEFAULT 'اداری',
    body TEXT NOT NULL DEFAULT '',
    internal_notes TEXT DEFAULT '',
    attachment_path TEXT DEFAULT '',
    attachment_count INTEGER DEFAULT 0,
    status TEXT NOT NULL DEFAULT 'پیش‌نویس',
    is_archived INTEGER DEFAULT 0,
    is_deleted INTEGER DEFAULT 0,
    is_favorite INTEGER DEFAULT 0,
    created_by TEXT DEFAULT 'اپراتور',
    created_at TEXT NOT NULL,
    updated_at TEXT NOT NULL
);

CREATE INDEX IF NOT EXISTS idx_corr_folder_type ON core_correspondence(folder_type);
CREATE INDEX IF NOT EXISTS idx_corr_letter_number ON core_correspondence(letter_number);
CREATE INDEX IF NOT EXISTS idx_corr_letter_date ON core_correspondence(letter_date);
CREATE INDEX IF NOT EXISTS idx_corr_recipient ON core_correspondence(recipient_org);

CREATE TABLE IF NOT EXISTS core_lettertemplate (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    title TEXT NOT NULL,
    category TEXT NOT NULL DEFAULT 'اداری',
    subject_pattern TEXT DEFAULT '',
    body_template TEXT NOT NULL,
    header_image_path TEXT DEFAULT '',
    footer_image_path TEXT DEFAULT '',
    watermark_text TEXT DEFAULT '',
    paper_size TEXT DEFAULT 'A5',
    orientation TEXT DEFAULT 'Portrait',
    margin_top INTEGER DEFAULT 30,
    margin_bottom INTEGER DEFAULT 30,
    margin_left INTEGER DEFAULT 30,
    margin_right INTEGER DEFAULT 30,
    is_default INTEGER DEFAULT 0,
    is_favorite INTEGER DEFAULT 0,
    created_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS core_letterattachment (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    letter_id INTEGER NOT NULL,
    file_name TEXT NOT NULL,
    file_path TEXT NOT NULL,
    file_size INTEGER DEFAULT 0,
    file_type TEXT DEFAULT '',
    created_at TEXT NOT NULL,
    FOREIGN KEY(letter_id) REFERENCES core_correspondence(id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS core_organization (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    code TEXT DEFAULT '',
    department TEXT DEFAULT '',
    contact_person TEXT DEFAULT '',
    phone TEXT DEFAULT '',
    address TEXT DEFAULT ''
);

CREATE TABLE IF NOT EXISTS core_auditlog_extended (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    action TEXT NOT NULL,
    timestamp TEXT NOT NULL,
    details TEXT NOT NULL,
    user_name TEXT DEFAULT 'اپراتور',
    computer_name TEXT DEFAULT '',
    ip_address TEXT DEFAULT '127.0.0.1'
);

CREATE VIRTUAL TABLE IF NOT EXISTS core_correspondence_fts USING fts5(
    letter_number,
    subject,
    body,
    recipient_org,
    reference_number,
    internal_notes,
    content='core_correspondence',
    content_rowid='id'
);";
                // The whole multi-statement script runs in one call. The final statement declares
                // an external-content FTS5 index keyed to the letters' id. GetLetters searches the
                // base table with LIKE instead.
                cmd.ExecuteNonQuery();

                // Migrating any existing schema to include missing columns
                MigrateCorrespondenceTableSchema(conn);

                // Seeding runs after migration so the letters table already has every column that
                // SaveLetter writes when the sample letters are inserted.
                SeedInitialData(conn);
                // The flag is set only after every step has succeeded. If anything above throws,
                // it stays false and the next repository constructed retries the full setup.
                _schemaEnsured = true;
            }
        }

        /// <summary>
        /// Brings an existing core_correspondence table up to the column set that the rest of the
        /// class reads and writes, then normalizes blank folder values. All errors are swallowed,
        /// so setup always continues to seeding.
        /// </summary>
        private void MigrateCorrespondenceTableSchema(SqliteConnection conn)
        {
            try
            {
                // Case-insensitive, so a column created as Subject still counts as present for
                // subject and is not added a second time.
                var existingColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var pragmaCmd = conn.CreateCommand())
                {
                    pragmaCmd.CommandText = "PRAGMA table_info(core_correspondence);";
                    using (var reader = pragmaCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existingColumns.Add(reader.GetString(1));
                        }
                    }
                }

                // The keys are column names and the values are the SQL type clauses passed to ADD
                // COLUMN. Every NOT NULL entry carries a non-null DEFAULT because SQLite rejects
                // adding a NOT NULL column without one. The list also includes letter_type,
                // sender_recipient and description, which the CREATE script does not define and
                // which no query in this class reads.
                var columnsToEnsure = new Dictionary<string, string>
                {
                    { "letter_number", "TEXT NOT NULL DEFAULT ''" },
                    { "incoming_number", "TEXT DEFAULT ''" },
                    { "outgoing_number", "TEXT DEFAULT ''" },
                    { "letter_date", "TEXT NOT NULL DEFAULT ''" },
                    { "letter_type", "TEXT NOT NULL DEFAULT 'صادره'" },
                    { "folder_type", "TEXT NOT NULL DEFAULT 'صادره'" },
                    { "sender_recipient", "TEXT NOT NULL DEFAULT ''" },
                    { "recipient_org", "TEXT NOT NULL DEFAULT ''" },
                    { "recipient_dept", "TEXT DEFAULT ''" },
                    { "recipient_person", "TEXT DEFAULT ''" },
                    { "subject", "TEXT NOT NULL DEFAULT ''" },
                    { "reference_number", "TEXT DEFAULT ''" },
                    { "reference_date", "TEXT DEFAULT ''" },
                    { "priority", "TEXT NOT NULL DEFAULT 'عادی'" },
                    { "confidentiality", "TEXT NOT NULL DEFAULT 'عادی'" },
                    { "category", "TEXT NOT NULL DEFAULT 'اداری'" },
                    { "description", "TEXT NOT NULL DEFAULT ''" },
                    { "body", "TEXT NOT NULL DEFAULT ''" },
                    { "internal_notes", "TEXT DEFAULT ''" },
                    { "attachment_path", "TEXT NOT NULL DEFAULT ''" },
                    { "attachment_count", "INTEGER DEFAULT 0" },
                    { "status", "TEXT NOT NULL DEFAULT 'پیش‌نویس'" },
                    { "is_archived", "INTEGER DEFAULT 0" },
                    { "is_deleted", "INTEGER DEFAULT 0" },
                    { "is_favorite", "INTEGER DEFAULT 0" },
                    { "created_by", "TEXT DEFAULT 'اپراتور'" },
                    { "created_at", "TEXT NOT NULL DEFAULT ''" },
                    { "updated_at", "TEXT NOT NULL DEFAULT ''" }
                };

                foreach (var kvp in columnsToEnsure)
                {
                    // Only absent columns are altered. On a table just created by the script
                    // above, only the three extra names are missing, so those are the only ones
                    // added.
                    if (!existingColumns.Contains(kvp.Key))
                    {
                        // Each ALTER has its own empty catch, so one failing column does not stop
                        // the remaining ones from being attempted.
                        try
                        {
                            using (var alterCmd = conn.CreateCommand())
                            {
                                // The column name and type are interpolated rather than
                                // parameterized, because SQLite does not accept parameters in DDL.
                                // Both come from the fixed dictionary above.
                                alterCmd.CommandText = $"ALTER TABLE core_correspondence ADD COLUMN {kvp.Key} {kvp.Value};";
                                alterCmd.ExecuteNonQuery();
                            }
                        }
                        catch { }
                    }
                }

                // Data migration to keep everything unified
                try
                {
                    using (var updCmd = conn.CreateCommand())
                    {
                        // The WHERE limits the update to rows whose folder_type is NULL or empty,
                        // so the CASE always yields 'صادره' for those rows. For example, a row
                        // with folder_type '' and updated_at '' ends with folder_type 'صادره' and
                        // updated_at copied from created_at. Rows that already have a folder are
                        // not touched, even if their updated_at is blank.
                        updCmd.CommandText = @"UPDATE core_correspondence SET 
    folder_type = CASE WHEN (folder_type IS NULL OR folder_type = '' OR folder_type = 'صادره') THEN 'صادره' ELSE folder_type END,
    updated_at = CASE WHEN updated_at IS NULL OR updated_at = '' THEN created_at ELSE updated_at END
WHERE folder_type IS NULL OR folder_type = '';";
                        updCmd.ExecuteNonQuery();
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Each of the three tables is seeded independently and only while it has zero rows.
        /// Clearing a table entirely therefore brings its starter rows back the next time the
        /// process starts, while a table with even one row is left alone.
        /// </summary>
        private void SeedInitialData(SqliteConnection conn)
        {
            // Seed default templates
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM core_lettertemplate";
                // COUNT(*) comes back from SQLite as a 64-bit integer, so the boxed value is
                // unboxed as long. The null fallback treats a missing result as an empty table.
                var count = (long)(cmd.ExecuteScalar() ?? 0L);
                if (count == 0L)
                {
                    SeedDefaultTemplates(conn);
                }
            }

            // Seed default organization contacts
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM core_organization";
                var count = (long)(cmd.ExecuteScalar() ?? 0L);
                if (count == 0L)
                {
                    SeedDefaultOrganizations(conn);
                }
            }

            // Seed sample correspondences
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM core_correspondence";
                var count = (long)(cmd.ExecuteScalar() ?? 0L);
                if (count == 0L)
                {
                    SeedSampleLetters(conn);
                }
            }
        }

        /// <summary>
        /// Inserts seven starter templates, and only the first is flagged as default. The braced
        /// tokens inside the bodies are stored verbatim as placeholders. Nothing here substitutes
        /// them.
        /// </summary>
        private void SeedDefaultTemplates(SqliteConnection conn)
        {
            var defaultTemplates = new List<(string title, string category, string subject, string body, bool isDefault)>
            {
                (
                    "استعلام از شهرداری / اداره ثبت اسناد",
                    "ثبتی",
                    "استعلام وضعیت پلاک ثبتی و مفاصاحساب شهرداری",
                    "احتراماً، با توجه به قصد تنظیم سند رسمی انتقال شش دانگ ملک به پلاک ثبتی {پلاک_ثبتی} واقع در {شهر}، خواهشمند است دستور فرمایید وضعیت ثبتی، مفاصاحساب و گواهی عدم خلاف پلاک فوق‌الذکر را بررسی و مراتب را مکتوباً جهت درج در پرونده ثبتی به این دفترخانه اعلام فرمایند.",
                    true
                ),
                (
                    "استعلام اصالت وکالت‌نامه رسمی",
                    "اداری",
                    "استعلام اصالت و اعتبار وکالت‌نامه رسمی",
                    "احتراماً، عطف به درخواست متقاضی محترم، خواهشمند است دستور فرمایید وضعیت اصالت، سابقه، بقای اعتبار و عدم عزل وکالت‌نامه رسمی شماره {شماره_پیرو} مورخ {تاریخ_پیرو} تنظیمی در آن دفترخانه را بررسی و نتیجه را مکتوباً به این دفترخانه اعلام فرمایند.",
                    false
                ),
                (
                    "پاسخ استعلام اداره ثبت اسناد و املاک",
                    "ثبتی",
                    "پاسخ استعلام ثبتی و وصول گواهی‌های قانونی",
                    "احتراماً، در پاسخ به نامه شماره {شماره_پیرو} مورخ {تاریخ_پیرو}، بدین‌وسیله به استلزام متقاضی گواهی می‌شود مفاصاحساب ثبتی و استعلام مربوط به سند رسمی شماره {شماره_نامه} وصول گردیده و عملیات ثبتی آن بر اساس قوانین جاری کشور تکمیل شد.",
                    false
                ),
                (
                    "پاسخ استعلام سازمان امور مالیاتی (ماده ۱۸۷)",
                    "مالیاتی",
                    "ارسال تصویر مفاصاحساب ماده ۱۸۷ قانون مالیات‌های مستقیم",
                    "احتراماً، در پاسخ به استعلام مالیاتی مربوط به انتقال ملک به پلاک ثبتی {پلاک_ثبتی}، بدین‌وسیله تصویر گواهی‌نامه مربوط به ماده ۱۸۷ قانون مالیات‌های مستقیم تنظیمی حضورتان ارسال می‌گردد. دستور فرمایید اقدام مقتضی مبذول گردد.",
                    false
                ),
                (
                    "استعلام نامه‌نگاری امور اتباع و مهاجرین خارجی",
                    "اداری",
                    "استعلام وضعیت اقامت و کد اختصاصی اتباع خارجی",
                    "احتراماً، بدین‌وسیله مشخصات هویت و مدارک قانونی اتباع خارجی متقاضی تنظیم سند رسمی به شماره شناسایی / گذرنامه {شماره_پیرو} جهت استعلام وضعیت اقامت و استعلام عدم سوءپیشینه به حضور ارسال می‌گردد. دستور فرمایید اقدام مقتضی مبذول گردد.",
                    false
                ),
                (
                    "گواهی عدم حضور / امضاء متعاملین",
                    "قضایی",
                    "گواهی عدم حضور متعهد در موعد مقرر تنظیم سند",
                    "احتراماً، بدین‌وسیله گواهی می‌شود در تاریخ {تاریخ} راس ساعت ۱۲:۰۰، متقاضی محترم جهت ثبت و امضاء سند رسمی در دفترخانه حاضر گردیده لیکن طرف مقابل حضور نیافت و مراتب گواهی عدم حضور طبق مقررات قانونی تنظیم گردید.",
                    false
                ),
                (
                    "متن عمومی نامه رسمی و اداری",
                    "اداری",
                    "موضوع اداری و اطلاع‌رسانی رسمی",
                    "احتراماً، بدین‌وسیله به استلزام موضوع فوق، مراتب جهت اطلاع، اقدام لازم و انعکاس در سوابق مربوطه حضورتان ارسال می‌گردد. موجب امتنان خواهد بود دستور فرمایید اقدام مقتضی مبذول و این دفترخانه را مطلع فرمایند.",
                    false
                )
            };

            // Each row gets its own command. Image, watermark, paper and margin columns are left
            // out of the INSERT and take the defaults from the CREATE TABLE script, for example
            // paper_size 'A5' and all margins 30.
            foreach (var t in defaultTemplates)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"INSERT INTO core_lettertemplate (title, category, subject_pattern, body_template, is_default, created_at)
VALUES (@t, @c, @s, @b, @d, @created)";
                cmd.Parameters.AddWithValue("@t", t.title);
                cmd.Parameters.AddWithValue("@c", t.category);
                cmd.Parameters.AddWithValue("@s", t.subject);
                cmd.Parameters.AddWithValue("@b", t.body);
                cmd.Parameters.AddWithValue("@d", t.isDefault ? 1 : 0);
                // Uses local time in the same yyyy-MM-dd HH:mm:ss text format that every other
                // write in this class uses for timestamps.
                cmd.Parameters.AddWithValue("@created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds five starter contacts. The code column is not supplied, so it gets its '' default.
        /// </summary>
        private void SeedDefaultOrganizations(SqliteConnection conn)
        {
            var defaults = new List<(string name, string dept, string cp, string phone, string address)>
            {
                ("اداره ثبت اسناد و املاک سراوان", "بخش املاک و بازداشت", "رئیس محترم اداره ثبت", "۰۵۴-۳۷۶۲۰۰۰۱", "سراوان - خیابان امام خمینی"),
                ("شهرداری سراوان", "واحد شهرسازی و عمران", "شهردار محترم سراوان", "۰۵۴-۳۷۶۲۰۰۰۲", "سراوان - بلوار معلم"),
                ("اداره امور مالیاتی سراوان", "واحد گواهی ماده ۱۸۷", "رئیس امور مالیاتی", "۰۵۴-۳۷۶۲۰۰۰۳", "سراوان - خیابان آزادی"),
                ("اداره امور اتباع و مهاجرین خارجی", "واحد استعلام اقامت", "مدیرکل محترم امور اتباع", "۰۵۴-۳۷۶۲۰۰۰۴", "زاهدان - خیابان دانشگاه"),
                ("دادگستری شهرستان سراوان", "شعبه اول حقوقی", "رئیس محترم دادگاه", "۰۵۴-۳۷۶۲۰۰۰۵", "سراوان - دادگستری")
            };

            // The phone and address values are stored as plain text exactly as written, without
            // any normalization of their digits.
            foreach (var o in defaults)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"INSERT INTO core_organization (name, department, contact_person, phone, address)
VALUES (@n, @d, @c, @p, @a)";
                cmd.Parameters.AddWithValue("@n", o.name);
                cmd.Parameters.AddWithValue("@d", o.dept);
                cmd.Parameters.AddWithValue("@c", o.cp);
                cmd.Parameters.AddWithValue("@p", o.phone);
                cmd.Parameters.AddWithValue("@a", o.address);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds four sample letters with Id 0, so each one goes through the insert branch of
        /// SaveLetter. SaveLetter opens its own connection, stamps the timestamps and writes an
        /// audit entry, so seeding also produces four creation rows in the audit table.
        /// </summary>
        private void SeedSampleLetters(SqliteConnection conn)
        {
            var samples = new List<CorrespondenceLetter>
            {
                new CorrespondenceLetter
                {
                    LetterNumber = "1404/101",
                    OutgoingNumber = "1404/101",
                    LetterDate = "1404/05/01",
                    FolderType = "صادره",
                    RecipientOrg = "اداره ثبت اسناد و املاک سراوان",
                    RecipientDept = "بخش بازداشت اسناد",
                    RecipientPerson = "رئیس محترم اداره ثبت",
                    Subject = "استعلام وضعیت ثبتی پلاک ۳۷۰ فرعی از ۱ اصلی",
                    Priority = "فوری",
                    Confidentiality = "عادی",
                    Category = "ثبتی",
                    Body = "احتراماً با توجه به اینکه خانم فاطمه نمونه کدملی ۰۰۰۰۰۰۰۰۰۱ قصد انتقال شش دانگ اعیان ساختمان با شماره پلاک ۳۷۰ فرعی از ۱ اصلی را به آقای علی آزمایشی کدملی ۰۰۰۰۰۰۰۰۰۲ دارد. خواهشمندم در صورت بلامانع بودن مراتب را به این دفترخانه اعلام نمایید.",
                    Status = "ارسال شده",
                    CreatedBy = "حسن نمونه"
                },
                new CorrespondenceLetter
                {
                    LetterNumber = "1404/102",
                    OutgoingNumber = "1404/102",
                    LetterDate = "1404/05/02",
                    FolderType = "صادره",
                    RecipientOrg = "شهرداری سراوان",
                    RecipientDept = "واحد شهرسازی",
                    RecipientPerson = "شهردار محترم سراوان",
                    Subject = "استعلام مفاصاحساب و عدم خلاف ملک ثبتی",
                    Priority = "عادی",
                    Confidentiality = "عادی",
                    Category = "شهرداری",
                    Body = "احتراماً خواهشمند است دستور فرمایید مفاصاحساب نوسازی و گواهی پایان‌کار/عدم خلاف ملک پلاک ثبتی ۱۲۴ واقع در حوزه شهرداری منطقه ۱ را بررسی و نتیجه را مکتوباً به این دفترخانه اعلام نمایند.",
                    Status = "آماده ارسال",
                    CreatedBy = "اپراتور"
                },
                new CorrespondenceLetter
                {
                    LetterNumber = "W-1404/201",
                    IncomingNumber = "W-1404/201",
                    LetterDate = "1404/05/03",
                    FolderType = "وارده",
                    RecipientOrg = "دفترخانه نمونه",
                    RecipientDept = "دفترخانه",
                    RecipientPerson = "سردفتر محترم",
                    Subject = "پاسخ استعلام ثبتی شماره 1404/101",
                    Priority = "فوری",
                    Confidentiality = "عادی",
                    Category = "ثبتی",
                    Body = "احتراماً، در پاسخ به نامه شماره 1404/101 مورخ 1404/05/01، بدین‌وسیله به اطلاع می‌رساند پلاک ثبتی ۳۷۰ فرعی از ۱ اصلی فاقد بازداشتی و رهنی بوده و نقل و انتقال آن از نظر این اداره بلامانع است.",
                    Status = "بایگانی",
                    CreatedBy = "اداره ثبت"
                },
                new CorrespondenceLetter
                {
                    LetterNumber = "D-1404/301",
                    LetterDate = "1404/05/05",
                    FolderType = "پیش‌نویس",
                    RecipientOrg = "اداره امور مالیاتی سراوان",
                    Subject = "پیش‌نویس نامه ارسال گواهی ماده ۱۸۷",
                    Priority = "عادی",
                    Category = "مالیاتی",
                    Body = "احتراماً، تصویر گواهی‌نامه مالیاتی صادر شده جهت درج در سوابق حضورتان ارسال می‌گردد.",
                    Status = "پیش‌نویس",
                    CreatedBy = "اپراتور"
                }
            };

            // Insertion order decides the ids: the first sample gets the lowest id, so GetLetters,
            // which orders by id descending, lists it last. This runs while EnsureSchema still
            // holds the static lock, and SaveLetter does not call EnsureSchema, so it cannot block
            // on that lock.
            foreach (var l in samples)
            {
                SaveLetter(l);
            }
        }

        /// <summary>
        /// Builds one SELECT by appending AND clauses to "WHERE 1=1" so each optional filter can be
        /// added without tracking whether it is the first one. For every filter, null, whitespace
        /// or 'همه' means no filter. Only the matching parameters are bound, so the SQL and its
        /// parameters always agree.
        /// </summary>
        public List<CorrespondenceLetter> GetLetters(string folderType = "همه", string? search = null, string? priorityFilter = null, string? categoryFilter = null)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            
            // Column order here must match the ordinals read in MapReaderToLetter. The same list
            // appears in GetLetterById, so a column change has to be made in all three places.
            string sql = @"SELECT id, letter_number, incoming_number, outgoing_number, letter_date, folder_type, recipient_org, 
                               recipient_dept, recipient_person, subject, reference_number, reference_date, priority, 
                               confidentiality, category, body, internal_notes, attachment_path, attachment_count, status, 
                               is_archived, is_deleted, is_favorite, created_by, created_at, updated_at 
                        FROM core_correspondence WHERE 1=1";

            // A blank or 'همه' folder takes the else branch, which hides only deleted rows, so
            // archived letters appear in that view.
            if (!string.IsNullOrWhiteSpace(folderType) && folderType != "همه")
            {
                // The archive view selects on the flag alone, whatever folder_type holds. A row
                // that is both archived and deleted is excluded here and shows only in the trash
                // view.
                if (folderType == "آرشیو")
                {
                    sql += " AND is_archived = 1 AND is_deleted = 0";
                }
                else if (folderType == "سطل زباله")
                {
                    // The trash view ignores folder_type and is_archived, so a row deleted from
                    // any folder appears here.
                    sql += " AND is_deleted = 1";
                }
                else
                {
                    // Any other folder name must match folder_type exactly and also be neither
                    // archived nor deleted. For example, 'صادره' returns the two outgoing samples
                    // but not a letter with that folder_type that has since been archived.
                    sql += " AND folder_type = @folderType AND is_archived = 0 AND is_deleted = 0";
                    cmd.Parameters.AddWithValue("@folderType", folderType);
                }
            }
            else
            {
                sql += " AND is_deleted = 0";
            }

            // Priority and category are exact, case-sensitive text matches combined with AND, so
            // both filters must hold together.
            if (!string.IsNullOrWhiteSpace(priorityFilter) && priorityFilter != "همه")
            {
                sql += " AND priority = @priority";
                cmd.Parameters.AddWithValue("@priority", priorityFilter);
            }

            if (!string.IsNullOrWhiteSpace(categoryFilter) && categoryFilter != "همه")
            {
                sql += " AND category = @category";
                cmd.Parameters.AddWithValue("@category", categoryFilter);
            }

            // One pattern is bound once and reused across five columns, and a match in any of them
            // keeps the row. internal_notes and the incoming and outgoing numbers are not
            // searched.
            if (!string.IsNullOrWhiteSpace(search))
            {
                sql += " AND (letter_number LIKE @search OR subject LIKE @search OR recipient_org LIKE @search OR body LIKE @search OR reference_number LIKE @search)";
                // The term is trimmed and wrapped in %, so "  101 " becomes "%101%" and matches
                // letter numbers such as 1404/101 as well as any subject or body that contains
                // 101.
                cmd.Parameters.AddWithValue("@search", $"%{search.Trim()}%");
            }

            // Newest-inserted first, by id rather than by letter_date or updated_at, so editing a
            // letter does not change its position.
            sql += " ORDER BY id DESC";
            cmd.CommandText = sql;

            var list = new List<CorrespondenceLetter>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Attachments are not loaded here. Only GetLetterById fills the Attachments list.
                list.Add(MapReaderToLetter(reader));
            }
            return list;
        }

        /// <summary>
        /// Returns null when no row has that id. Deleted and archived letters are still returned,
        /// because no flag filter is applied.
        /// </summary>
        public CorrespondenceLetter? GetLetterById(long id)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"SELECT id, letter_number, incoming_number, outgoing_number, letter_date, folder_type, recipient_org, 
                                       recipient_dept, recipient_person, subject, reference_number, reference_date, priority, 
                                       confidentiality, category, body, internal_notes, attachment_path, attachment_count, status, 
                                       is_archived, is_deleted, is_favorite, created_by, created_at, updated_at 
                                FROM core_correspondence WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", id);

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                var letter = MapReaderToLetter(reader);
                // The attachment query opens a second connection while this reader is still open.
                // The list comes from core_letterattachment itself, not from the stored
                // attachment_count.
                letter.Attachments = GetAttachmentsByLetterId(id);
                return letter;
            }
            return null;
        }

        /// <summary>
        /// Id 0 means insert and any other value means update. The passed object is changed in
        /// place: UpdatedAt is always overwritten, and on insert the new row id is written to Id.
        /// It returns the id of the row that was written.
        /// </summary>
        public long SaveLetter(CorrespondenceLetter letter)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();

            letter.UpdatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            bool isNew = letter.Id == 0;

            if (letter.Id == 0)
            {
                // The INSERT and SELECT last_insert_rowid() run as one command on the same
                // connection, so the id read back belongs to this insert. ExecuteScalar takes it
                // from the SELECT, because the INSERT returns no rows.
                cmd.CommandText = @"INSERT INTO core_correspondence (
    letter_number, incoming_number, outgoing_number, letter_date, folder_type, recipient_org, 
    recipient_dept, recipient_person, subject, reference_number, reference_date, priority, 
    confidentiality, category, body, internal_notes, attachment_path, attachment_count, status, 
    is_archived, is_deleted, is_favorite, created_by, created_at, updated_at
) VALUES (
    @num, @inc, @out, @date, @folder, @org, @dept, @person, @subj, @refNum, @refDate, @prio, 
    @conf, @cat, @body, @notes, @attPath, @attCount, @status, @arch, @del, @fav, @user, @created, @updated
);
SELECT last_insert_rowid();";
            }
            else
            {
                // created_by and created_at are not in the SET list, so an update keeps the
                // original creator and creation time even though @user and @created are bound
                // below. An id with no matching row updates nothing and raises no error.
                cmd.CommandText = @"UPDATE core_correspondence SET 
    letter_number=@num, incoming_number=@inc, outgoing_number=@out, letter_date=@date, 
    folder_type=@folder, recipient_org=@org, recipient_dept=@dept, recipient_person=@person, 
    subject=@subj, reference_number=@refNum, reference_date=@refDate, priority=@prio, 
    confidentiality=@conf, category=@cat, body=@body, internal_notes=@notes, 
    attachment_path=@attPath, attachment_count=@attCount, status=@status, 
    is_archived=@arch, is_deleted=@del, is_favorite=@fav, updated_at=@updated
WHERE id=@id;";
                // Bound only for updates. The INSERT has no @id placeholder.
                cmd.Parameters.AddWithValue("@id", letter.Id);
            }

            // Null properties are replaced with the same values the CREATE TABLE defaults use, so
            // a NOT NULL column never receives DBNull from this method.
            cmd.Parameters.AddWithValue("@num", letter.LetterNumber ?? "");
            cmd.Parameters.AddWithValue("@inc", letter.IncomingNumber ?? "");
            cmd.Parameters.AddWithValue("@out", letter.OutgoingNumber ?? "");
            cmd.Parameters.AddWithValue("@date", letter.LetterDate ?? "");
            cmd.Parameters.AddWithValue("@folder", letter.FolderType ?? "صادره");
            cmd.Parameters.AddWithValue("@org", letter.RecipientOrg ?? "");
            cmd.Parameters.AddWithValue("@dept", letter.RecipientDept ?? "");
            cmd.Parameters.AddWithValue("@person", letter.RecipientPerson ?? "");
            cmd.Parameters.AddWithValue("@subj", letter.Subject ?? "");
            cmd.Parameters.AddWithValue("@refNum", letter.ReferenceNumber ?? "");
            cmd.Parameters.AddWithValue("@refDate", letter.ReferenceDate ?? "");
            cmd.Parameters.AddWithValue("@prio", letter.Priority ?? "عادی");
            cmd.Parameters.AddWithValue("@conf", letter.Confidentiality ?? "عادی");
            cmd.Parameters.AddWithValue("@cat", letter.Category ?? "اداری");
            cmd.Parameters.AddWithValue("@body", letter.Body ?? "");
            cmd.Parameters.AddWithValue("@notes", letter.InternalNotes ?? "");
            cmd.Parameters.AddWithValue("@attPath", letter.AttachmentPath ?? "");
            cmd.Parameters.AddWithValue("@attCount", letter.AttachmentCount);
            cmd.Parameters.AddWithValue("@status", letter.Status ?? "پیش‌نویس");
            cmd.Parameters.AddWithValue("@arch", letter.IsArchived ? 1 : 0);
            cmd.Parameters.AddWithValue("@del", letter.IsDeleted ? 1 : 0);
            cmd.Parameters.AddWithValue("@fav", letter.IsFavorite ? 1 : 0);
            cmd.Parameters.AddWithValue("@user", letter.CreatedBy ?? "اپراتور");
            // CreatedAt is used only by the insert statement. A new letter with no CreatedAt gets
            // the current local time in the class's standard text format.
            cmd.Parameters.AddWithValue("@created", letter.CreatedAt ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("@updated", letter.UpdatedAt);

            if (letter.Id == 0)
            {
                // The unboxed long becomes the letter's id. If the scalar result were null, Id
                // would stay 0.
                letter.Id = (long)(cmd.ExecuteScalar() ?? 0L);
            }
            else
            {
                cmd.ExecuteNonQuery();
            }

            // The audit entry is written on its own connection after the save, so a failed save
            // throws before reaching this line and leaves no audit row.
            AddAuditLog(isNew ? "ایجاد نامه" : "ویرایش نامه", $"نامه شماره {letter.LetterNumber} ذخیره شد.");

            return letter.Id;
        }

        /// <summary>
        /// The two special names change flags and set folder_type to a fixed value. Any other name
        /// is stored as folder_type and clears both flags, which is how a letter is restored from
        /// the archive or the trash.
        /// </summary>
        public void MoveToFolder(long id, string folderType)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();

            if (folderType == "آرشیو")
            {
                // Archiving leaves is_deleted as it is, so archiving a letter already in the trash
                // keeps it out of the archive view, which requires is_deleted = 0.
                cmd.CommandText = "UPDATE core_correspondence SET is_archived = 1, folder_type = 'بایگانی' WHERE id = @id";
            }
            else if (folderType == "سطل زباله")
            {
                // is_archived is left unchanged, so a letter deleted from the archive still has
                // is_archived = 1 and returns to the archive view if only is_deleted is cleared.
                cmd.CommandText = "UPDATE core_correspondence SET is_deleted = 1, folder_type = 'سطل زباله' WHERE id = @id";
            }
            else
            {
                // The folder name is stored without checking it against known folders. A name that
                // no view queries makes the letter appear only in the unfiltered list.
                cmd.CommandText = "UPDATE core_correspondence SET folder_type = @folder, is_archived = 0, is_deleted = 0 WHERE id = @id";
                cmd.Parameters.AddWithValue("@folder", folderType);
            }
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();

            AddAuditLog("تغییر پوشه", $"نامه {id} به پوشه {folderType} منتقل شد.");
        }

        /// <summary>
        /// Removes the row itself, not just a flag. An id that does not exist deletes nothing, but
        /// an audit entry is still written.
        /// </summary>
        public void DeletePermanently(long id)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM core_correspondence WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();

            AddAuditLog("حذف دائمی", $"نامه {id} به طور کامل حذف شد.");
        }

        /// <summary>
        /// Keys are display labels rather than stored folder values. Every key starts at 0, so the
        /// caller always receives all five, even when the query returns no row.
        /// </summary>
        public Dictionary<string, int> GetFolderCounts()
        {
            var counts = new Dictionary<string, int>
            {
                { "پیش‌نویس‌ها", 0 },
                { "نامه‌های صادره", 0 },
                { "ارسالی", 0 },
                { "آرشیو شده", 0 },
                { "سطل زباله", 0 }
            };

            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // One pass over the table computes every bucket. The outgoing bucket also counts rows
            // with a NULL or empty folder_type. A row in any other folder, such as 'وارده', is
            // counted only if it is archived or deleted. With the four seed letters this gives
            // drafts 1, outgoing 2, sent 0, archived 0 and trash 0.
            cmd.CommandText = @"
                SELECT 
                    SUM(CASE WHEN folder_type = 'پیش‌نویس' AND is_deleted = 0 AND is_archived = 0 THEN 1 ELSE 0 END) as drafts,
                    SUM(CASE WHEN (folder_type = 'صادره' OR folder_type IS NULL OR folder_type = '') AND is_deleted = 0 AND is_archived = 0 THEN 1 ELSE 0 END) as outgoing,
                    SUM(CASE WHEN folder_type = 'ارسالی' AND is_deleted = 0 AND is_archived = 0 THEN 1 ELSE 0 END) as sent,
                    SUM(CASE WHEN is_archived = 1 AND is_deleted = 0 THEN 1 ELSE 0 END) as archived,
                    SUM(CASE WHEN is_deleted = 1 THEN 1 ELSE 0 END) as trash
                FROM core_correspondence;";

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // SUM over an empty table returns NULL rather than 0, so each column is checked
                // for DBNull before it is read.
                counts["پیش‌نویس‌ها"] = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                counts["نامه‌های صادره"] = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                counts["ارسالی"] = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                counts["آرشیو شده"] = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
                counts["سطل زباله"] = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
            }

            return counts;
        }

        /// <summary>
        /// Favorites sort first, then titles in ascending order. The margin columns are not
        /// selected, so LetterTemplate objects from this method do not carry them.
        /// </summary>
        public List<LetterTemplate> GetTemplates()
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // Ordinals 0 to 12 in the initializer below follow this column order exactly.
            cmd.CommandText = @"SELECT id, title, category, subject_pattern, body_template, header_image_path, 
                                       footer_image_path, watermark_text, paper_size, orientation, is_default, is_favorite, created_at 
                                FROM core_lettertemplate ORDER BY is_favorite DESC, title ASC";

            var list = new List<LetterTemplate>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Title, Category and BodyTemplate are read without a null check, which matches
                // their NOT NULL columns. Nullable columns fall back to '' or to the same 'A5' and
                // 'Portrait' values the table defaults use. A missing created_at becomes the
                // current time in round-trip "o" format, which differs from the stored timestamp
                // format.
                list.Add(new LetterTemplate
                {
                    Id = reader.GetInt64(0),
                    Title = reader.GetString(1),
                    Category = reader.GetString(2),
                    SubjectPattern = reader.IsDBNull(3) ? "" : reader.GetString(3),
                    BodyTemplate = reader.GetString(4),
                    HeaderImagePath = reader.IsDBNull(5) ? "" : reader.GetString(5),
                    FooterImagePath = reader.IsDBNull(6) ? "" : reader.GetString(6),
                    WatermarkText = reader.IsDBNull(7) ? "" : reader.GetString(7),
                    PaperSize = reader.IsDBNull(8) ? "A5" : reader.GetString(8),
                    Orientation = reader.IsDBNull(9) ? "Portrait" : reader.GetString(9),
                    IsDefault = !reader.IsDBNull(10) && reader.GetInt32(10) == 1,
                    IsFavorite = !reader.IsDBNull(11) && reader.GetInt32(11) == 1,
                    CreatedAt = reader.IsDBNull(12) ? DateTime.Now.ToString("o") : reader.GetString(12)
                });
            }
            return list;
        }

        /// <summary>
        /// An Id of 0 inserts and writes the new id back; any other Id updates that row's title,
        /// category, subject pattern and body. Image, paper and flag columns keep their values.
        /// </summary>
        public long SaveTemplate(LetterTemplate template)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            if (template.Id == 0)
            {
                cmd.CommandText = @"INSERT INTO core_lettertemplate (title, category, subject_pattern, body_template, created_at)
VALUES (@t, @c, @s, @b, @created);
SELECT last_insert_rowid();";
                // created_at is bound only for inserts. Updates leave the original creation time
                // unchanged.
                cmd.Parameters.AddWithValue("@created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                cmd.CommandText = "UPDATE core_lettertemplate SET title = @t, category = @c, subject_pattern = @s, body_template = @b WHERE id = @id";
                cmd.Parameters.AddWithValue("@id", template.Id);
            }
            cmd.Parameters.AddWithValue("@t", template.Title ?? "");
            // A null category is stored as 'اداری', the same value as the column default.
            cmd.Parameters.AddWithValue("@c", template.Category ?? "اداری");
            cmd.Parameters.AddWithValue("@s", template.SubjectPattern ?? "");
            cmd.Parameters.AddWithValue("@b", template.BodyTemplate ?? "");

            if (template.Id == 0)
            {
                template.Id = (long)(cmd.ExecuteScalar() ?? 0L);
            }
            else
            {
                cmd.ExecuteNonQuery();
            }
            return template.Id;
        }

        /// <summary>
        /// Deletes only the template row and writes no audit entry, unlike the letter operations.
        /// </summary>
        public void DeleteTemplate(long id)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM core_lettertemplate WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sorted by name with SQLite's default binary collation, which compares text by its
        /// encoded bytes.
        /// </summary>
        public List<OrganizationContact> GetOrganizations()
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // Name is read with GetString without a null check, which matches its NOT NULL column.
            // The other columns may be NULL and fall back to ''.
            cmd.CommandText = "SELECT id, name, code, department, contact_person, phone, address FROM core_organization ORDER BY name ASC";

            var list = new List<OrganizationContact>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new OrganizationContact
                {
                    Id = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    Code = reader.IsDBNull(2) ? "" : reader.GetString(2),
                    Department = reader.IsDBNull(3) ? "" : reader.GetString(3),
                    ContactPerson = reader.IsDBNull(4) ? "" : reader.GetString(4),
                    Phone = reader.IsDBNull(5) ? "" : reader.GetString(5),
                    Address = reader.IsDBNull(6) ? "" : reader.GetString(6)
                });
            }
            return list;
        }

        /// <summary>
        /// Returns an empty list when the letter has no attachments or does not exist. Results are
        /// in no particular order, because the query has no ORDER BY.
        /// </summary>
        public List<LetterAttachment> GetAttachmentsByLetterId(long letterId)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // Ordinals in the mapping below follow this column list. file_size is read as Int64,
            // matching the INTEGER column.
            cmd.CommandText = "SELECT id, letter_id, file_name, file_path, file_size, file_type, created_at FROM core_letterattachment WHERE letter_id = @id";
            cmd.Parameters.AddWithValue("@id", letterId);

            var list = new List<LetterAttachment>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new LetterAttachment
                {
                    Id = reader.GetInt64(0),
                    LetterId = reader.GetInt64(1),
                    FileName = reader.GetString(2),
                    FilePath = reader.GetString(3),
                    FileSize = reader.IsDBNull(4) ? 0L : reader.GetInt64(4),
                    FileType = reader.IsDBNull(5) ? "" : reader.GetString(5),
                    CreatedAt = reader.IsDBNull(6) ? DateTime.Now.ToString("o") : reader.GetString(6)
                });
            }
            return list;
        }

        /// <summary>
        /// Inserts the attachment and refreshes the parent letter's attachment_count in a single
        /// command.
        /// </summary>
        public void AddAttachment(LetterAttachment attachment)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // The count is recomputed from the attachment rows rather than incremented, so a
            // letter with two attachment rows ends at 3 after this insert even if its stored count
            // had drifted. @lid is bound once and used by both statements.
            cmd.CommandText = @"INSERT INTO core_letterattachment (letter_id, file_name, file_path, file_size, file_type, created_at)
VALUES (@lid, @name, @path, @size, @type, @created);
UPDATE core_correspondence SET attachment_count = (SELECT COUNT(*) FROM core_letterattachment WHERE letter_id = @lid) WHERE id = @lid;";
            // FileName and FilePath are passed without a null fallback, which the NOT NULL columns
            // require. FileType falls back to ''.
            cmd.Parameters.AddWithValue("@lid", attachment.LetterId);
            cmd.Parameters.AddWithValue("@name", attachment.FileName);
            cmd.Parameters.AddWithValue("@path", attachment.FilePath);
            cmd.Parameters.AddWithValue("@size", attachment.FileSize);
            cmd.Parameters.AddWithValue("@type", attachment.FileType ?? "");
            cmd.Parameters.AddWithValue("@created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Public so callers outside the repository can record their own actions. It opens its own
        /// connection, so it works whether or not the caller has a connection open.
        /// </summary>
        public void AddAuditLog(string action, string details)
        {
            // Every failure, including failing to open the database, is caught and discarded, so
            // callers such as SaveLetter never fail because of logging.
            try
            {
                using var conn = Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"INSERT INTO core_auditlog_extended (action, timestamp, details, user_name, computer_name, ip_address)
VALUES (@act, @time, @det, @user, @comp, @ip);";
                cmd.Parameters.AddWithValue("@act", action);
                cmd.Parameters.AddWithValue("@time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@det", details);
                // The Windows or OS user name and machine name are recorded, not the CreatedBy
                // value of the letter being saved.
                cmd.Parameters.AddWithValue("@user", Environment.UserName);
                cmd.Parameters.AddWithValue("@comp", Environment.MachineName);
                // Always stores the loopback address. No network address is looked up.
                cmd.Parameters.AddWithValue("@ip", "127.0.0.1");
                cmd.ExecuteNonQuery();
            }
            catch
            {
                // Audit log errors do not disrupt UI
            }
        }

        /// <summary>
        /// Ordinals 0 to 25 must match the SELECT lists in GetLetters and GetLetterById. NULL text
        /// columns map to the same defaults SaveLetter writes, so a letter that is read and then
        /// saved again does not change those columns. Flag columns count as true only when they
        /// hold exactly 1.
        /// </summary>
        private static CorrespondenceLetter MapReaderToLetter(SqliteDataReader reader)
        {
            return new CorrespondenceLetter
            {
                Id = reader.GetInt64(0),
                LetterNumber = reader.IsDBNull(1) ? "" : reader.GetString(1),
                IncomingNumber = reader.IsDBNull(2) ? "" : reader.GetString(2),
                OutgoingNumber = reader.IsDBNull(3) ? "" : reader.GetString(3),
                LetterDate = reader.IsDBNull(4) ? "" : reader.GetString(4),
                FolderType = reader.IsDBNull(5) ? "صادره" : reader.GetString(5),
                RecipientOrg = reader.IsDBNull(6) ? "" : reader.GetString(6),
                RecipientDept = reader.IsDBNull(7) ? "" : reader.GetString(7),
                RecipientPerson = reader.IsDBNull(8) ? "" : reader.GetString(8),
                Subject = reader.IsDBNull(9) ? "" : reader.GetString(9),
                ReferenceNumber = reader.IsDBNull(10) ? "" : reader.GetString(10),
                ReferenceDate = reader.IsDBNull(11) ? "" : reader.GetString(11),
                Priority = reader.IsDBNull(12) ? "عادی" : reader.GetString(12),
                Confidentiality = reader.IsDBNull(13) ? "عادی" : reader.GetString(13),
                Category = reader.IsDBNull(14) ? "اداری" : reader.GetString(14),
                Body = reader.IsDBNull(15) ? "" : reader.GetString(15),
                InternalNotes = reader.IsDBNull(16) ? "" : reader.GetString(16),
                AttachmentPath = reader.IsDBNull(17) ? "" : reader.GetString(17),
                AttachmentCount = reader.IsDBNull(18) ? 0 : reader.GetInt32(18),
                Status = reader.IsDBNull(19) ? "پیش‌نویس" : reader.GetString(19),
                IsArchived = !reader.IsDBNull(20) && reader.GetInt32(20) == 1,
                IsDeleted = !reader.IsDBNull(21) && reader.GetInt32(21) == 1,
                IsFavorite = !reader.IsDBNull(22) && reader.GetInt32(22) == 1,
                CreatedBy = reader.IsDBNull(23) ? "اپراتور" : reader.GetString(23),
                CreatedAt = reader.IsDBNull(24) ? "" : reader.GetString(24),
                UpdatedAt = reader.IsDBNull(25) ? "" : reader.GetString(25)
            };
        }
    }
}

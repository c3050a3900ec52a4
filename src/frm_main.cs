/*
 * Builds the main window entirely in code: a toolbar, a letters tab with a folder list, filter bar
 * and grid, an archive tab of documents, and a status strip with a hidden update progress bar.
 * Letter data comes from the repository that the DatabaseService holds, and archive data from the
 * DatabaseService itself. Every change to a letter goes through the repository and is followed by
 * RefreshLetters, which rebuilds the folder labels with fresh counts and reloads the grid. Grid
 * rows carry their letter id or DocumentRow in Tag, and each action reads the current row's Tag
 * back instead of the visible cells.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;
using QuadaRel.Correspondence.UI;

namespace QuadaRel
{
    /// <summary>
    /// Main window: the folders of the correspondence with their counts, the letters of the
    /// chosen folder narrowed by search text, priority and category, and the actions on them; a
    /// second tab lists the archived documents and opens their recordings.
    /// </summary>
    internal sealed class frm_main : Form
    {
        /// <summary>
        /// Label shown in the folder list, the folder name GetLetters takes, and the key of
        /// GetFolderCounts; همه and وارده are not counted there, so their key is null.
        /// </summary>
        private static readonly (string Label, string Folder, string CountKey)[] Folders =
        {
            ("همه", "همه", null),
            ("پیش‌نویس‌ها", "پیش‌نویس", "پیش‌نویس‌ها"),
            ("نامه‌های صادره", "صادره", "نامه‌های صادره"),
            ("وارده", "وارده", null),
            ("ارسالی", "ارسالی", "ارسالی"),
            ("آرشیو شده", "آرشیو", "آرشیو شده"),
            ("سطل زباله", "سطل زباله", "سطل زباله")
        };

        private readonly AuthService _auth;
        private readonly DatabaseService _db;
        /// <summary>
        /// The same repository instance that DatabaseService built at startup, so the schema it
        /// created is already in place for every letter, count and template call made here.
        /// </summary>
        private readonly CorrespondenceRepository _repo;
        // One profile for the window's life, so the number series go on from letter to letter.
        private readonly OfficeProfile _office = new OfficeProfile();

        /// <summary>
        /// Its items are added in the order of Folders, so a selected index here is an index into
        /// Folders.
        /// </summary>
        private readonly ListBox _lstFolders = new ListBox();
        private readonly DataGridView _gridLetters = new DataGridView();
        private readonly DataGridView _gridDocuments = new DataGridView();
        private readonly TextBox _txtSearch = new TextBox();
        private readonly ComboBox _cmbPriority = new ComboBox();
        private readonly ComboBox _cmbCategory = new ComboBox();
        private readonly ToolStripStatusLabel _lblStatus = new ToolStripStatusLabel();
        /// <summary>
        /// Hidden until OnCheckUpdate starts a download and hidden again when
        /// DownloadAndInstallAsync returns.
        /// </summary>
        private readonly ToolStripProgressBar _updateProgress = new ToolStripProgressBar { Visible = false, Width = 220 };

        // Set while the folder list is rebuilt, so its selection events do not reload the letters
        // a second time.
        private bool _refreshingFolders;

        public frm_main(AuthService auth, DatabaseService db)
        {
            _auth = auth;
            _db = db;
            _repo = db.Correspondence;

            Text = "سامانه مکاتبات دفترخانه";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1180, 760);
            // RightToLeft together with RightToLeftLayout mirrors the whole form for Persian text,
            // putting the folder list on the right.
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            BackColor = AppUiTheme.Surface;
            Font = AppUiTheme.UiFont(9.5f);
            AppBranding.ApplyFormIcon(this);

            // Without RightToLeftLayout the tab headers would stay left-aligned inside the
            // mirrored form.
            var tabs = new TabControl { Dock = DockStyle.Fill, RightToLeftLayout = true };
            var tabLetters = new TabPage("مکاتبات") { BackColor = AppUiTheme.Surface };
            tabLetters.Controls.Add(BuildLettersPage());
            tabs.TabPages.Add(tabLetters);
            var tabArchive = new TabPage("بایگانی اسناد") { BackColor = AppUiTheme.Surface };
            tabArchive.Controls.Add(BuildArchivePage());
            tabs.TabPages.Add(tabArchive);

            var status = new StatusStrip { BackColor = AppUiTheme.StatusBarBg };
            status.Items.Add(_lblStatus);
            status.Items.Add(_updateProgress);

            // Fill is added before the bars so the tool and status bars dock first.
            Controls.Add(tabs);
            Controls.Add(BuildToolBar());
            Controls.Add(status);

            // The list is still unselected here, so RefreshFolders restores index -1 and loads
            // nothing.
            RefreshFolders();
            // Selecting index 0 after the refresh, with the guard flag cleared, fires
            // SelectedIndexChanged once and loads the همه folder.
            _lstFolders.SelectedIndex = 0;
            // Documents are read only here, once per window; nothing in this form reloads them
            // later.
            LoadDocuments();
        }

        private ToolStrip BuildToolBar()
        {
            var bar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Padding = new Padding(6), BackColor = AppUiTheme.TabBar, Font = AppUiTheme.UiFont(9.5f) };
            // Passing null lets the editor number and date a new outgoing letter itself.
            bar.Items.Add(new ToolStripButton("نامه صادره جدید", null, (_, _) => OpenEditor(null)) { Font = AppUiTheme.UiFontBold(9.5f) });
            bar.Items.Add(new ToolStripButton("ثبت نامه وارده", null, (_, _) => OnNewIncoming()));
            bar.Items.Add(new ToolStripButton("باز کردن نامه", null, (_, _) => OnOpenSelected()));
            bar.Items.Add(new ToolStripSeparator());

            var move = new ToolStripDropDownButton("انتقال به پوشه");
            // These are the stored folder names, the same as the Folder values in Folders, minus
            // همه, which is not a real folder.
            foreach (var folder in new[] { "صادره", "وارده", "پیش‌نویس", "ارسالی", "آرشیو", "سطل زباله" })
            {
                // Each loop iteration has its own folder variable in C# 5 and later, so each menu
                // item moves to its own folder rather than the last one.
                move.DropDownItems.Add(folder, null, (_, _) => OnMoveSelected(folder));
            }
            bar.Items.Add(move);
            bar.Items.Add(new ToolStripButton("حذف دائمی", null, (_, _) => OnDeleteSelected()) { ForeColor = AppUiTheme.Danger });
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(new ToolStripButton("مدیریت الگوها", null, (_, _) =>
            {
                // The using block disposes the manager as soon as its dialog closes.
                using (var manager = new TemplateManagerForm(_repo)) manager.ShowDialog(this);
            }));
            bar.Items.Add(new ToolStripButton("بررسی بروزرسانی", null, (_, _) => OnCheckUpdate()));
            bar.Items.Add(new ToolStripButton("عیب‌یابی PDF", null, (_, _) => OnPdfDiagnostic()));
            return bar;
        }

        private Control BuildLettersPage()
        {
            var split = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Padding = new Padding(8) };
            // The folder column is fixed at 210 pixels and the letters panel takes all remaining
            // width.
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210f));
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            _lstFolders.Dock = DockStyle.Fill;
            _lstFolders.Font = AppUiTheme.UiFont(10.5f);
            _lstFolders.ItemHeight = 28;
            _lstFolders.BorderStyle = BorderStyle.None;
            _lstFolders.SelectedIndexChanged += (_, _) =>
            {
                // Skips the reload while RefreshFolders is clearing and refilling the list,
                // because RefreshLetters calls LoadLetters itself afterwards.
                if (!_refreshingFolders) LoadLetters();
            };
            split.Controls.Add(_lstFolders, 0, 0);

            var right = new Panel { Dock = DockStyle.Fill };

            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, FlowDirection = FlowDirection.RightToLeft, BackColor = AppUiTheme.Card, Padding = new Padding(4) };
            _txtSearch.Width = 260;
            // Each keystroke runs a new query through LoadLetters, with no delay between them.
            _txtSearch.TextChanged += (_, _) => LoadLetters();
            _cmbPriority.DropDownStyle = ComboBoxStyle.DropDownList;
            // The handler is attached only after SelectedIndex is set to 0, so building the window
            // does not trigger a reload; the first item, همه, is passed to GetLetters like any
            // other choice.
            _cmbPriority.Items.AddRange(new object[] { "همه", "عادی", "فوری", "آنی" });
            _cmbPriority.SelectedIndex = 0;
            _cmbPriority.SelectedIndexChanged += (_, _) => LoadLetters();
            _cmbCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbCategory.Items.AddRange(new object[] { "همه", "اداری", "ثبتی", "قضایی", "مالیاتی", "شهرداری", "سایر" });
            _cmbCategory.SelectedIndex = 0;
            _cmbCategory.SelectedIndexChanged += (_, _) => LoadLetters();
            filters.Controls.Add(new Label { Text = "جستجو:", AutoSize = true, Margin = new Padding(4, 8, 4, 0) });
            filters.Controls.Add(_txtSearch);
            filters.Controls.Add(new Label { Text = "اولویت:", AutoSize = true, Margin = new Padding(12, 8, 4, 0) });
            filters.Controls.Add(_cmbPriority);
            filters.Controls.Add(new Label { Text = "دسته‌بندی:", AutoSize = true, Margin = new Padding(12, 8, 4, 0) });
            filters.Controls.Add(_cmbCategory);

            StyleGrid(_gridLetters);
            _gridLetters.Columns.Add("Number", "شماره");
            _gridLetters.Columns.Add("Date", "تاریخ");
            _gridLetters.Columns.Add("Folder", "پوشه");
            // LoadLetters fills this column from RecipientOrg for every letter, incoming or
            // outgoing.
            _gridLetters.Columns.Add("Recipient", "گیرنده / فرستنده");
            _gridLetters.Columns.Add("Subject", "موضوع");
            _gridLetters.Columns.Add("Priority", "اولویت");
            _gridLetters.Columns.Add("Status", "وضعیت");
            // Under Fill sizing the default weight is 100, so Subject gets 2.6 times and Recipient
            // 1.6 times the width of an ordinary column.
            _gridLetters.Columns["Subject"].FillWeight = 260;
            _gridLetters.Columns["Recipient"].FillWeight = 160;
            _gridLetters.CellDoubleClick += (_, e) =>
            {
                // RowIndex is -1 for a double-click on the header, which must not open a letter.
                if (e.RowIndex >= 0) OnOpenSelected();
            };

            // Fill first, then the top filter bar, so the bar docks above the grid.
            right.Controls.Add(_gridLetters);
            // Fill is added first and the top filter bar after it, so the bar docks above the grid
            // instead of being covered.
            right.Controls.Add(filters);
            split.Controls.Add(right, 1, 0);
            return split;
        }

        private Control BuildArchivePage()
        {
            var page = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            var actions = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 46, FlowDirection = FlowDirection.RightToLeft, BackColor = AppUiTheme.Card, Padding = new Padding(4) };
            var btnRecordings = new Button { Text = "ضبط‌های سند", Width = 150, Height = 34, FlatStyle = FlatStyle.Flat, BackColor = AppUiTheme.Primary, ForeColor = Color.White, Font = AppUiTheme.UiFontBold(9.5f) };
            btnRecordings.FlatAppearance.BorderSize = 0;
            btnRecordings.Click += (_, _) => OnPickRecording();
            actions.Controls.Add(btnRecordings);

            StyleGrid(_gridDocuments);
            _gridDocuments.Columns.Add("Number", "شماره سند");
            _gridDocuments.Columns.Add("Title", "عنوان");
            _gridDocuments.Columns.Add("Parties", "طرفین");
            _gridDocuments.Columns.Add("CreatedAt", "تاریخ");
            _gridDocuments.Columns["Title"].FillWeight = 200;
            _gridDocuments.Columns["Parties"].FillWeight = 200;
            // The same header check as the letters grid: only a double-click on a data row opens
            // the picker.
            _gridDocuments.CellDoubleClick += (_, e) =>
            {
                if (e.RowIndex >= 0) OnPickRecording();
            };

            // Same docking order as the letters page: Fill first, then the top action bar.
            page.Controls.Add(_gridDocuments);
            page.Controls.Add(actions);
            return page;
        }

        private static void StyleGrid(DataGridView grid)
        {
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            // Full-row, single selection keeps CurrentRow as the one row whose Tag every toolbar
            // action reads.
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = Color.White;
            grid.BorderStyle = BorderStyle.None;
            grid.GridColor = AppUiTheme.BorderSubtle;
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersDefaultCellStyle.BackColor = AppUiTheme.GridHeader;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            grid.ColumnHeadersDefaultCellStyle.Font = AppUiTheme.UiFontBold(9.5f);
            grid.ColumnHeadersHeight = 34;
            grid.DefaultCellStyle.ForeColor = AppUiTheme.TextPrimary;
            grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            grid.DefaultCellStyle.SelectionForeColor = AppUiTheme.TextPrimary;
            grid.RowTemplate.Height = 30;
        }

        /// <summary>
        /// Rebuilds the folder labels from GetFolderCounts and keeps the selected folder.
        /// </summary>
        private void RefreshFolders()
        {
            // Counts are read before the list is cleared, so a failing query leaves the old labels
            // in place.
            var counts = _repo.GetFolderCounts();
            // Clearing the items resets the selection to -1, so it is saved first and put back
            // below.
            var selected = _lstFolders.SelectedIndex;
            _refreshingFolders = true;
            try
            {
                _lstFolders.Items.Clear();
                foreach (var f in Folders)
                {
                    _lstFolders.Items.Add(f.CountKey == null ? f.Label : $"{f.Label} ({counts[f.CountKey]})");
                }
                // Restoring the index fires SelectedIndexChanged, but the flag is still set, so
                // the letters are not reloaded here.
                _lstFolders.SelectedIndex = selected;
            }
            finally
            {
                // The finally clears the flag even if filling the list throws, so later clicks on
                // the list still reload letters.
                _refreshingFolders = false;
            }
        }

        private void LoadLetters()
        {
            // With no selection, index -1, the letters of همه are loaded rather than indexing
            // Folders with -1.
            var folder = _lstFolders.SelectedIndex < 0 ? "همه" : Folders[_lstFolders.SelectedIndex].Folder;
            // SelectedItem is null-checked so an empty combo passes null instead of throwing.
            var letters = _repo.GetLetters(folder, _txtSearch.Text, _cmbPriority.SelectedItem?.ToString(), _cmbCategory.SelectedItem?.ToString());

            _gridLetters.Rows.Clear();
            foreach (var l in letters)
            {
                // Rows.Add returns the new row's index, which is then used to attach the letter's
                // Id.
                var row = _gridLetters.Rows.Add(l.LetterNumber, l.LetterDate, l.FolderType, l.RecipientOrg, l.Subject, l.Priority, l.Status);
                // The Id is stored as a boxed long, the type SelectedLetterId pattern-matches on.
                _gridLetters.Rows[row].Tag = l.Id;
            }
            // The status bar shows how many letters passed the current folder and filters, not the
            // total.
            _lblStatus.Text = $"{letters.Count} نامه";
        }

        private void RefreshLetters()
        {
            RefreshFolders();
            LoadLetters();
        }

        /// <summary>
        /// The id of the letter selected in the grid, or null with a hint when none is.
        /// </summary>
        private long? SelectedLetterId()
        {
            // A missing current row, or a Tag that is not a long, falls through to the hint and
            // yields null.
            if (_gridLetters.CurrentRow?.Tag is long id) return id;
            MessageBox.Show("ابتدا یک نامه را از فهرست انتخاب کنید.", "توجه", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        /// <summary>
        /// With no letter the editor numbers and dates a new outgoing one itself. The list and
        /// counts refresh only when the editor saved.
        /// </summary>
        private void OpenEditor(CorrespondenceLetter letter)
        {
            // Every editor gets the one shared _office profile, so numbers keep their series
            // across letters.
            using (var editor = new LetterEditorForm(_repo, _office, letter))
            {
                // Cancelling the editor leaves the folder counts and grid untouched.
                if (editor.ShowDialog(this) == DialogResult.OK) RefreshLetters();
            }
        }

        private void OnNewIncoming()
        {
            // The incoming number is taken from the shared profile before the editor opens, and
            // used for both LetterNumber and IncomingNumber.
            var number = AutoNumberingService.GenerateIncomingNumber(_office);
            // The letter keeps Id zero, so it is new and not yet in the repository.
            OpenEditor(new CorrespondenceLetter
            {
                FolderType = "وارده",
                LetterNumber = number,
                IncomingNumber = number,
                LetterDate = AutoNumberingService.GetCurrentJalaliDate()
            });
        }

        private void OnOpenSelected()
        {
            var id = SelectedLetterId();
            if (id == null) return;
            var letter = _repo.GetLetterById(id.Value);
            // A null result from GetLetterById opens nothing and shows no message.
            if (letter != null) OpenEditor(letter);
        }

        private void OnMoveSelected(string folder)
        {
            var id = SelectedLetterId();
            if (id == null) return;
            // After the move the counts and the grid are both rebuilt, since the letter may leave
            // the folder being shown.
            _repo.MoveToFolder(id.Value, folder);
            RefreshLetters();
        }

        private void OnDeleteSelected()
        {
            var id = SelectedLetterId();
            if (id == null) return;
            // Anything but Yes, including closing the box, cancels before the repository is
            // touched.
            if (MessageBox.Show("این نامه برای همیشه حذف شود؟", "تایید حذف", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            _repo.DeletePermanently(id.Value);
            RefreshLetters();
        }

        private void LoadDocuments()
        {
            _gridDocuments.Rows.Clear();
            foreach (var doc in _db.GetDocuments())
            {
                var row = _gridDocuments.Rows.Add(doc.Number, doc.Title, doc.Parties, doc.CreatedAt);
                // The whole DocumentRow is kept in Tag, so OnPickRecording has both its Id and
                // Number without another query.
                _gridDocuments.Rows[row].Tag = doc;
            }
        }

        /// <summary>
        /// The picker only reports the choice: deleting the file and its row, or playing the
        /// video with the system's player, happens here.
        /// </summary>
        private void OnPickRecording()
        {
            // A missing current row or a Tag that is not a DocumentRow shows the hint and stops.
            if (!(_gridDocuments.CurrentRow?.Tag is DocumentRow doc))
            {
                MessageBox.Show("ابتدا یک سند را از فهرست انتخاب کنید.", "توجه", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Recordings are read fresh from the database each time the picker opens, so a
            // deletion shows up on the next open.
            using (var picker = new ArchiveRecordingPickerForm(doc.Number, _db.GetRecordings(doc.Id)))
            {
                // Cancelling, or confirming with no recording chosen, ends here with nothing done.
                if (picker.ShowDialog(this) != DialogResult.OK || picker.SelectedRecording == null) return;
                var recording = picker.SelectedRecording;
                try
                {
                    if (picker.DeleteRequested)
                    {
                        // The file is deleted before the row; if deleting the file throws, the
                        // catch below runs and the row stays. A file that is already missing does
                        // not block removing the row.
                        if (File.Exists(recording.VideoPath)) File.Delete(recording.VideoPath);
                        _db.DeleteRecording(recording.Id);
                        MessageBox.Show("ویدیو و رکورد آن حذف شد.", "حذف", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // UseShellExecute is needed to open a video path with the program the
                        // system associates with it, instead of trying to run it as an executable.
                        Process.Start(new ProcessStartInfo(recording.VideoPath) { UseShellExecute = true });
                    }
                }
                catch (Exception ex)
                {
                    // Failures from either branch are logged with the video path and shown to the
                    // user with the exception message.
                    AppDiagnostics.LogError("Archive recording action failed: " + recording.VideoPath, ex);
                    MessageBox.Show("انجام عملیات روی ویدیو ناموفق بود:" + Environment.NewLine + ex.Message, "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A found update is offered with its notes; on Yes it downloads with its progress in the
        /// status bar, and after a successful start of the installer the program closes so the
        /// installer can replace its files.
        /// </summary>
        private async void OnCheckUpdate()
        {
            // A new UpdateService is made for each check and gets _db, from which it can read the
            // configured feed.
            var updater = new UpdateService(_db);
            var info = await updater.CheckAsync();
            // A null result means there is nothing to offer, and the user is told so.
            if (info == null)
            {
                MessageBox.Show("نسخه جدیدتری برای بروزرسانی در دسترس نیست.", "بروزرسانی", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The release notes are shown as they come from the feed, between the version line and
            // the question.
            var question = "نسخه " + info.Version + " در دسترس است." + Environment.NewLine + info.ReleaseNotes + Environment.NewLine + Environment.NewLine + "دانلود و نصب شود؟";
            if (MessageBox.Show(question, "بروزرسانی", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            _updateProgress.Visible = true;
            // Progress is created on the UI thread, so its reports arrive there too.
            var progress = new Progress<UpdateProgressInfo>(p =>
            {
                // While the size is unknown the bar switches to marquee; otherwise it is a normal
                // filling bar.
                _updateProgress.Style = p.Indeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                // Percent is applied only for determinate reports and must lie in the bar's range,
                // 0 to 100 by default, or setting Value throws.
                if (!p.Indeterminate) _updateProgress.Value = p.Percent;
                _lblStatus.Text = p.Status;
            });
            // The window stays responsive during the download because this method awaits instead
            // of blocking.
            var result = await updater.DownloadAndInstallAsync(info, progress);
            _updateProgress.Visible = false;

            // The same box shows success or failure, with only the icon differing.
            MessageBox.Show(result.Message, "بروزرسانی", MessageBoxButtons.OK, result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            if (result.Success) Close();
        }

        /// <summary>
        /// Shows DumpPdf's text for a chosen file; DumpPdf never throws, so a file that is not a
        /// PDF shows its error text instead.
        /// </summary>
        private void OnPdfDiagnostic()
        {
            // The filter shows only .pdf files, though a file of any type can still be typed in by
            // name.
            using (var ofd = new OpenFileDialog { Filter = "فایل PDF (*.pdf)|*.pdf" })
            {
                if (ofd.ShowDialog(this) != DialogResult.OK) return;
                var dump = PdfDiagnosticTool.DumpPdf(ofd.FileName);
                using (var dialog = new Form
                {
                    Text = "عیب‌یابی PDF - " + Path.GetFileName(ofd.FileName),
                    ClientSize = new Size(760, 520),
                    StartPosition = FormStartPosition.CenterParent,
                    MinimizeBox = false,
                    RightToLeft = RightToLeft.Yes,
                    RightToLeftLayout = true,
                    Font = AppUiTheme.UiFont(9.5f)
                })
                {
                    // The dump is English diagnostic text, so it reads left to right.
                    dialog.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, RightToLeft = RightToLeft.No, BackColor = Color.White, Text = dump });
                    // The dialog is modal, owned by the main window and disposed by its using
                    // block once closed.
                    dialog.ShowDialog(this);
                }
            }
        }
    }
}

/*
 * Edits one correspondence letter. The constructor takes a repository, an office profile and an
 * optional existing letter; without one, it starts a new outgoing letter dated today with a
 * generated number. SaveFieldsToLetter copies the on-screen fields back into that letter, and it
 * runs before every save, auto-save, print, export and template render, so those steps see what is
 * on screen. Attachments added by drag-and-drop or the file dialog are shown by name and collect
 * their paths in a pending list until StoreNewAttachments hands them to the repository with the
 * letter's id. A one-minute timer saves silently, and Ctrl+S and Ctrl+P call the same handlers as
 * the toolbar buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;

namespace QuadaRel.Correspondence.UI
{
    /// <summary>
    /// ویرایشگر هوشمند نامه با رابط نواری (Ribbon)، درج قالب‌های پویا،
    /// ذخیره‌سازی خودکار، و پشتیبانی از ورودی متن فارسی (RTL).
    /// </summary>
    internal class LetterEditorForm : Form
    {
        /// <summary>
        /// Source of templates and organization names for the lists, and the target of SaveLetter
        /// and AddAttachment.
        /// </summary>
        private readonly CorrespondenceRepository _repo;
        /// <summary>
        /// Passed unchanged to number generation, template rendering, print preview and image
        /// export.
        /// </summary>
        private readonly OfficeProfile _office;
        /// <summary>
        /// The one letter this form edits, also returned by SavedLetter. The controls are copied
        /// into it only by SaveFieldsToLetter, so between calls it can lag behind what the user has
        /// typed.
        /// </summary>
        private CorrespondenceLetter _letter;

        /// <summary>
        /// Created in SetupAutoSaveTimer with the components container as its owner, so disposing
        /// the form also disposes the timer.
        /// </summary>
        private Timer _autoSaveTimer;
        private ToolStrip _ribbonBar;
        private ToolStripButton _btnSave, _btnPrint, _btnExportPdf;
        private ToolStripComboBox _cmbTemplates;
        private ToolStripButton _btnBold, _btnItalic, _btnUnderline, _btnAlignRight, _btnAlignCenter, _btnAlignLeft;
        private ToolStripComboBox _cmbFontName, _cmbFontSize;

        private TextBox _txtLetterNumber, _txtIncomingNumber, _txtOutgoingNumber, _txtLetterDate;
        private ComboBox _cmbFolderType, _cmbRecipientOrg;
        private TextBox _txtRecipientDept, _txtRecipientPerson, _txtSubject;
        private TextBox _txtReferenceNumber, _txtReferenceDate;
        private ComboBox _cmbPriority, _cmbConfidentiality, _cmbCategory;
        private RichTextBox _rtbBody;
        private ListBox _lstAttachments;
        private TextBox _txtInternalNotes;
        private Label _lblAutoSaveStatus;
        // Full paths of the files added since the last save; StoreNewAttachments hands them to
        // the repository once the letter has its id.
        private readonly List<string> _newAttachmentPaths = new List<string>();

        /// <summary>
        /// Created in InitializeComponent. It must exist before SetupAutoSaveTimer runs, and
        /// Dispose releases everything it owns.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The same instance the form edited. After OnSaveClick it carries the Id returned by the
        /// repository.
        /// </summary>
        public CorrespondenceLetter SavedLetter => _letter;

        /// <summary>
        /// The order of steps matters. InitializeComponent creates components for the timer. _repo
        /// and _letter must be set before BuildEditorUI, which reads templates and organizations
        /// and puts the letter number in the title. The controls must exist before LoadDataToFields
        /// fills them.
        /// </summary>
        public LetterEditorForm(CorrespondenceRepository repo, OfficeProfile office, CorrespondenceLetter letter = null)
        {
            InitializeComponent();
            _repo = repo;
            _office = office;
            // A new letter gets today's Jalali date, the outgoing folder type and a number from
            // AutoNumberingService based on the office profile. Every other property is left at
            // its model default.
            _letter = letter ?? new CorrespondenceLetter
            {
                LetterDate = AutoNumberingService.GetCurrentJalaliDate(),
                FolderType = "صادره",
                LetterNumber = AutoNumberingService.GenerateOutgoingNumber(office)
            };
            BuildEditorUI();
            LoadDataToFields();
            SetupAutoSaveTimer();
            SetupKeyboardShortcuts();
        }

        private void BuildEditorUI()
        {
            Text = "ویرایشگر هوشمند نامه رسمی - " + _letter.LetterNumber;
            Size = new Size(1100, 780);
            StartPosition = FormStartPosition.CenterScreen;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            Font = new Font("Tahoma", 9.5f);
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            // The grid has four rows: the toolbar at its natural height, a fixed 185-pixel header
            // of fields, the editor taking all remaining height, and a 30-pixel status bar.
            TableLayoutPanel mainLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 185f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));

            _ribbonBar = new ToolStrip { Padding = new Padding(6), BackColor = Color.FromArgb(241, 245, 249) };
            _btnSave = new ToolStripButton("💾 ذخیره (Ctrl+S)", null, OnSaveClick) { Font = new Font("Tahoma", 9.5f, FontStyle.Bold) };
            _btnPrint = new ToolStripButton("🖨️ چاپ (Ctrl+P)", null, OnPrintClick);
            _btnExportPdf = new ToolStripButton("📄 خروجی تصویر/PDF", null, OnExportClick);

            // DropDownList limits the choice to listed entries. Entry 0 is a prompt that
            // OnRibbonTemplateSelected ignores.
            _cmbTemplates = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbTemplates.Items.Add("-- درج متن از الگوی آماده --");
            // Template titles are added after the prompt, so any index of 1 or more is a template
            // title.
            PopulateTemplatesInRibbon();
            // The handler is attached only after the list is filled, so populating it does not
            // trigger a template insert.
            _cmbTemplates.SelectedIndexChanged += OnRibbonTemplateSelected;

            _btnBold = new ToolStripButton("B", null, (s, e) => ToggleStyle(FontStyle.Bold)) { Font = new Font("Times New Roman", 10f, FontStyle.Bold) };
            _btnItalic = new ToolStripButton("I", null, (s, e) => ToggleStyle(FontStyle.Italic)) { Font = new Font("Times New Roman", 10f, FontStyle.Italic) };
            _btnUnderline = new ToolStripButton("U", null, (s, e) => ToggleStyle(FontStyle.Underline)) { Font = new Font("Times New Roman", 10f, FontStyle.Underline) };
            // Alignment applies to the paragraphs the selection touches in the rich text body.
            _btnAlignRight = new ToolStripButton("راست‌چین", null, (s, e) => _rtbBody.SelectionAlignment = HorizontalAlignment.Right);
            _btnAlignCenter = new ToolStripButton("وسط‌چین", null, (s, e) => _rtbBody.SelectionAlignment = HorizontalAlignment.Center);
            _btnAlignLeft = new ToolStripButton("چپ‌چین", null, (s, e) => _rtbBody.SelectionAlignment = HorizontalAlignment.Left);

            _cmbFontName = new ToolStripComboBox();
            _cmbFontName.Items.AddRange(new object[] { "Tahoma", "B Nazanin", "B Lotus", "Segoe UI Variable Display", "Courier New" });
            // The initial index is set before the change handler is attached, so the default
            // choice does not rewrite the body's font.
            _cmbFontName.SelectedIndex = 0;
            _cmbFontName.SelectedIndexChanged += (s, e) => ApplyFontChange();

            _cmbFontSize = new ToolStripComboBox();
            _cmbFontSize.Items.AddRange(new object[] { "9", "10", "11", "12", "14", "16", "18", "20" });
            // Index 2 is "11", which matches the body's default 11-point size.
            _cmbFontSize.SelectedIndex = 2;
            _cmbFontSize.SelectedIndexChanged += (s, e) => ApplyFontChange();

            _ribbonBar.Items.Add(_btnSave);
            _ribbonBar.Items.Add(new ToolStripSeparator());
            _ribbonBar.Items.Add(_btnPrint);
            _ribbonBar.Items.Add(_btnExportPdf);
            _ribbonBar.Items.Add(new ToolStripSeparator());
            _ribbonBar.Items.Add(new ToolStripLabel("الگو:"));
            _ribbonBar.Items.Add(_cmbTemplates);
            _ribbonBar.Items.Add(new ToolStripSeparator());
            _ribbonBar.Items.Add(_cmbFontName);
            _ribbonBar.Items.Add(_cmbFontSize);
            _ribbonBar.Items.Add(_btnBold);
            _ribbonBar.Items.Add(_btnItalic);
            _ribbonBar.Items.Add(_btnUnderline);
            _ribbonBar.Items.Add(new ToolStripSeparator());
            _ribbonBar.Items.Add(_btnAlignRight);
            _ribbonBar.Items.Add(_btnAlignCenter);
            _ribbonBar.Items.Add(_btnAlignLeft);

            Panel headerPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(248, 250, 252), Padding = new Padding(8) };
            // Six columns alternate a fixed-width label column with a percentage field column, and
            // the three field columns share 25, 40 and 35 percent of the remaining width.
            TableLayoutPanel fieldsGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 6, RowCount = 5 };
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90f));
            fieldsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));

            fieldsGrid.Controls.Add(new Label { Text = "شماره نامه:", Anchor = AnchorStyles.Left }, 0, 0);
            _txtLetterNumber = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtLetterNumber, 1, 0);
            fieldsGrid.Controls.Add(new Label { Text = "تاریخ نامه:", Anchor = AnchorStyles.Left }, 2, 0);
            _txtLetterDate = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtLetterDate, 3, 0);
            fieldsGrid.Controls.Add(new Label { Text = "نوع نامه:", Anchor = AnchorStyles.Left }, 4, 0);
            _cmbFolderType = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbFolderType.Items.AddRange(new object[] { "صادره", "وارده", "پیش‌نویس" });
            _cmbFolderType.SelectedIndex = 0; fieldsGrid.Controls.Add(_cmbFolderType, 5, 0);

            fieldsGrid.Controls.Add(new Label { Text = "سازمان گیرنده:", Anchor = AnchorStyles.Left }, 0, 1);
            _cmbRecipientOrg = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDown };
            PopulateOrganizations();
            fieldsGrid.Controls.Add(_cmbRecipientOrg, 1, 1);
            fieldsGrid.Controls.Add(new Label { Text = "بخش / اداره:", Anchor = AnchorStyles.Left }, 2, 1);
            _txtRecipientDept = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtRecipientDept, 3, 1);
            fieldsGrid.Controls.Add(new Label { Text = "نام مسئول:", Anchor = AnchorStyles.Left }, 4, 1);
            _txtRecipientPerson = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtRecipientPerson, 5, 1);

            fieldsGrid.Controls.Add(new Label { Text = "موضوع نامه:", Anchor = AnchorStyles.Left }, 0, 2);
            // The subject spans columns 1 to 3, giving it both field widths plus the middle label
            // column.
            _txtSubject = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtSubject, 1, 2); fieldsGrid.SetColumnSpan(_txtSubject, 3);
            fieldsGrid.Controls.Add(new Label { Text = "دسته‌بندی:", Anchor = AnchorStyles.Left }, 4, 2);
            _cmbCategory = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbCategory.Items.AddRange(new object[] { "اداری", "ثبتی", "قضایی", "مالیاتی", "شهرداری", "سایر" });
            _cmbCategory.SelectedIndex = 0; fieldsGrid.Controls.Add(_cmbCategory, 5, 2);

            fieldsGrid.Controls.Add(new Label { Text = "شماره پیرو/عطف:", Anchor = AnchorStyles.Left }, 0, 3);
            _txtReferenceNumber = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtReferenceNumber, 1, 3);
            fieldsGrid.Controls.Add(new Label { Text = "تاریخ پیرو:", Anchor = AnchorStyles.Left }, 2, 3);
            _txtReferenceDate = new TextBox { Dock = DockStyle.Fill }; fieldsGrid.Controls.Add(_txtReferenceDate, 3, 3);
            fieldsGrid.Controls.Add(new Label { Text = "اولویت:", Anchor = AnchorStyles.Left }, 4, 3);
            _cmbPriority = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbPriority.Items.AddRange(new object[] { "عادی", "فوری", "آنی" }); _cmbPriority.SelectedIndex = 0;
            _cmbConfidentiality = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbConfidentiality.Items.AddRange(new object[] { "عادی", "محرمانه", "سری" }); _cmbConfidentiality.SelectedIndex = 0;
            // Priority fills the last cell of row 3, so confidentiality and its label move to the
            // start of row 4.
            fieldsGrid.Controls.Add(_cmbPriority, 5, 3);
            fieldsGrid.Controls.Add(new Label { Text = "محرمانگی:", Anchor = AnchorStyles.Left }, 0, 4);
            fieldsGrid.Controls.Add(_cmbConfidentiality, 1, 4);

            headerPanel.Controls.Add(fieldsGrid);

            // Panel1 holds the letter body and Panel2 holds attachments and notes. The split
            // starts 800 pixels from the edge.
            SplitContainer splitter = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 800, Padding = new Padding(6) };
            _rtbBody = new RichTextBox { Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes, Font = new Font("Tahoma", 11f), Padding = new Padding(12) };
            splitter.Panel1.Controls.Add(_rtbBody);

            Panel attPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4) };
            Label lblAtt = new Label { Text = "📎 پیوست‌ها (Drag & Drop):", Dock = DockStyle.Top, Height = 22, Font = new Font("Tahoma", 9f, FontStyle.Bold) };
            _lstAttachments = new ListBox { Dock = DockStyle.Top, Height = 180, AllowDrop = true };
            _lstAttachments.DragEnter += OnAttDragEnter;
            _lstAttachments.DragDrop += OnAttDragDrop;
            Button btnAddAtt = new Button { Text = "➕ افزودن فایل پیوست", Dock = DockStyle.Top, Height = 32 };
            btnAddAtt.Click += OnAddAttClick;
            Label lblNotes = new Label { Text = "📝 یادداشت‌های داخلی:", Dock = DockStyle.Top, Height = 22, Font = new Font("Tahoma", 9f, FontStyle.Bold) };
            _txtInternalNotes = new TextBox { Dock = DockStyle.Fill, Multiline = true };

            // Docked controls are laid out in reverse order of adding. The title label, added
            // last, sits at the very top, followed by the list, the add button and the notes
            // label, and the Fill notes box takes what is left.
            attPanel.Controls.Add(_txtInternalNotes);
            attPanel.Controls.Add(lblNotes);
            attPanel.Controls.Add(btnAddAtt);
            attPanel.Controls.Add(_lstAttachments);
            attPanel.Controls.Add(lblAtt);
            splitter.Panel2.Controls.Add(attPanel);

            StatusStrip statusStrip = new StatusStrip { BackColor = Color.FromArgb(241, 245, 249) };
            _lblAutoSaveStatus = new Label { Text = "وضعیت: آماده | ذخیره‌سازی خودکار فعال است.", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            // A plain Label is hosted in the status strip so the auto-save tick can update it
            // through its Text.
            statusStrip.Items.Add(new ToolStripControlHost(_lblAutoSaveStatus));

            mainLayout.Controls.Add(_ribbonBar, 0, 0);
            mainLayout.Controls.Add(headerPanel, 0, 1);
            mainLayout.Controls.Add(splitter, 0, 2);
            mainLayout.Controls.Add(statusStrip, 0, 3);
            Controls.Add(mainLayout);
        }

        private void PopulateTemplatesInRibbon()
        {
            // Only titles are listed. OnRibbonTemplateSelected looks the template up again by
            // title, so with duplicate titles the first match wins.
            foreach (var t in _repo.GetTemplates()) _cmbTemplates.Items.Add(t.Title);
        }

        private void PopulateOrganizations()
        {
            // Only names are listed. The DropDown style also accepts typed names that are not in
            // the list, and SaveFieldsToLetter reads Text, not SelectedItem.
            foreach (var org in _repo.GetOrganizations()) _cmbRecipientOrg.Items.Add(org.Name);
        }

        /// <summary>
        /// Copies every letter property into its control, and rebuilds the attachment list from the
        /// file names of the letter's stored attachments.
        /// </summary>
        private void LoadDataToFields()
        {
            _txtLetterNumber.Text = _letter.LetterNumber;
            _txtLetterDate.Text = _letter.LetterDate;
            _cmbFolderType.SelectedItem = _letter.FolderType;
            _cmbRecipientOrg.Text = _letter.RecipientOrg;
            _txtRecipientDept.Text = _letter.RecipientDept;
            _txtRecipientPerson.Text = _letter.RecipientPerson;
            _txtSubject.Text = _letter.Subject;
            _txtReferenceNumber.Text = _letter.ReferenceNumber;
            _txtReferenceDate.Text = _letter.ReferenceDate;
            _cmbPriority.SelectedItem = _letter.Priority;
            _cmbConfidentiality.SelectedItem = _letter.Confidentiality;
            _cmbCategory.SelectedItem = _letter.Category;
            _rtbBody.Text = _letter.Body;
            _txtInternalNotes.Text = _letter.InternalNotes;
            _lstAttachments.Items.Clear();
            foreach (var att in _letter.Attachments) _lstAttachments.Items.Add(att.FileName);
        }

        /// <summary>
        /// Text fields are trimmed, but the body and notes are kept as typed. A combo with no
        /// selection falls back to a default, for example folder type "صادره" or category "اداری".
        /// The body is taken from the rich text box's plain Text, so bold, font and alignment
        /// changes are not part of Body.
        /// </summary>
        private void SaveFieldsToLetter()
        {
            _letter.LetterNumber = _txtLetterNumber.Text.Trim();
            _letter.LetterDate = _txtLetterDate.Text.Trim();
            _letter.FolderType = _cmbFolderType.SelectedItem?.ToString() ?? "صادره";
            _letter.RecipientOrg = _cmbRecipientOrg.Text.Trim();
            _letter.RecipientDept = _txtRecipientDept.Text.Trim();
            _letter.RecipientPerson = _txtRecipientPerson.Text.Trim();
            _letter.Subject = _txtSubject.Text.Trim();
            _letter.ReferenceNumber = _txtReferenceNumber.Text.Trim();
            _letter.ReferenceDate = _txtReferenceDate.Text.Trim();
            _letter.Priority = _cmbPriority.SelectedItem?.ToString() ?? "عادی";
            _letter.Confidentiality = _cmbConfidentiality.SelectedItem?.ToString() ?? "عادی";
            _letter.Category = _cmbCategory.SelectedItem?.ToString() ?? "اداری";
            _letter.Body = _rtbBody.Text;
            _letter.InternalNotes = _txtInternalNotes.Text;
        }

        private void SetupAutoSaveTimer()
        {
            // 60000 ms is one minute between ticks.
            _autoSaveTimer = new Timer(components) { Interval = 60000 };
            _autoSaveTimer.Tick += (s, e) =>
            {
                SaveFieldsToLetter();
                // Same rule as OnSaveClick, a non-blank subject, but a blank subject just skips
                // the tick with no message.
                if (!string.IsNullOrWhiteSpace(_letter.Subject))
                {
                    _repo.SaveLetter(_letter);
                    // Pending attachment paths are handed over and the list is emptied, so a later
                    // tick or a manual save does not store them again.
                    StoreNewAttachments();
                    // Stamps the status bar with the save time as hours, minutes and seconds.
                    _lblAutoSaveStatus.Text = $"ذخیره‌سازی خودکار انجام شد: {DateTime.Now:HH:mm:ss}";
                }
            };
            _autoSaveTimer.Start();
        }

        private void SetupKeyboardShortcuts()
        {
            // KeyPreview lets the form see key presses before the focused control, so the
            // shortcuts also work while typing in the body.
            KeyPreview = true;
            KeyDown += (s, e) =>
            {
                // SuppressKeyPress keeps the combination from reaching the focused control. The
                // KeyEventArgs is passed on as the handlers' EventArgs.
                if (e.Control && e.KeyCode == Keys.S) { e.SuppressKeyPress = true; OnSaveClick(s, e); }
                else if (e.Control && e.KeyCode == Keys.P) { e.SuppressKeyPress = true; OnPrintClick(s, e); }
            };
        }

        private void OnRibbonTemplateSelected(object sender, EventArgs e)
        {
            // Index 0 is the prompt and -1 means nothing is selected. In both cases nothing is
            // inserted.
            if (_cmbTemplates.SelectedIndex <= 0) return;
            string selectedTitle = _cmbTemplates.SelectedItem.ToString();
            // Templates are read from the repository again and matched by exact title. The first
            // match is used.
            var tpl = _repo.GetTemplates().Find(x => x.Title == selectedTitle);
            if (tpl != null)
            {
                // Fields are copied into the letter first, so placeholders are filled from what is
                // on screen, not from stale values.
                SaveFieldsToLetter();
                // The rendered template replaces the whole body text, including any existing
                // formatting.
                _rtbBody.Text = TemplateEngine.Render(tpl.BodyTemplate, _letter, _office);
                // The subject is replaced only when the template has a non-blank subject pattern.
                // Otherwise the typed subject stays.
                if (!string.IsNullOrWhiteSpace(tpl.SubjectPattern))
                {
                    _txtSubject.Text = TemplateEngine.Render(tpl.SubjectPattern, _letter, _office);
                }
            }
        }

        private void ToggleStyle(FontStyle style)
        {
            // SelectionFont is null when the selection mixes fonts. In that case the control's own
            // font is the base.
            var currentFont = _rtbBody.SelectionFont ?? _rtbBody.Font;
            // XOR flips only the requested flag. For example, Bold|Italic ^ Bold gives Italic, and
            // Italic ^ Bold gives Bold|Italic.
            FontStyle newStyle = currentFont.Style ^ style;
            _rtbBody.SelectionFont = new Font(currentFont.FontFamily, currentFont.Size, newStyle);
        }

        private void ApplyFontChange()
        {
            // Name and size are always applied together, so changing either combo also applies the
            // other's current choice.
            if (_cmbFontName.SelectedItem == null || _cmbFontSize.SelectedItem == null) return;
            string name = _cmbFontName.SelectedItem.ToString();
            if (float.TryParse(_cmbFontSize.SelectedItem.ToString(), out float size))
            {
                // The new font is built from only a name and a size, so it has regular style, and
                // any bold, italic or underline on the selection is replaced.
                _rtbBody.SelectionFont = new Font(name, size);
            }
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            // With a blank subject, the warning is shown and nothing is copied, saved or closed.
            if (string.IsNullOrWhiteSpace(_txtSubject.Text))
            {
                MessageBox.Show("لطفاً موضوع نامه را وارد نمایید.", "هشدار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            SaveFieldsToLetter();
            // The id returned by SaveLetter is stored before StoreNewAttachments, which writes it
            // into each attachment's LetterId.
            _letter.Id = _repo.SaveLetter(_letter);
            StoreNewAttachments();
            MessageBox.Show("نامه با موفقیت ذخیره گردید.", "تایید", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult to OK tells a caller using ShowDialog that SavedLetter now
            // holds the saved letter.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnPrintClick(object sender, EventArgs e)
        {
            SaveFieldsToLetter();
            // The preview renders on A5, and the using block disposes it once its modal window
            // closes.
            using (PrintPreviewForm preview = new PrintPreviewForm(_letter, _office, "A5"))
            {
                preview.ShowDialog(this);
            }
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            SaveFieldsToLetter();
            // Slashes in the letter number become underscores so the number can be part of a file
            // name. For example, "12/345" gives the file name "Letter_12_345". Only PNG is
            // offered.
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "تصویر PNG (*.png)|*.png", FileName = "Letter_" + _letter.LetterNumber.Replace('/', '_') })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // ExportToImage shows its own error and returns false, so success is reported
                    // only on true.
                    if (PdfExportEngine.ExportToImage(_letter, _office, dlg.FileName, "A5"))
                    {
                        MessageBox.Show("تصویر نامه با موفقیت صادر شد.", "تایید", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        private void OnAttDragEnter(object sender, DragEventArgs e)
        {
            // The copy effect is set only for file drops. Other data keeps the default effect, so
            // the drop is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
        }

        private void OnAttDragDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of full paths, one per dropped item.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            foreach (string f in files)
            {
                // Only the file name is listed; the full path is kept until the letter is saved.
                // Dropping the same file twice lists it twice and counts it twice.
                _lstAttachments.Items.Add(Path.GetFileName(f));
                // The path waits in the pending list until the next save, and AttachmentCount goes
                // up right away for each file.
                _newAttachmentPaths.Add(f);
                _letter.AttachmentCount++;
            }
        }

        private void OnAddAttClick(object sender, EventArgs e)
        {
            // Multiselect lets several files be chosen at once. Each one goes through the same
            // three steps as a dropped file.
            using (OpenFileDialog ofd = new OpenFileDialog { Multiselect = true })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    foreach (string f in ofd.FileNames)
                    {
                        _lstAttachments.Items.Add(Path.GetFileName(f));
                        _newAttachmentPaths.Add(f);
                        _letter.AttachmentCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after SaveLetter has given the letter its id; each file is stored once, since the
        /// list is emptied afterwards.
        /// </summary>
        private void StoreNewAttachments()
        {
            // Size and extension are read from disk when the letter is saved, so each file must
            // still exist then. FileType keeps the leading dot, as in ".pdf".
            foreach (string path in _newAttachmentPaths)
            {
                _repo.AddAttachment(new LetterAttachment
                {
                    LetterId = _letter.Id,
                    FileName = Path.GetFileName(path),
                    FilePath = path,
                    FileSize = new FileInfo(path).Length,
                    FileType = Path.GetExtension(path)
                });
            }
            _newAttachmentPaths.Clear();
        }

        /// <summary>
        /// Disposing components also stops and disposes the auto-save timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container first. The size and text set here are later replaced by
        /// BuildEditorUI.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 720);
            Text = "ویرایشگر هوشمند نامه رسمی (Word Engine)";
        }
    }
}

/*
 * Lets the user list, edit, add and delete letter templates stored through
 * CorrespondenceRepository. The list box is bound to the repository's templates; picking an entry
 * copies its title, category, subject pattern and body into the editor and remembers that template
 * in _currentTemplate. Save writes the editor fields into the remembered template, or into a new
 * one when New has cleared it, passes it to SaveTemplate and reloads the list. Delete asks for
 * confirmation, removes the template by Id and reloads. Each reload with templates present selects
 * the first entry, so the editor then shows that one rather than the template just saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;

namespace QuadaRel.Correspondence.UI
{
    /// <summary>
    /// مدیریت الگوهای متداول نامه (Template Engine)
    /// </summary>
    internal class TemplateManagerForm : Form
    {
        private readonly CorrespondenceRepository _repo;
        private ListBox _lstTemplates;
        private TextBox _txtTitle;
        private ComboBox _cmbCategory;
        private TextBox _txtSubjectPattern;
        private RichTextBox _rtbBodyTemplate;
        private Button _btnNew, _btnSave, _btnDelete;
        /// <summary>
        /// Shared by selection, New, Save and Delete: the template the editor is bound to, or null
        /// when the editor holds an unsaved new one.
        /// </summary>
        private LetterTemplate _currentTemplate;

        public TemplateManagerForm(CorrespondenceRepository repo)
        {
            _repo = repo;
            // The controls must exist before loading, since LoadTemplateList binds _lstTemplates
            // and its selection fills the editor fields.
            InitializeUI();
            LoadTemplateList();
        }

        private void InitializeUI()
        {
            Text = "مدیریت الگوهای رسمی مکاتبات (Template Engine)";
            Size = new Size(850, 600);
            StartPosition = FormStartPosition.CenterScreen;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            Font = new Font("Tahoma", 9.5F);

            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(12)
            };
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            // پنل راست (فهرست الگوهای موجود)
            var pnlList = new Panel { Dock = DockStyle.Fill };
            var lblList = new Label { Text = "فهرست الگوهای ثبت‌شده:", Dock = DockStyle.Top, Height = 25, Font = new Font("Tahoma", 9.5F, FontStyle.Bold) };
            _lstTemplates = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Title" };
            _lstTemplates.SelectedIndexChanged += OnTemplateSelected;

            var pnlListBtns = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            _btnNew = new Button { Text = "➕ الگوی جدید", AutoSize = true, Height = 32 };
            _btnNew.Click += (s, e) => ResetFormForNew();
            _btnDelete = new Button { Text = "❌ حذف الگو", AutoSize = true, Height = 32, ForeColor = Color.Red };
            _btnDelete.Click += OnDeleteTemplate;
            
            pnlListBtns.Controls.Add(_btnNew);
            pnlListBtns.Controls.Add(_btnDelete);

            // The fill list box is added before the top label and the bottom button strip so those
            // two dock first and the list takes the space left between them.
            pnlList.Controls.Add(_lstTemplates);
            pnlList.Controls.Add(lblList);
            pnlList.Controls.Add(pnlListBtns);

            // پنل چپ (فرم ویرایش الگو)
            var pnlEditor = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            
            var tlp = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 5
            };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            tlp.Controls.Add(new Label { Text = "عنوان الگو:", Anchor = AnchorStyles.Left }, 0, 0);
            _txtTitle = new TextBox { Dock = DockStyle.Fill };
            tlp.Controls.Add(_txtTitle, 1, 0);

            tlp.Controls.Add(new Label { Text = "دسته‌بندی:", Anchor = AnchorStyles.Left }, 0, 1);
            _cmbCategory = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            _cmbCategory.Items.AddRange(new object[] { "اداری", "ثبتی", "قضایی", "مالیاتی", "شهرداری", "سایر" });
            // Index 0 is the default category, and ResetFormForNew returns to it for a new
            // template.
            _cmbCategory.SelectedIndex = 0;
            tlp.Controls.Add(_cmbCategory, 1, 1);

            tlp.Controls.Add(new Label { Text = "الگوی موضوع:", Anchor = AnchorStyles.Left }, 0, 2);
            _txtSubjectPattern = new TextBox { Dock = DockStyle.Fill };
            tlp.Controls.Add(_txtSubjectPattern, 1, 2);

            tlp.Controls.Add(new Label { Text = "متن پیش‌فرض:", Anchor = AnchorStyles.Left }, 0, 3);
            _rtbBodyTemplate = new RichTextBox { Dock = DockStyle.Fill, Height = 300, RightToLeft = RightToLeft.Yes };
            tlp.Controls.Add(_rtbBodyTemplate, 1, 3);

            _btnSave = new Button { Text = "💾 ذخیره الگو", Height = 38, Dock = DockStyle.Bottom, BackColor = Color.FromArgb(37, 99, 235), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            _btnSave.Click += OnSaveTemplate;

            pnlEditor.Controls.Add(tlp);
            pnlEditor.Controls.Add(_btnSave);

            mainLayout.Controls.Add(pnlList, 0, 0);
            mainLayout.Controls.Add(pnlEditor, 1, 0);

            Controls.Add(mainLayout);
        }

        private void LoadTemplateList()
        {
            var list = _repo.GetTemplates();
            // Clearing DataSource first forces a real rebind even if GetTemplates hands back the
            // same list object as before.
            _lstTemplates.DataSource = null;
            _lstTemplates.DataSource = list;
            // Clearing DataSource also clears DisplayMember, so it is set again for the new list.
            _lstTemplates.DisplayMember = "Title";
            // Selecting index 0 raises SelectedIndexChanged, which fills the editor from the first
            // template. With an empty list nothing is selected, so the editor fields and
            // _currentTemplate keep whatever they held.
            if (list.Count > 0)
            {
                _lstTemplates.SelectedIndex = 0;
            }
        }

        private void OnTemplateSelected(object sender, EventArgs e)
        {
            // When no template is selected, as while DataSource is null during a reload, the
            // editor and _currentTemplate are left unchanged.
            if (_lstTemplates.SelectedItem is LetterTemplate tpl)
            {
                _currentTemplate = tpl;
                _txtTitle.Text = tpl.Title;
                _cmbCategory.SelectedItem = tpl.Category;
                _txtSubjectPattern.Text = tpl.SubjectPattern;
                _rtbBodyTemplate.Text = tpl.BodyTemplate;
            }
        }

        private void ResetFormForNew()
        {
            // Clearing the remembered template is what makes the next Save create a new template
            // instead of overwriting the one last selected.
            _currentTemplate = null;
            _txtTitle.Text = "";
            _cmbCategory.SelectedIndex = 0;
            _txtSubjectPattern.Text = "";
            _rtbBodyTemplate.Text = "";
            _txtTitle.Focus();
        }

        private void OnSaveTemplate(object sender, EventArgs e)
        {
            // A blank or whitespace-only title stops the save before any field is copied, so the
            // remembered template stays untouched.
            if (string.IsNullOrWhiteSpace(_txtTitle.Text))
            {
                MessageBox.Show("لطفا عنوان الگو را وارد نمایید.", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A null current template means the editor holds a new one, which SaveTemplate inserts.
            var template = _currentTemplate ?? new LetterTemplate();
            // Only the title is trimmed; the subject pattern and body are stored exactly as typed.
            template.Title = _txtTitle.Text.Trim();
            // The fallback applies only when no category is selected; the DropDownList style keeps
            // the user from typing any value outside the fixed items.
            template.Category = _cmbCategory.SelectedItem?.ToString() ?? "اداری";
            template.SubjectPattern = _txtSubjectPattern.Text;
            template.BodyTemplate = _rtbBodyTemplate.Text;
            _repo.SaveTemplate(template);

            MessageBox.Show("الگوی جدید با موفقیت ذخیره شد.", "تایید", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Reloading rebinds the list so a newly inserted template or a changed title shows up
            // in it.
            LoadTemplateList();
        }

        private void OnDeleteTemplate(object sender, EventArgs e)
        {
            // Only a stored template that is selected in the list can be deleted.
            if (!(_lstTemplates.SelectedItem is LetterTemplate tpl)) return;
            // Any answer other than Yes cancels, so the repository is called only after
            // confirmation.
            if (MessageBox.Show("الگوی «" + tpl.Title + "» حذف شود؟", "تایید حذف", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            _repo.DeleteTemplate(tpl.Id);
            // Clearing the remembered template keeps a later Save from writing into the removed
            // one; if templates remain, the reload selects the first and sets it again.
            _currentTemplate = null;
            LoadTemplateList();
        }
    }
}

/*
 * Shows a letter in a Windows print preview and lets the user print it or save it as an image. The
 * constructor stores the letter, office profile and paper size, builds the tool strip and preview
 * panel, then calls LoadPreview, which asks LetterPrintEngine for a fresh PrintDocument and
 * re-applies the zoom. Changing the paper size rebuilds the document through that same path, while
 * the zoom box only adjusts the preview control. Printing uses whatever document the preview
 * currently holds, and image export hands the letter to PdfExportEngine with the current paper
 * size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuadaRel.Correspondence.Models;
using QuadaRel.Correspondence.Services;

namespace QuadaRel.Correspondence.UI
{
    /// <summary>
    /// فرم پیش‌نمایش و چاپ اسناد مکاتبات با صفحه‌آرایی A5/A4
    /// </summary>
    internal class PrintPreviewForm : Form
    {
        private readonly CorrespondenceLetter _letter;
        private readonly OfficeProfile _office;
        /// <summary>
        /// Starts as the caller's string unchanged; once the user picks a paper size it is exactly
        /// "A4" or "A5".
        /// </summary>
        private string _paperSize;

        private PrintPreviewControl _previewControl;
        private ToolStrip _toolStrip;
        private ToolStripComboBox _cmbPaperSize;
        private ToolStripComboBox _cmbZoom;
        private ToolStripButton _btnPrint;
        private ToolStripButton _btnPdfExport;
        private ToolStripLabel _lblCopies;
        private ToolStripTextBox _txtCopies;

        public PrintPreviewForm(CorrespondenceLetter letter, OfficeProfile office, string paperSize = "A5")
        {
            _letter = letter;
            _office = office;
            _paperSize = paperSize;

            // InitializeUI must run first, because LoadPreview and ApplyZoom read _previewControl
            // and _cmbZoom, which stay null until it builds them.
            InitializeUI();
            LoadPreview();
        }

        private void InitializeUI()
        {
            Text = "پیش‌نمایش چاپ نامه رسمی - " + _letter.LetterNumber;
            Size = new Size(950, 750);
            StartPosition = FormStartPosition.CenterScreen;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            // نوار ابزار فرمان‌های ویژوال
            _toolStrip = new ToolStrip
            {
                GripStyle = ToolStripGripStyle.Hidden,
                Padding = new Padding(8),
                BackColor = Color.FromArgb(241, 245, 249),
                Font = new Font("Tahoma", 9F)
            };

            _btnPrint = new ToolStripButton("🖨️ چاپ نامه", null, OnPrintClick);
            _btnPdfExport = new ToolStripButton("📄 خروجی عکس / PDF", null, OnExportClick);
            
            var lblPaper = new ToolStripLabel("اندازه کاغذ:");
            _cmbPaperSize = new ToolStripComboBox();
            _cmbPaperSize.Items.AddRange(new object[] { "A5 (استاندارد رسمی)", "A4" });
            // Any value other than A4 (case ignored) selects A5, so "a4" picks index 1 and
            // "Letter" picks index 0. The index is set before the handler below is attached, so
            // this does not start a preview load while _previewControl is still null.
            _cmbPaperSize.SelectedIndex = _paperSize.Equals("A4", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            _cmbPaperSize.SelectedIndexChanged += (s, e) =>
            {
                // Index 1 is A4 and every other index maps back to A5, after which a new document
                // is built for that size.
                _paperSize = _cmbPaperSize.SelectedIndex == 1 ? "A4" : "A5";
                LoadPreview();
            };

            var lblZoom = new ToolStripLabel("بزرگ‌نمایی:");
            _cmbZoom = new ToolStripComboBox();
            _cmbZoom.Items.AddRange(new object[] { "تنظیم در صفحه (Fit Page)", "عرض صفحه (Fit Width)", "50%", "75%", "100%", "150%", "200%" });
            _cmbZoom.SelectedIndex = 0;
            _cmbZoom.SelectedIndexChanged += (s, e) => ApplyZoom();

            _lblCopies = new ToolStripLabel("تعداد کپی:");
            _txtCopies = new ToolStripTextBox
            {
                Text = "1",
                Width = 35,
                TextBoxTextAlign = HorizontalAlignment.Center
            };

            _toolStrip.Items.Add(_btnPrint);
            _toolStrip.Items.Add(new ToolStripSeparator());
            _toolStrip.Items.Add(_btnPdfExport);
            _toolStrip.Items.Add(new ToolStripSeparator());
            _toolStrip.Items.Add(lblPaper);
            _toolStrip.Items.Add(_cmbPaperSize);
            _toolStrip.Items.Add(new ToolStripSeparator());
            _toolStrip.Items.Add(lblZoom);
            _toolStrip.Items.Add(_cmbZoom);
            _toolStrip.Items.Add(new ToolStripSeparator());
            _toolStrip.Items.Add(_lblCopies);
            _toolStrip.Items.Add(_txtCopies);

            // پنل پیش‌نمایش کامپوننت چاپ ویندوز
            _previewControl = new PrintPreviewControl
            {
                Dock = DockStyle.Fill,
                AutoZoom = true,
                BackColor = Color.FromArgb(226, 232, 240)
            };

            // The fill control is added before the tool strip so the strip docks first and claims
            // the top edge, leaving the preview the remaining space instead of sitting under it.
            Controls.Add(_previewControl);
            Controls.Add(_toolStrip);
        }

        private void LoadPreview()
        {
            var engine = new LetterPrintEngine(_letter, _office, _paperSize);
            var document = engine.CreatePrintDocument();
            _previewControl.Document = document;
            // The control is told to regenerate its pages from the new document, and ApplyZoom
            // then restores the zoom chosen in the combo.
            _previewControl.InvalidatePreview();
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            // Indexes follow the zoom list: 0 turns AutoZoom back on, 1 uses a fixed factor of
            // 0.9, and 2 to 6 set 0.5, 0.75, 1.0, 1.5 and 2.0. An index of -1 matches no case and
            // leaves the zoom as it is.
            switch (_cmbZoom.SelectedIndex)
            {
                case 0:
                    _previewControl.AutoZoom = true;
                    break;
                case 1:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 0.9;
                    break;
                case 2:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 0.5;
                    break;
                case 3:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 0.75;
                    break;
                case 4:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 1.0;
                    break;
                case 5:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 1.5;
                    break;
                case 6:
                    _previewControl.AutoZoom = false;
                    _previewControl.Zoom = 2.0;
                    break;
            }
        }

        private void OnPrintClick(object sender, EventArgs e)
        {
            using (var dialog = new PrintDialog())
            {
                // The document is assigned first because the dialog then works on that document's
                // printer settings, so the copy count set next is the one used by Print.
                dialog.Document = _previewControl.Document;
                // Text that is not a whole number, or is 0 or less, keeps the existing copy count;
                // "3" sets three copies.
                if (int.TryParse(_txtCopies.Text, out int copies) && copies > 0)
                {
                    dialog.PrinterSettings.Copies = (short)copies;
                }
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Printing happens only when the dialog returns OK; cancelling prints nothing.
                    dialog.Document.Print();
                    MessageBox.Show("دستور چاپ با موفقیت ارسال گردید.", "اطلاع", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            // Only PNG and JPEG are offered. Slashes in the letter number are replaced because
            // they cannot appear in a file name, so 04/1402/001 suggests Letter_04_1402_001.
            using (var sfd = new SaveFileDialog
            {
                Filter = "تصویر PNG (*.png)|*.png|تصویر JPEG (*.jpg)|*.jpg",
                FileName = "Letter_" + _letter.LetterNumber.Replace('/', '_')
            })
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // The confirmation appears only when ExportToImage returns true; a false
                    // result shows nothing here.
                    if (PdfExportEngine.ExportToImage(_letter, _office, sfd.FileName, _paperSize))
                    {
                        MessageBox.Show("فایل تصویر نامه با موفقیت ذخیره شد.", "تایید", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }
    }
}

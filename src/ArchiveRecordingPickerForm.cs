/*
 * Shows a dialog listing one document's recordings, where the user can pick one to play or mark
 * one for deletion. Each RecordingRow is wrapped in a RecordingPickRow whose display name joins
 * the trimmed party name with a sequence number parsed from the video file name. The grid is bound
 * to that list in the same order. Play, double-click and delete all close with DialogResult.OK and
 * put the chosen recording in SelectedRecording; DeleteRequested tells the caller which action it
 * was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QuadaRel
{
    internal sealed class ArchiveRecordingPickerForm : Form
    {
        private readonly DataGridView _grid = new DataGridView();
        private readonly Button _btnPlay = new Button();
        private readonly Button _btnDelete = new Button();
        private readonly Button _btnCancel = new Button();
        /// <summary>
        /// Filled once in the constructor and never changed afterwards, so a grid row index maps
        /// straight to the same index here.
        /// </summary>
        private readonly List<RecordingPickRow> _rows = new List<RecordingPickRow>();

        /// <summary>
        /// Both the window caption and the header label show documentNumber. The recordings
        /// argument must not be null, since the constructor enumerates it.
        /// </summary>
        public ArchiveRecordingPickerForm(string documentNumber, IReadOnlyList<RecordingRow> recordings)
        {
            Text = "انتخاب ضبط برای سند " + documentNumber;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            ClientSize = new Size(820, 500);
            BackColor = AppUiTheme.Surface;
            Font = AppUiTheme.UiFont(9.5f);

            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = AppUiTheme.Surface,
                Padding = new Padding(12),
                RowCount = 3
            };
            // Three rows: an 82-pixel header, the grid taking all remaining height, and a 56-pixel
            // strip for the action buttons.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 82f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 56f));
            Controls.Add(layout);

            var header = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(14, 10, 14, 8),
                Margin = new Padding(0, 0, 0, 8)
            };
            var title = new Label
            {
                Dock = DockStyle.Top,
                Height = 30,
                Text = "انتخاب ضبط برای سند " + documentNumber,
                Font = AppUiTheme.UiFontBold(11f),
                ForeColor = AppUiTheme.PrimaryDark,
                TextAlign = ContentAlignment.MiddleRight
            };
            var hint = new Label
            {
                Dock = DockStyle.Fill,
                Text = "برای پخش دقیق، یک مورد را انتخاب کنید. دوبار کلیک هم فعال است.",
                Font = AppUiTheme.UiFont(9f),
                ForeColor = AppUiTheme.TextSecondary,
                TextAlign = ContentAlignment.MiddleRight
            };
            // The Fill-docked hint is added before the Top-docked title because WinForms docks the
            // last-added control first. This order lets the title claim its 30-pixel strip and the
            // hint take what is left.
            header.Controls.Add(hint);
            header.Controls.Add(title);
            layout.Controls.Add(header, 0, 0);

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.MultiSelect = false;
            // Columns are declared by hand and bound through DataPropertyName, so
            // RecordingPickRow's Recording property gets no column of its own.
            _grid.AutoGenerateColumns = false;
            _grid.BackgroundColor = Color.White;
            _grid.BorderStyle = BorderStyle.None;
            _grid.GridColor = AppUiTheme.BorderSubtle;
            _grid.EnableHeadersVisualStyles = false;
            _grid.ColumnHeadersDefaultCellStyle.BackColor = AppUiTheme.GridHeader;
            _grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            _grid.ColumnHeadersDefaultCellStyle.Font = AppUiTheme.UiFontBold(9.5f);
            _grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _grid.ColumnHeadersHeight = 34;
            _grid.DefaultCellStyle.Font = AppUiTheme.UiFont(9.5f);
            _grid.DefaultCellStyle.ForeColor = AppUiTheme.TextPrimary;
            _grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _grid.DefaultCellStyle.SelectionForeColor = AppUiTheme.TextPrimary;
            _grid.RowTemplate.Height = 32;

            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "طرف ضبط\u200Cشده",
                DataPropertyName = "PartyDisplay",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 58
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "تاریخ/ساعت ضبط",
                DataPropertyName = "CreatedAt",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 42
            });

            // Example: party name " Seller " with video path rec\doc_4.mp4 displays as the trimmed
            // name, the recording label and 4. A sequence of 0 or below shows just the name, and a
            // blank name becomes the fixed placeholder text.
            _rows.AddRange(recordings.Select(r =>
            {
                var party = string.IsNullOrWhiteSpace(r.PartyName) ? "نامشخص" : r.PartyName.Trim();
                var seq = ExtractSequenceFromPath(r.VideoPath);
                var display = seq > 0 ? $"{party} - ضبط {seq}" : party;
                return new RecordingPickRow(r, display, r.CreatedAt);
            }));
            _grid.DataSource = _rows;
            // Double-clicking a header cell gives RowIndex -1 and is ignored. Double-clicking any
            // data row confirms it the same way as the Play button.
            _grid.CellDoubleClick += (_, e) =>
            {
                if (e.RowIndex >= 0) ConfirmSelection();
            };

            layout.Controls.Add(_grid, 0, 1);

            var actions = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent,
                Padding = new Padding(0, 8, 0, 0),
                FlowDirection = FlowDirection.RightToLeft
            };
            _btnPlay.Text = "پخش";
            _btnPlay.Width = 140;
            _btnPlay.Height = 38;
            _btnPlay.FlatStyle = FlatStyle.Flat;
            _btnPlay.FlatAppearance.BorderSize = 0;
            _btnPlay.Font = AppUiTheme.UiFontBold(10f);
            _btnPlay.BackColor = AppUiTheme.Primary;
            _btnPlay.ForeColor = Color.White;
            _btnPlay.Click += (_, _) => ConfirmSelection();
            _btnDelete.Text = "حذف ویدیو";
            _btnDelete.Width = 140;
            _btnDelete.Height = 38;
            _btnDelete.FlatStyle = FlatStyle.Flat;
            _btnDelete.FlatAppearance.BorderSize = 0;
            _btnDelete.Font = AppUiTheme.UiFontBold(9.5f);
            _btnDelete.BackColor = AppUiTheme.Danger;
            _btnDelete.ForeColor = Color.White;
            _btnDelete.Click += (_, _) => RequestDelete();
            _btnCancel.Text = "انصراف";
            _btnCancel.Width = 120;
            _btnCancel.Height = 38;
            _btnCancel.FlatStyle = FlatStyle.Flat;
            _btnCancel.FlatAppearance.BorderSize = 1;
            _btnCancel.FlatAppearance.BorderColor = AppUiTheme.BorderSubtle;
            _btnCancel.Font = AppUiTheme.UiFontBold(9.5f);
            _btnCancel.BackColor = Color.White;
            _btnCancel.ForeColor = AppUiTheme.TextPrimary;
            // Cancel only closes, so SelectedRecording stays null and DeleteRequested stays false
            // for the caller.
            _btnCancel.Click += (_, _) => Close();
            actions.Controls.Add(_btnPlay);
            actions.Controls.Add(_btnDelete);
            actions.Controls.Add(_btnCancel);
            layout.Controls.Add(actions, 0, 2);
        }

        /// <summary>
        /// Set only just before the dialog closes with OK. After Play it is the recording to play;
        /// when DeleteRequested is true it is the one to delete.
        /// </summary>
        public RecordingRow SelectedRecording { get; private set; }

        public bool DeleteRequested { get; private set; }

        private void ConfirmSelection()
        {
            // CurrentRow is null when the grid has no rows. That maps to -1, which shows the
            // prompt instead of indexing the list.
            var rowIndex = _grid.CurrentRow?.Index ?? -1;
            if (rowIndex < 0)
            {
                MessageBox.Show("یک ضبط را انتخاب کنید.");
                return;
            }

            if (rowIndex >= _rows.Count)
            {
                MessageBox.Show("انتخاب معتبر نیست.");
                return;
            }

            SelectedRecording = _rows[rowIndex].Recording;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void RequestDelete()
        {
            var rowIndex = _grid.CurrentRow?.Index ?? -1;
            if (rowIndex < 0)
            {
                MessageBox.Show("یک ضبط را انتخاب کنید.");
                return;
            }

            if (rowIndex >= _rows.Count)
            {
                MessageBox.Show("انتخاب معتبر نیست.");
                return;
            }

            var recording = _rows[rowIndex].Recording;
            var party = string.IsNullOrWhiteSpace(recording.PartyName) ? "نامشخص" : recording.PartyName.Trim();
            // Runs the same selection checks as ConfirmSelection, then asks for a Yes/No
            // confirmation naming the party. Any answer but Yes returns and leaves the dialog open
            // with nothing set.
            var confirm = MessageBox.Show(
                "ویدیوی طرف «" + party + "» حذف شود؟",
                "تایید حذف",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes)
            {
                return;
            }

            // Set before the OK result so the caller can tell deletion from playback, since both
            // close with DialogResult.OK.
            DeleteRequested = true;
            SelectedRecording = recording;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Reads the number after the last underscore in the file name, after dropping a trailing
        /// .enc and then the media extension. Example: rec\doc12_party_3.mp4.enc becomes
        /// doc12_party_3.mp4, then the stem doc12_party_3, then the text 3, and the result is 3.
        /// Non-numeric text returns 0. A signed value such as x_-2 parses to -2, which the display
        /// code treats like 0.
        /// </summary>
        private static int ExtractSequenceFromPath(string videoPath)
        {
            if (string.IsNullOrWhiteSpace(videoPath))
            {
                return 0;
            }

            var fileName = Path.GetFileName(videoPath);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return 0;
            }

            // For encrypted files, ignore ".enc" for parsing sequence.
            if (fileName.EndsWith(".enc", StringComparison.OrdinalIgnoreCase))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }

            var stem = Path.GetFileNameWithoutExtension(fileName);
            if (string.IsNullOrWhiteSpace(stem))
            {
                return 0;
            }

            var underscore = stem.LastIndexOf('_');
            // An underscore at index 0 leaves no prefix, and one at the end leaves no digits. With
            // no underscore, LastIndexOf gives -1, which this check also rejects.
            if (underscore <= 0 || underscore >= stem.Length - 1)
            {
                return 0;
            }

            var seqText = stem.Substring(underscore + 1);
            if (!int.TryParse(seqText, out var seq))
            {
                return 0;
            }

            return seq;
        }

        /// <summary>
        /// Row object the grid binds to. PartyDisplay and CreatedAt feed the two columns by
        /// property name, and Recording carries the original row back to the caller.
        /// </summary>
        private sealed class RecordingPickRow
        {
            public RecordingPickRow(RecordingRow recording, string partyDisplay, string createdAt)
            {
                Recording = recording;
                PartyDisplay = partyDisplay;
                CreatedAt = createdAt;
            }

            public RecordingRow Recording { get; }

            public string PartyDisplay { get; }

            public string CreatedAt { get; }
        }
    }
}

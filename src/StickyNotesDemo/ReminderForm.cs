/*
 * Builds a borderless, rounded WinForms dialog for picking a note's reminder date and time,
 * colored from WPF application brushes. The constructor lays out the controls and wires their
 * click handlers, and each handler sets DialogResult and closes the form. Set stores the picker
 * value in m_selectedDateTime and, when the box is ticked, hands the note to the dashboard's
 * mail-client integration. The close button cancels. The delete mark appears only when a reminder
 * already exists, and it clears the note's reminder and timer and refreshes the note's dashboard
 * row. Set and close also re-enable and activate the owning note window.
 */
using System;
using System.Windows.Forms;

namespace StickyNotesDemo
{
    public class ReminderForm : Form
    {
        /// <summary>
        /// Owning note window; the handlers read and change its Note.
        /// </summary>
        private NoteWindow noteWindow;

        private DateTimePicker dateTimePicker;
        private Button saveButton;
        private Button closeButton;
        /// <summary>
        /// The caller reads this result: the picker value on OK, DateTime.MinValue on delete, and
        /// unchanged on cancel.
        /// </summary>
        public DateTime m_selectedDateTime { get; private set; }
        private CheckBox cb_IntegrateToOutlook;

        public ReminderForm(DateTime? reminderTime, NoteWindow noteWindow)
        {
            this.noteWindow = noteWindow;
            Text = "Reminder";
            Size = new System.Drawing.Size(300, 95);
            TopMost = true;
            // Size is set before this call because ApplyVisualStyle cuts the rounded region from
            // the form's current Width and Height.
            ApplyVisualStyle(this);

            var titleLabel = new Label
            {
                Text = "Set reminder day and time",
                AutoSize = true,
                Location = new System.Drawing.Point(20, 10)
            };
            var brush = (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["LabelForegroundBrush"];
            // Copies the WPF brush color into a System.Drawing color channel by channel, alpha
            // included, and every text control here uses it.
            var color = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
            titleLabel.ForeColor = color;
            titleLabel.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            Controls.Add(titleLabel);


            // The delete mark is offered only when there is an existing reminder to remove.
            if (reminderTime.HasValue)
            {
                Label deleteLabel = new Label();
                deleteLabel.Text = "✕";
                deleteLabel.ForeColor = color;
                deleteLabel.Cursor = Cursors.Hand;
                deleteLabel.AutoSize = true;
                deleteLabel.Location = new System.Drawing.Point(2, 38);
                deleteLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular);
                Controls.Add(deleteLabel);
                // The timer and reminderTime are cleared after Close, which still works because
                // the form object stays alive. The dashboard row is refreshed last so that it
                // shows the note without its reminder.
                deleteLabel.Click += (s, e) => {
                    this.m_selectedDateTime = DateTime.MinValue;
                    this.DialogResult = DialogResult.Abort;
                    Close();
                    noteWindow.Note.reminder_timer?.Stop();
                    noteWindow.Note.reminder_timer = null;
                    noteWindow.Note.reminderTime = null;
                    ((App)System.Windows.Application.Current).GetDashboardWindow().RefreshOneItem(noteWindow.Note);
                };
            }

            dateTimePicker = new DateTimePicker();
            dateTimePicker.Format = DateTimePickerFormat.Custom;
            dateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            dateTimePicker.ShowUpDown = true;
            // Opens at the existing reminder, or at the current time for a new one.
            dateTimePicker.Value = reminderTime ?? DateTime.Now;
            dateTimePicker.Location = new System.Drawing.Point(20, 35);
            dateTimePicker.Width = 220;
            saveButton = new Button();
            saveButton.Text = "Set";
            saveButton.Location = new System.Drawing.Point(250, 35);
            saveButton.Width = 40;
            saveButton.FlatStyle = FlatStyle.Flat;
            saveButton.BackColor = System.Drawing.Color.Transparent;
            saveButton.ForeColor = color;
            saveButton.Click += (sender, e) => {
                this.m_selectedDateTime = dateTimePicker.Value;
                this.DialogResult = DialogResult.OK;
                // Mail-client integration runs only when the box is ticked, and before the form
                // closes, with the time just chosen.
                if (cb_IntegrateToOutlook.Checked)
                {
                    // This is the only path where the form writes reminderTime itself, so the
                    // integration sees the new time; on other paths the caller gets the time
                    // through m_selectedDateTime.
                    noteWindow.Note.reminderTime = this.m_selectedDateTime;
                    ((App)System.Windows.Application.Current).GetDashboardWindow().IntegrateToMailClientReminders(noteWindow.Note);
                }
                Close();
                noteWindow.IsEnabled = true;
                noteWindow.Activate();
            };
            closeButton = new Button();
            closeButton.Text = "✖";
            closeButton.Location = new System.Drawing.Point(278, 3);
            closeButton.Width = 20;
            closeButton.Height = 20;
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.BackColor = System.Drawing.Color.Transparent;
            closeButton.ForeColor = color;
            closeButton.Click += (sender, e) => {
                this.DialogResult = DialogResult.Cancel;
                Close();
                noteWindow.IsEnabled = true;
                noteWindow.Activate();
            };

            // CheckBox
            cb_IntegrateToOutlook = new CheckBox();
            cb_IntegrateToOutlook.Text = "Integrate to Outlook";
            cb_IntegrateToOutlook.Location = new System.Drawing.Point(25, 65);
            cb_IntegrateToOutlook.Width = 150;
            cb_IntegrateToOutlook.Height = 20; // Height of the checkbox
            cb_IntegrateToOutlook.FlatStyle = FlatStyle.Standard;
            cb_IntegrateToOutlook.BackColor = System.Drawing.Color.Transparent;
            cb_IntegrateToOutlook.ForeColor = color;
            cb_IntegrateToOutlook.UseVisualStyleBackColor = true;
            cb_IntegrateToOutlook.Enabled = true; // This makes the checkbox clickable

            Controls.Add(dateTimePicker);
            Controls.Add(saveButton);
            Controls.Add(cb_IntegrateToOutlook);
            Controls.Add(closeButton);

        }

        private void ApplyVisualStyle(Form dlg)
        {
            // Remove border and buttons
            dlg.FormBorderStyle = FormBorderStyle.None;
            dlg.MaximizeBox = false;
            dlg.MinimizeBox = false;
            dlg.SizeGripStyle = SizeGripStyle.Hide;

            // Match window background
            var brush = (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["WindowBackgroundBrush"];
            // Alpha is forced to 255 because a WinForms form background cannot be translucent.
            dlg.BackColor = System.Drawing.Color.FromArgb(255, brush.Color.R, brush.Color.G, brush.Color.B);

            dlg.StartPosition = FormStartPosition.CenterParent;

            dlg.FormBorderStyle = FormBorderStyle.None; // Remove default border
            int cornerRadius = 8;

            // Create rounded corners
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            // For the 300 by 95 form, the four 8-pixel arcs sit at (0,0), (292,0), (292,87) and
            // (0,87), tracing a rounded rectangle clockwise from the top-left corner.
            path.AddArc(0, 0, cornerRadius, cornerRadius, 180, 90);
            path.AddArc(Width - cornerRadius, 0, cornerRadius, cornerRadius, 270, 90);
            path.AddArc(Width - cornerRadius, Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
            path.AddArc(0, Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
            path.CloseFigure();

            dlg.Region = new System.Drawing.Region(path);

            // Custom border using Paint event
            System.Drawing.Color borderColor = System.Drawing.Color.Transparent;

            dlg.Paint += (s, e) =>
            {
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle,
                    borderColor, 1, ButtonBorderStyle.Solid,
                    borderColor, 1, ButtonBorderStyle.Solid,
                    borderColor, 1, ButtonBorderStyle.Solid,
                    borderColor, 1, ButtonBorderStyle.Solid);
            };

            dlg.Padding = new Padding(6);
        }
    }
}

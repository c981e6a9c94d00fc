using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace StickyNotesDemo
{
    /// <summary>
    /// The program's main window: the list of notes that are not archived, with the buttons that
    /// make a note and open the settings.
    /// </summary>
    public partial class DashboardWindow : Window
    {
        // The same Note objects that the open note windows hold, so a row always shows their state.
        private readonly ObservableCollection<Note> notes = new ObservableCollection<Note>();

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        public DashboardWindow()
        {
            InitializeComponent();

            foreach (Note stored in NotesStorage.Load().Where(n => !n.IsArchived))
            {
                // A window that is already open keeps its own object, for example after a theme
                // change rebuilt the dashboard.
                Note note = FindNoteWindow(stored.Id)?.Note ?? stored;
                notes.Add(note);
                if (note.reminderTime != null)
                    StartReminderTimer(note, note.reminderTime.Value);
            }
            LstNotes.ItemsSource = notes;

            // NoteWindow.SetRandomBackground reads bg1.png to bg10.png from this folder.
            BackgroundGenerator.GenerateAll(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "NoteBackgrounds"));
        }

        /// <summary>
        /// A new window at every call, not shown yet, so that SettingsDialog can still change its
        /// transparency. The arguments have no meaning here.
        /// </summary>
        public static DashboardWindow CreateInstance(string[] args)
        {
            App.AppConfig config = ((App)Application.Current).GetConfig();
            return new DashboardWindow
            {
                Left = config.Left,
                Top = config.Top,
                Width = config.Width,
                Height = config.Height,
                WindowState = config.windowState
            };
        }

        /// <summary>
        /// A second launch of the program brings this dashboard forward, as the tray's Open does.
        /// </summary>
        public void HandleExternalArgs(string message)
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        public void RefreshOneItem(Note note)
        {
            UpdateNoteFromChild(note);
        }

        /// <summary>
        /// The note window's object takes the place of the entry with the same Id, or is added,
        /// and replacing it redraws its row.
        /// </summary>
        public void UpdateNoteFromChild(Note note)
        {
            int index = notes.ToList().FindIndex(n => n.Id == note.Id);
            if (index >= 0)
                notes[index] = note;
            else
                notes.Add(note);
        }

        /// <summary>
        /// The timer checks every second, so a reminder months away needs no long interval, and one
        /// whose time has passed comes due at the first tick.
        /// </summary>
        public void StartReminderTimer(Note note, DateTime when)
        {
            note.reminderTime = when;
            note.reminder_timer?.Stop();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            note.reminder_timer = timer;
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now < when)
                    return;
                timer.Stop();
                note.reminderTime = null;
                note.reminder_timer = null;

                NoteWindow window = ShowNoteWindow(note);
                window.ShakeWindow(1, 1500);
                TimerCompletionSound.PlayMp3CompletionSound();
                window.UpdateReminderButtonGUI();
                SaveNote(note);
                RefreshOneItem(note);
            };
            timer.Start();
        }

        /// <summary>
        /// Writes an iCalendar event with an alarm at the reminder time to the temp folder and
        /// opens it, so that Outlook or the default calendar takes it in.
        /// </summary>
        public void IntegrateToMailClientReminders(Note note)
        {
            try
            {
                string start = note.reminderTime.Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
                string file = Path.Combine(Path.GetTempPath(), $"DesktopNotes_{note.Id}.ics");
                File.WriteAllText(file, string.Join("\r\n",
                    "BEGIN:VCALENDAR",
                    "VERSION:2.0",
                    "PRODID:-//" + AppInfo.ApplicationName + "//EN",
                    "BEGIN:VEVENT",
                    "UID:" + note.Id,
                    "DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"),
                    "DTSTART:" + start,
                    "DTEND:" + start,
                    "SUMMARY:" + ToICalendarText(note.TaskName),
                    "DESCRIPTION:" + ToICalendarText(note.Content),
                    "BEGIN:VALARM",
                    "ACTION:DISPLAY",
                    "TRIGGER:PT0M",
                    "DESCRIPTION:" + ToICalendarText(note.TaskName),
                    "END:VALARM",
                    "END:VEVENT",
                    "END:VCALENDAR",
                    ""));

                Process.Start(new ProcessStartInfo
                {
                    FileName = file,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        // iCalendar text values escape these characters and keep to one line.
        private static string ToICalendarText(string text)
        {
            return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Gives a dialog the current theme's colours, its title bar included; a failure is
        /// ignored.
        /// </summary>
        public static void MakeCustomColorTitleBarAndColorTheme(Window window)
        {
            try
            {
                SolidColorBrush background = (SolidColorBrush)Application.Current.Resources["WindowBackgroundBrush"];
                SolidColorBrush foreground = (SolidColorBrush)Application.Current.Resources["LabelForegroundBrush"];
                window.Background = background;
                window.Foreground = foreground;

                IntPtr handle = new WindowInteropHelper(window).Handle;
                int captionColor = ToColorRef(background.Color);
                int textColor = ToColorRef(foreground.Color);
                DwmSetWindowAttribute(handle, DWMWA_CAPTION_COLOR, ref captionColor, sizeof(int));
                DwmSetWindowAttribute(handle, DWMWA_TEXT_COLOR, ref textColor, sizeof(int));
            }
            catch (Exception)
            {
            }
        }

        // A COLORREF is 0x00BBGGRR.
        private static int ToColorRef(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        private static NoteWindow FindNoteWindow(string noteId)
        {
            return Application.Current.Windows.OfType<NoteWindow>().FirstOrDefault(w => w.NoteId == noteId);
        }

        private static NoteWindow ShowNoteWindow(Note note)
        {
            NoteWindow window = FindNoteWindow(note.Id) ?? new NoteWindow(note);
            window.Show();
            window.Activate();
            return window;
        }

        /// <summary>
        /// Reloads the file and changes or adds only this note's entry, so what the other note
        /// windows saved is kept, as NoteWindow.SaveToModel does.
        /// </summary>
        private static void SaveNote(Note note)
        {
            var stored = NotesStorage.Load().ToList();
            int index = stored.FindIndex(n => n.Id == note.Id);
            if (index >= 0)
                stored[index] = note;
            else
                stored.Add(note);
            NotesStorage.Save(stored);
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnNewNote_Click(object sender, RoutedEventArgs e)
        {
            if (!SystemMessageDialog.VerifyActivationCompleted("New note", this))
                return;

            Note note = new Note();
            SaveNote(note);
            notes.Add(note);
            ShowNoteWindow(note);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // On the first run the password dialog sets the password and opens the settings itself.
            if (!App.AppConfig.IsAuthenticated)
                new PasswordDialog().ShowDialog();
            if (App.AppConfig.IsAuthenticated)
                new SettingsDialog().ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NoteItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowNoteWindow((Note)((ListBoxItem)sender).DataContext);
        }

        private void Archive_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)((MenuItem)sender).Parent;
            Note note = (Note)((ListBoxItem)menu.PlacementTarget).DataContext;
            note.IsArchived = true;
            // An archived note is not shown or reminded of, as when the notes are loaded.
            note.reminder_timer?.Stop();
            FindNoteWindow(note.Id)?.Close();
            SaveNote(note);
            notes.Remove(note);
        }

        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter || !SystemMessageDialog.VerifyActivationCompleted("Search", this))
                return;

            string text = TxtSearch.Text;
            LstNotes.Items.Filter = item => IsMatch((Note)item, text);
            foreach (NoteWindow window in Application.Current.Windows.OfType<NoteWindow>().Where(w => IsMatch(w.Note, text)))
                window.FindText(text);
            // The focus comes back here, so that the next Enter moves to the next match.
            TxtSearch.Focus();
        }

        private static bool IsMatch(Note note, string text)
        {
            return note.TaskName.Contains(text, StringComparison.OrdinalIgnoreCase)
                || note.AssignedTo.Contains(text, StringComparison.OrdinalIgnoreCase)
                || note.Content.Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The close buttons hide the dashboard to the tray. A hidden dashboard closes for real, as
        /// DashboardManager.ReInstantiate does, and so does the program's shutdown, which ignores
        /// the cancel.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (IsVisible)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (Note note in notes)
                note.reminder_timer?.Stop();

            App.AppConfig config = ((App)Application.Current).GetConfig();
            config.Left = Left;
            config.Top = Top;
            config.Width = Width;
            config.Height = Height;
            config.windowState = WindowState;
            config.SaveConfig(config);
        }
    }
}

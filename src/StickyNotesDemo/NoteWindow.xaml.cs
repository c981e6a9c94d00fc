/*
 * Shows one Note as a movable desktop window: the constructor copies the note's geometry and
 * fields into the controls, and the handlers keep the two in step. Labels are edited inline by
 * swapping a label for a text box until Enter or loss of focus. A per-second DispatcherTimer shows
 * time left against the estimate, counting the note's stored TimeSpent plus the span since
 * timerStart. Dropped files become a Base64 attachment that can be saved, deleted, opened or
 * dragged out. Nearly every edit ends in SaveToModel, which merges the note into the stored list
 * by Id, saves it and refreshes the dashboard.
 */
using DesktopNotes.Utils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace StickyNotesDemo
{
    public partial class NoteWindow : Window
    {
        #region Essentials

        /// <summary>
        /// The one Note instance this window edits in place; SaveToModel copies it into the stored
        /// list, and the dashboard receives this same reference through UpdateNoteFromChild and
        /// RefreshOneItem.
        /// </summary>
        private readonly Note note;
        private DispatcherTimer timer;

        /// <summary>
        /// Set by a press on the header or the task-name label and cleared on release; the move
        /// handlers act only while it is true.
        /// </summary>
        private bool isMovingWindow;
        /// <summary>
        /// Press position relative to this window, used by Header_MouseMove as the anchor the
        /// pointer should stay on.
        /// </summary>
        private Point dragStart;

        // For timer functionality
        private DispatcherTimer taskTimer;
        /// <summary>
        /// Start of the current running span; while the timer runs, elapsed time is note.TimeSpent
        /// plus DateTime.Now minus this value.
        /// </summary>
        private DateTime timerStart;
        /// <summary>
        /// Window-local running flag that BtnTimer_Click branches on; note.IsTimerRunning is the
        /// copy that is stored and sent to the dashboard, and both are set by the same start and
        /// stop branches.
        /// </summary>
        private bool timerRunning = false;
        /// <summary>
        /// Only ever set to true in this class, so the overrun shake and sound fire at most once
        /// for the life of the window.
        /// </summary>
        private bool notificationDisplayed = false;

        /// <summary>
        /// Stays false until the constructor has filled the controls, so TxtContent_TextChanged
        /// ignores the text set at construction and does not start the timer.
        /// </summary>
        private bool isGUIInitialized = false;
        public string NoteId => note.Id;
        public Note Note => note;
        private SettingsDialog settingsDialog;

        /// <summary>
        /// Window-relative position of the press on the attachment, compared in Window_MouseLeave
        /// against the drag threshold.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Armed by BgImage_MouseLeftButtonClicked when the note has an attachment, and cleared by
        /// Window_MouseLeave after any drag-out attempt.
        /// </summary>
        private bool _isDraggingFile;

        #endregion


        #region Utility basic functions

        public NoteWindow(Note note)
        {
            // Must run first: every control used below is created by the XAML load.
            InitializeComponent();

            this.note = note;

            Width = note.Width;
            Height = note.Height;
            Left = note.Left;
            Top = note.Top;
            Topmost = note.IsTopMost;

            TxtContent.Text = note.Content; 
            // Labels show upper case. Because SaveToModel copies the label text back into the
            // note, the stored name and assignee become upper case after the first save.
            LblTaskName.Text = note.TaskName.ToUpper();
            LblAssignedTo.Text = note.AssignedTo.ToUpper();
            // For example, AllocatedHours 1.5 shows "1.5h".
            LblEstimated.Text = $"{note.AllocatedHours}h";
            TxtEditImpediment.Text = note.ImpedimentText;

            LblImpediment.Text = note.ImpedimentText;

            //If note has an attachment, load its preview image

            if (note.AttachmentBinaryBase64 != "")
            {
                // With an attachment, the stored preview image (ImageBase64) is shown and the
                // save/delete menu is attached; without one, a random bundled background is used.
                BgImage.Source = Base64ToImage(note.ImageBase64);
                CreateAttachmentContextMenu();
            }
            else
            {
                SetRandomBackground();
            }

            // Runs before UpdateTimerButton so the button shows the play glyph at startup.
            ResetTimerOnLoad();
            // Minutes are derived from the hours and truncated: 1.5 h gives 90, 0.01 h gives 0
            // (0.6 truncated).
            note.EstimatedMinutes = (int)(note.AllocatedHours*60);
            UpdateTimeLabel();
            UpdateTimerButton();
            UpdatePinButton();
            UpdateReminderButtonGUI();
            UpdateTimeSpentLabel(note.TimeSpent);
            ChkCompleted.IsChecked = note.IsCompleted;

            // From here on, text changes in TxtContent count as user edits.
            isGUIInitialized = true;
        }

        private void ResetTimerOnLoad()
        {
            // A run left marked as running in storage is not resumed and its span is not added to
            // TimeSpent.
            if (note.IsTimerRunning)
            {
                // Assume app was closed while timer was running – don't auto-continue
                note.IsTimerRunning = false;
            }
        }

        /// <summary>
        /// Picks one of ten background files from Assets/NoteBackgrounds beside the executable; if
        /// the chosen file is absent, BgImage keeps whatever it showed.
        /// </summary>
        private void SetRandomBackground()
        { 
            Random random = new Random();
            // Random.Next's upper bound is exclusive, so the index is 1 to 10.
            int bgIndex = random.Next(1, 11); // bg1.png to bg10.png
            string path = System.IO.Path.Combine(
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "NoteBackgrounds"),
                $"bg{bgIndex}.png");

            if (System.IO.File.Exists(path))
            { 
                BgImage.Source = new BitmapImage(new Uri(path, UriKind.Absolute));
            }
        }


        private static readonly Random rnd = new Random();
        public int BackgroundIndex { get; set; }
        /// <summary>
        /// Loads the background from an application pack resource instead of a file path. The index
        /// is drawn once, when it is still 0, and then reused on later calls.
        /// </summary>
        private void SetBackground(Note note)
        {

            if (BackgroundIndex == 0)
                BackgroundIndex = rnd.Next(1, 11); // 1..10

            string resourcePath = $"pack://application:,,,/Assets/NoteBackgrounds/bg{BackgroundIndex}.png";
            BgImage.Source = new BitmapImage(new Uri(resourcePath));
        }

        public BitmapImage Base64ToImage(string base64)
        {
            // Throws FormatException on text that is not valid Base64.
            byte[] imageBytes = Convert.FromBase64String(base64);
            using (var ms = new MemoryStream(imageBytes))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = ms;
                // OnLoad reads the whole stream during EndInit, so the bitmap stays usable after
                // the using block disposes the MemoryStream.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                return bitmap;
            }
        }

        /// <summary>
        /// Re-encodes any bitmap as PNG and returns it as Base64, so the stored bytes are PNG
        /// whatever the source format was; a null image gives "".
        /// </summary>
        public string ImageToBase64(BitmapImage image)
        {
            if (image == null)
                return "";

            using (var memoryStream = new MemoryStream())
            {
                // Encode the image as PNG (you could also use JpegBitmapEncoder)
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // BitmapFrame.Create wraps the decoded image as the single PNG frame.
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(memoryStream);

                // Convert the binary data to Base64
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }


        /// <summary>
        /// Builds a fresh two-item menu on the background image and replaces any menu set before,
        /// so calling it again after each drop leaves only one menu.
        /// </summary>
        private void CreateAttachmentContextMenu()
        {
            var contextMenu = new ContextMenu();
            BgImage.ContextMenu = contextMenu;


            var saveItem = new MenuItem { Header = "Save File" };

            var deleteItem = new MenuItem { Header = "Delete" };

            contextMenu.Items.Add(saveItem);
            contextMenu.Items.Add(deleteItem);

            saveItem.Click += (s, e) =>
            {
                // A Windows Forms save dialog, suggesting the stored attachment name; nothing is
                // written unless the user confirms with OK.
                using (var dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.Filter = "All Files|*.*";
                    dialog.FileName = note.AttachmentFileName;
                    dialog.Title = "Save attachment - Desktop Notes";
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                       
                        byte[] bytes =
                       Convert.FromBase64String(note.AttachmentBinaryBase64);
                        // Writes the decoded attachment bytes exactly as stored, overwriting an
                        // existing file at the chosen path.
                        File.WriteAllBytes(dialog.FileName, bytes);
                    }
                }

            };


            deleteItem.Click += (s, e) =>
            {
                // Delete clears the attachment bytes and name and restores a random background,
                // while ImageBase64 is left as it is; the change is stored at once and the menu
                // removed.
                note.AttachmentBinaryBase64 = "";
                note.AttachmentFileName = "";
                SetRandomBackground();
                SaveToModel();
                BgImage.ContextMenu = null;
            };
        }


        #endregion

        #region Drag and Drop, moving the window

        /// <summary>
        /// Starts a manual window move; capturing the mouse keeps MouseMove and MouseUp arriving at
        /// the header even when the pointer runs ahead of the window.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 

            isMovingWindow = true;
            dragStart = e.GetPosition(this);
            Mouse.Capture((UIElement)sender);
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMovingWindow && e.LeftButton == MouseButtonState.Pressed )
            {
                // Moving window

                Point currentPos = e.GetPosition(null);
                // The pointer is read relative to the window, which moves each step, so the offset
                // from dragStart is exactly how far to shift. A press at (40,10) with the pointer
                // now at (45,12) moves the window 5 right and 2 down.
                this.Left += currentPos.X - dragStart.X;
                this.Top += currentPos.Y - dragStart.Y;
            }
        }

        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Completed moving window
            isMovingWindow = false;
            // Releasing capture returns mouse input to whatever element is under the pointer.
            Mouse.Capture(null);
        }

        #endregion

        #region Essentials GUI ("TaskName", "Pin", "X", "Content", "Reminder", ...)

        /// <summary>
        /// The task-name label moves the window through DragMove in LblTaskName_MouseMove instead
        /// of the manual offset math of the header.
        /// </summary>
        private void LblTaskName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 
                dragStart = e.GetPosition(this);
                isMovingWindow = true;
                LblTaskName.CaptureMouse();
            
        }

        private void LblTaskName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMovingWindow = false;
            LblTaskName.ReleaseMouseCapture();
            // Stores the new Left and Top once the drag ends.
            SaveToModel();
        }

        private void LblTaskName_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMovingWindow && e.LeftButton == MouseButtonState.Pressed )
            {
                try
                {
                    // DragMove throws InvalidOperationException when the left button is no longer
                    // down; the empty catch ignores that case.
                    DragMove();
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Swaps the label for its text box, sized to the label text, with everything selected so
        /// typing replaces the name.
        /// </summary>
        private void LblTaskName_Click(object sender, MouseButtonEventArgs e)
        {
            TxtTaskName.Text = LblTaskName.Text;
            LblTaskName.Visibility = Visibility.Hidden;
            TxtTaskName.Visibility = Visibility.Visible;
            
            UpdateTaskNameWidth();

            TxtTaskName.Background = System.Windows.Media.Brushes.White;
            TxtTaskName.Focus();
            TxtTaskName.SelectAll();
        }

        private void TxtTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both loss of focus and Enter call FinishTaskNameEdit; if both fire for one edit, the
            // second run reapplies the same text and saves again.
            FinishTaskNameEdit();
        }

        private void TxtTaskName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FinishTaskNameEdit();
                // Marks Enter as handled so it is not also treated as a newline or passed to other
                // handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sizes the label and its editor to the measured label text, capped at 70% of the window
        /// width; a 300 px window caps both at 210 px.
        /// </summary>
        private void UpdateTaskNameWidth()
        {
            double newWidth = CalculateWidthForLabel(LblTaskName);
            LblTaskName.Width = newWidth;
            TxtTaskName.Width = newWidth;
            TxtTaskName.MaxWidth = this.Width * 0.7;
            LblTaskName.MaxWidth = this.Width * 0.7;
        }

        private void FinishTaskNameEdit()
        {
            // The label gets upper case; note.TaskName is set to the raw text below, but
            // SaveToModel then overwrites it with the upper-case label text.
            LblTaskName.Text = TxtTaskName.Text.ToUpper();
            TxtTaskName.Visibility = Visibility.Hidden;
            LblTaskName.Visibility = Visibility.Visible;
            UpdateTaskNameWidth();
            TxtTaskName.Background = System.Windows.Media.Brushes.Transparent;
            note.TaskName = TxtTaskName.Text;
            SaveToModel();
        }



        private void FinishAssignedEdit()
        {
            LblAssignedTo.Text = TxtAssignedTo.Text.ToUpper();
            TxtAssignedTo.Visibility = Visibility.Hidden;
            LblAssignedTo.Visibility = Visibility.Visible;
            note.AssignedTo = TxtAssignedTo.Text;

            // CalculateWidthForLabel already adds 10, so the assignee area is the text width plus
            // 20; the grid, label and editor all take that width.
            double newWidth = CalculateWidthForLabel(LblAssignedTo) + 10;
            LblAssignToGrid.Width = newWidth;
            LblAssignedTo.Width = newWidth;
            TxtAssignedTo.Width = newWidth;
            SaveToModel();
        }

        private void LblAssigned_Click(object sender, MouseButtonEventArgs e)
        {
            TxtAssignedTo.Text = LblAssignedTo.Text;
            LblAssignedTo.Visibility = Visibility.Hidden;
            TxtAssignedTo.Visibility = Visibility.Visible;
            TxtAssignedTo.Background = System.Windows.Media.Brushes.White;
            TxtAssignedTo.Focus();
        }

        private void TxtAssigned_LostFocus(object sender, RoutedEventArgs e)
        {
            FinishAssignedEdit();
        }

        private void TxtAssigned_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FinishAssignedEdit();
            }
        }

        private void FinishEstimatedEdit()
        {
            // The text is parsed with the current culture. On failure the old estimate is kept and
            // the editor still closes. Any parsable number is accepted, including zero or a
            // negative: "2.5" gives 150 minutes and the label "2.5h", "-1" gives -60 minutes.
            if (double.TryParse(TxtEstimated.Text, out double val))
            {
                note.EstimatedMinutes = (int)(val * 60);
                note.AllocatedHours = val;
                LblEstimated.Text =  $"{val}h";
                UpdateTimeLabel();
                SaveToModel();
            }
            TxtEstimated.Visibility = Visibility.Hidden;
            LblEstimated.Visibility = Visibility.Visible;
        }

        private void LblEstimated_Click(object sender, MouseButtonEventArgs e)
        {
            // The editor is seeded from the stored hours, not from the label text with its
            // trailing "h".
            TxtEstimated.Text = note.AllocatedHours.ToString();
            LblEstimated.Visibility = Visibility.Hidden;
            TxtEstimated.Visibility = Visibility.Visible;
            TxtEstimated.Background = System.Windows.Media.Brushes.White;
            TxtEstimated.Focus();
        }

        private void TxtEstimated_LostFocus(object sender, RoutedEventArgs e)
        {
            FinishEstimatedEdit();
        }

        private void TxtEstimated_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) FinishEstimatedEdit();
        }

        /// <summary>
        /// Toggles the task timer. The same method is reached from completion, window closing,
        /// content typing and the button's mouse-down handlers; it does not read e, so callers may
        /// pass null.
        /// </summary>
        private void BtnTimer_Click(object sender, RoutedEventArgs e)
        {
            if (!timerRunning)
            {
                timerStart = DateTime.Now;
                // One DispatcherTimer is created on first start and reused, so Tick is subscribed
                // only once however often the timer is restarted.
                if (taskTimer == null)
                {
                    taskTimer = new DispatcherTimer();
                    taskTimer.Interval = TimeSpan.FromSeconds(1);
                    taskTimer.Tick += TaskTimer_Tick;
                }
                taskTimer.Start();
                timerRunning = true;

                // Starting shows the pause glyph, marks the note as running and pushes it to the
                // dashboard.
                Btn_SwitchToStart();
            }
            else
            {
                taskTimer.Stop();
                timerRunning = false;
                // The running span is added only on stop, which completing the note and closing
                // the window run too.
                note.TimeSpent += DateTime.Now - timerStart;
                // The span added above is written to storage at once, so a stop is never lost on
                // the next load.
                SaveToModel();

                Btn_SwitchToPause();
            }
        }

        /// <summary>
        /// Starting clears the completed tick, so a running task is not shown as completed. The
        /// running flag is only sent to the dashboard here, not stored; the next SaveToModel stores
        /// it.
        /// </summary>
        private void Btn_SwitchToStart()
        {
            BtnTimer.Content = "⏸";
            ChkCompleted.Content = "Completed";
            ChkCompleted.IsChecked = false;
            note.IsTimerRunning = true;
            

            ((App)Application.Current).GetDashboardWindow().UpdateNoteFromChild(note);

        }

        /// <summary>
        /// When called from ChkCompleted_Checked, IsCompleted is already true, so the tick is left
        /// in place; otherwise the box is reset to unchecked.
        /// </summary>
        private void Btn_SwitchToPause()
        {
            BtnTimer.Content = "▶";
            if (note.IsCompleted == false)
            {
                ChkCompleted.Content = "Completed";
                ChkCompleted.IsChecked = false;
            }
            note.IsTimerRunning = false;
            ((App)Application.Current).GetDashboardWindow().UpdateNoteFromChild(note);
        }

        /// <summary>
        /// Hours are truncated toward zero and minutes are the minute part only. 90 min gives "1h
        /// 30m", 60 min gives "1h", -30 min gives "0h -30m" and -90 min gives "-1h -30m".
        /// </summary>
        private string FormatTimeLeft(TimeSpan time)
        {
            int hours = (int)time.TotalHours;
            int minutes = time.Minutes;

            if (minutes == 0)
                return $"{hours}h";
            else
                return $"{hours}h {minutes}m";
        }

        private void TaskTimer_Tick(object sender, EventArgs e)
        {
            // Remaining time is recomputed each tick from stored and running time rather than by
            // counting ticks, so delayed or skipped ticks do not drift. With a 60 min estimate, 50
            // min stored and 11 min running, left is -1 min.
            TimeSpan estimated = TimeSpan.FromMinutes(note.EstimatedMinutes);
            TimeSpan elapsed = note.TimeSpent;
            if (timerRunning) elapsed += DateTime.Now - timerStart;

            TimeSpan left = estimated - elapsed;
           
            // The test is strictly below zero, so reaching exactly 0 does not alert.
            if (left < TimeSpan.Zero && notificationDisplayed == false)
            {
                notificationDisplayed = true;

                // ShakeWindow is not awaited; it runs on the dispatcher between later ticks, and
                // the label updates below go ahead at once.
                ShakeWindow(1, 1500);
                TimerCompletionSound.PlayMp3CompletionSound();
            }
            LblTime.Text =  FormatTimeLeft(left);
            UpdateTimeSpentLabel(elapsed);
        }

        private void UpdateTimeSpentLabel(TimeSpan spent)
        {
            // Minutes are rounded up for display, so any positive time shows at least 1m. For
            // example, 30 s shows "1m", 2 min 10 s shows "3m" and 2 min shows "2m". Zero shows
            // "0m". The hours count whole days too, so 25 h shows "25h : 0m".
            int totalMinutes = spent.TotalSeconds > 0 ? (int)Math.Ceiling(spent.TotalMinutes) : 0;
            // Remainder after whole hours, so 125 minutes displays as "2h : 5m".
            int adjustedMinutes = totalMinutes % 60;

            if (totalMinutes >= 60)
                LblTimeSpent.Text = $"{totalMinutes / 60}h : {adjustedMinutes}m";
            else
                LblTimeSpent.Text = $"{adjustedMinutes}m";
        }

        private void StopTimer()
        {

            // Works on the note's TimerStart and SpentMinutes, which are separate from the
            // TimeSpent used by the timer button; whole minutes are truncated, so 2 min 59 s adds
            // 2.
            if (note.TimerStart != null)
                note.SpentMinutes += (int)(DateTime.Now - note.TimerStart.Value).TotalMinutes;
            note.IsTimerRunning = false;
            note.TimerStart = null;
            if (timer != null)
                timer.Stop();

        }

        private void UpdateTimerButton()
        {
            // Reads the stored flag, which ResetTimerOnLoad cleared, so a freshly opened note
            // shows the play glyph.
            BtnTimer.Content = note.IsTimerRunning ? "⏸" : "▶";
        }

        private void UpdateTimeLabel(int? spentOverride = null)
        {
            // Uses only stored TimeSpent, without any running span: a 90 min estimate with 30 min
            // spent shows "1h".
            TimeSpan estimated = TimeSpan.FromMinutes(note.EstimatedMinutes);
            TimeSpan left = estimated - note.TimeSpent;

            LblTime.Text = FormatTimeLeft(left);
            UpdateTimeSpentLabel(note.TimeSpent);
        }

        public void BtnPin_Click(object sender, RoutedEventArgs e)
        {
            // SaveToModel copies Topmost into IsTopMost, so the pin state is stored with the rest
            // of the note.
            Topmost = !Topmost;
            UpdatePinButton();
            SaveToModel();
        }

        private void ChkCompleted_Checked(object sender, RoutedEventArgs e)
        {
            // Set before stopping the timer, so the Btn_SwitchToPause call inside BtnTimer_Click's
            // stop branch sees a completed note and leaves the box checked.
            note.IsCompleted = true;
            // Completing stops a running timer as the timer button does, adding its span.
            if (timerRunning) BtnTimer_Click(sender, e);

            ChkCompleted.Content = "Completed";
            SaveToModel();

            // Completing pauses the display and notifies the dashboard.
            Btn_SwitchToPause();
            ((App)Application.Current).GetDashboardWindow().RefreshOneItem(note);




        }

        private void ChkCompleted_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only clears the flag and saves; the timer is not started.
            note.IsCompleted = false;
            ChkCompleted.Content = "Completed";
            SaveToModel();
        }

        private void BtnAddTime_Click(object sender, RoutedEventArgs e)
        {
            // Folds the running span into TimeSpent and restarts the span at now, so a later stop
            // does not count the same time twice; 10 min of running adds 10 min here. Does nothing
            // while stopped.
            if (timerRunning)
            {
                var elapsedNow = DateTime.Now - timerStart;
                note.TimeSpent += elapsedNow;
                timerStart = DateTime.Now;
                SaveToModel();
            }
        }

        /// <summary>
        /// Both states use bold text; only the glyph and colors change.
        /// </summary>
        private void UpdatePinButton()
        {
            BtnPin.Content = Topmost ? "📍" : "📌"; 
            if (Topmost)
            {
                BtnPin.Background = System.Windows.Media.Brushes.Black;
                BtnPin.Foreground = System.Windows.Media.Brushes.WhiteSmoke; // contrast color
                BtnPin.FontWeight = FontWeights.Bold;
            }
            else
            {
                BtnPin.Background = System.Windows.Media.Brushes.LightGray; // or any unpinned state color
                BtnPin.Foreground = System.Windows.Media.Brushes.Black;   // default text
                BtnPin.FontWeight = FontWeights.Bold;
            }
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing stops a run as the timer button does, adding its span to TimeSpent before the
            // final save, so the stored note is never left marked as running.
            if (note.IsTimerRunning)
            {
                // note.IsTimerRunning and timerRunning are set together by the timer button's
                // start and stop branches, so this call takes the stop branch.
                BtnTimer_Click(sender, null);
            }
            SaveToModel();
        }

        #endregion

        #region Impediment

        /// <summary>
        /// Opens the editor seeded from the stored text with all of it selected; it closes on Enter
        /// or loss of focus.
        /// </summary>
        private void LblImpedimentIcon_Click(object sender, MouseButtonEventArgs e)
        {
            TxtEditImpediment.Text = note.ImpedimentText;
            TxtEditImpediment.Visibility = Visibility.Visible;
            TxtEditImpediment.Focus();
            TxtEditImpediment.SelectAll();
        }

        private void TxtImpediment_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TxtEditImpediment.Visibility = Visibility.Hidden;
                SaveImpediment();
            }
        }

        private void TxtImpediment_LostFocus(object sender, RoutedEventArgs e)
        {
            TxtEditImpediment.Visibility = Visibility.Hidden;
            // This color is set again by UpdateImpediment, reached through SaveImpediment just
            // below.
            LblImpedimentIcon.Foreground = string.IsNullOrWhiteSpace(TxtEditImpediment.Text) ? System.Windows.Media.Brushes.Gray : System.Windows.Media.Brushes.Red;
            SaveImpediment();
        }

        /// <summary>
        /// Updates only the in-memory note and the display; the text reaches storage at the next
        /// SaveToModel, which also copies TxtEditImpediment.Text.
        /// </summary>
        private void SaveImpediment()
        {
            note.ImpedimentText = TxtEditImpediment.Text;
            TxtEditImpediment.Visibility = Visibility.Hidden;
            UpdateImpediment();


        }

        /// <summary>
        /// Two display states: with text, a red icon with the text as tooltip plus a visible red
        /// label; without text, a black icon offering to add one and a hidden label.
        /// </summary>
        private void UpdateImpediment()
        {

            if (!string.IsNullOrWhiteSpace(note.ImpedimentText))
            {
                TxtEditImpediment.Visibility = Visibility.Hidden;
                LblImpedimentIcon.Text = " ! ";
                LblImpedimentIcon.Foreground = System.Windows.Media.Brushes.Red;
                LblImpedimentIcon.ToolTip = note.ImpedimentText;

                LblImpediment.Visibility = Visibility.Visible;
                LblImpediment.Text = note.ImpedimentText;
                LblImpediment.Foreground = System.Windows.Media.Brushes.Red;
                LblImpediment.FontSize = 9;
                LblImpediment.Width = CalculateWidthForLabel(LblImpediment);
                // ActualWidth is 0 before the first layout, hence the fallbacks; the second
                // MaxWidth assignment below replaces this one, so before layout the cap is 120.
                LblImpediment.MaxWidth = this.ActualWidth * 0.7 <= 0 ? 100 : this.ActualWidth * 0.7;
                // The editor takes the measured label width, taken before the cap is applied.
                TxtEditImpediment.Width = LblImpediment.Width;
                LblImpediment.MaxWidth = this.ActualWidth * 0.7 <= 0 ? 120 : this.ActualWidth * 0.7;

            }

            else 
            {
                LblImpedimentIcon.Text = " ! ";
                LblImpedimentIcon.Foreground = System.Windows.Media.Brushes.Black;
                LblImpedimentIcon.ToolTip = "Add Impediment";
                LblImpedimentIcon.HorizontalAlignment = HorizontalAlignment.Left;
                LblImpedimentIcon.Width = 15;

                LblImpediment.Text = "";
                LblImpediment.Visibility = Visibility.Hidden;
                LblImpediment.FontSize = 9;
                LblImpediment.Foreground = System.Windows.Media.Brushes.Black;
                LblImpediment.MaxWidth = this.ActualWidth * 0.7;
                TxtEditImpediment.Width = 120;
                TxtEditImpediment.HorizontalAlignment = HorizontalAlignment.Left;
                TxtEditImpediment.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The same sizing FinishAssignedEdit applies, used on load before any edit.
        /// </summary>
        private void UpdateAssignedToWidth()
        {
            double newWidth = CalculateWidthForLabel(LblAssignedTo) + 10;
            LblAssignToGrid.Width = newWidth;
            LblAssignedTo.Width = newWidth;
            TxtAssignedTo.Width = newWidth;
        }

        /// <summary>
        /// Measures the label's text in its own font, style, weight and stretch at 1 pixel per DIP,
        /// including trailing spaces, and adds 10 for padding.
        /// </summary>
        private static double CalculateWidthForLabel(TextBlock textLabel)
        {
            var typeface = new Typeface(
                textLabel.FontFamily,
                textLabel.FontStyle,
                textLabel.FontWeight,
                textLabel.FontStretch);

            var formattedText = new FormattedText(
                textLabel.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                textLabel.FlowDirection,
                typeface,
                textLabel.FontSize,
                textLabel.Foreground,
                new NumberSubstitution(), 1);

            return formattedText.WidthIncludingTrailingWhitespace + 10;
        }

        #endregion
        #region Save

        /// <summary>
        /// Copies the window's state into the note, then reloads the whole stored list so other
        /// notes keep their stored values, and overwrites the entry with the same Id field by
        /// field. A note not yet stored is appended as this instance. The whole list is written
        /// back and the dashboard refreshes this note.
        /// </summary>
        private void SaveToModel()
        {
            note.Left = this.Left;
            note.Top = this.Top;
            note.Width = this.Width;
            note.Height = this.Height;
            note.IsTopMost = this.Topmost;
            // Label text wins over any raw text stored earlier in the note, so the stored names
            // are the upper-case versions.
            note.TaskName = LblTaskName.Text;
            note.AssignedTo = LblAssignedTo.Text;
            // The editor's text is stored even if the impediment edit was never confirmed.
            note.ImpedimentText = TxtEditImpediment.Text;
            if (note.Content != TxtContent.Text)
                note.Content = TxtContent.Text;


            // Reloading on every save keeps changes made elsewhere to other notes; only this
            // note's entry is replaced.
            var notes = NotesStorage.Load().ToList();
            var existing = notes.FirstOrDefault(n => n.Id == note.Id);
            if (existing != null)
            {
                if (existing.Content != note.Content)
                    existing.Content = note.Content;
                if (existing.ImageBase64 != note.ImageBase64)
                    existing.ImageBase64 = note.ImageBase64;
                if (existing.AttachmentBinaryBase64 != note.AttachmentBinaryBase64)
                    existing.AttachmentBinaryBase64 = note.AttachmentBinaryBase64;
                if (existing.AttachmentFileName != note.AttachmentFileName)
                    existing.AttachmentFileName = note.AttachmentFileName;

                // reminder_timer is not copied; only reminderTime is stored.
                existing.Left = note.Left;
                existing.Top = note.Top;
                existing.Width = note.Width;
                existing.Height = note.Height;
                existing.IsTopMost = note.IsTopMost;
                existing.TaskName = note.TaskName;
                existing.AssignedTo = note.AssignedTo;
                existing.EstimatedMinutes = note.EstimatedMinutes;
                existing.AllocatedHours = note.AllocatedHours;
                existing.SpentMinutes = note.SpentMinutes;
                existing.IsTimerRunning = note.IsTimerRunning;
                existing.TimerStart = note.TimerStart;
                existing.reminderTime = note.reminderTime;
                existing.TimeSpent = note.TimeSpent;
                existing.IsCompleted = note.IsCompleted;
                existing.ImpedimentText = note.ImpedimentText;
            }
            else
            {
                notes.Add(note);
            }

            NotesStorage.Save(notes);
            ((App)Application.Current).GetDashboardWindow().RefreshOneItem(note);


        }

        /// <summary>
        /// Any typing in the content starts the timer if it is stopped, and resets the search start
        /// so FindText never begins past the end of the edited text.
        /// </summary>
        private void TxtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isGUIInitialized == false)
                return;
            
            if (note.IsTimerRunning == false)
                BtnTimer_Click(sender, e);

            _lastSearchIndex = 0;
        }

        #endregion
        #region Shake Window

        /// <summary>
        /// Jitters the window around its position for durationMs, then puts it back and focuses it.
        /// Next's upper bound is exclusive, so intensity 1 gives offsets of -1 or 0.
        /// </summary>
        public async Task ShakeWindow(int intensity = 2, int durationMs = 100)
        {
            // Makes the window topmost for 3.5 s so the shake is seen even behind other windows.
            MakeWindowVisibleMilliseconds(3500);

            var originalLeft = this.Left;
            var originalTop = this.Top;

            var rand = new Random();

            // Timer-based loop to allow shaking for specified duration
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Each step waits at least 15 ms, so 1500 ms gives at most about 100 moves.
            while (stopwatch.ElapsedMilliseconds < durationMs)
            {
                this.Left = originalLeft + rand.Next(-intensity, intensity);
                this.Top = originalTop + rand.Next(-intensity, intensity);

                await Task.Delay(15);
            }

            // Restore original position
            this.Left = originalLeft;
            // The exact saved position is restored, so the shake leaves no drift.
            this.Top = originalTop;

            this.Focus();
        }

        public void MakeWindowVisibleMilliseconds(int milliseconds = 3500)
        {
            // Does nothing for a pinned window, so it is never unpinned afterwards.
            if (this.Topmost == false)
            {
                this.Topmost = true;
                // The delay is queued at ApplicationIdle priority, so the countdown starts once
                // the dispatcher is idle rather than at this call.
                this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    await Task.Delay(milliseconds);
                    this.Topmost = false;
                }), DispatcherPriority.ApplicationIdle);
            }

        }

        /// <summary>
        /// Attaches the first dropped file to the note. Images become both the preview and a
        /// smaller attachment; allowed other files keep their full bytes behind an extension icon.
        /// Type and size limits come from the app config, and a refusal opens the settings dialog.
        /// </summary>
        private void ImageCanvas_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) // Handle only file drops
            {

                // Only the first path of a multi-file drop is used.
                string filePath = ((string[])e.Data.GetData(DataFormats.FileDrop)).FirstOrDefault();



                if (filePath != null)
                {
                    if (!File.Exists(filePath))
                    {
                        MessageBox.Show("The specified file could not be found, or the file path is not correct.", "Desktop Notes");
                        return;
                    }

                    var config = ((App)Application.Current).GetConfig();


                    // The extension is compared in lower case, so ".PNG" or ".JPG" is treated as an
                    // image too.
                    string lowerCasePath = filePath.ToLowerInvariant();
                    // Exactly these extensions decide the category; anything else, for example
                    // ".gif", falls into no category.
                    bool isImageFile = lowerCasePath.EndsWith(".png") || lowerCasePath.EndsWith(".jpg") || lowerCasePath.EndsWith(".jpeg") || lowerCasePath.EndsWith(".ico") || lowerCasePath.EndsWith(".bmp");
                    bool isDocumentFile = lowerCasePath.EndsWith(".txt") || lowerCasePath.EndsWith(".doc") || lowerCasePath.EndsWith(".pdf") || lowerCasePath.EndsWith(".docx") || lowerCasePath.EndsWith(".pptx") || lowerCasePath.EndsWith(".xlsx");
                    bool isMusicFile = lowerCasePath.EndsWith(".mp3") || lowerCasePath.EndsWith(".wav") || lowerCasePath.EndsWith(".ogg") || lowerCasePath.EndsWith(".flac");
                    bool isVideoFile = lowerCasePath.EndsWith(".mp4") || lowerCasePath.EndsWith(".avi") || lowerCasePath.EndsWith(".mkv") || lowerCasePath.EndsWith(".mov");


                    // First gate: a non-image is refused here only when the any-files, documents
                    // and music options are all off.
                    if (!isImageFile && !config.isAllowDragAndDropAnyFiles && !config.isAllowDragAndDropDocuments && !config.isAllowDragAndDropMusic)
                    {
                        MessageBox.Show("Only .ico, .png, and .jpg file formats are supported. You can modify allowed file types in the application settings.", "Desktop Notes");
                        settingsDialog = new SettingsDialog();
                        settingsDialog.Owner = this;
                        settingsDialog.ShowDialog();
                        return;
                    }

                    if (isImageFile == true)
                    {
                        // resize and display the image
                        this.BgImage.Source = FileHelper.LoadResizedImage(filePath, (int)this.BgImage.Width, (int)this.BgImage.Height);

                        // The preview is resized to BgImage's size before it is stored as PNG
                        // Base64.
                        note.ImageBase64 = ImageToBase64(this.BgImage.Source as BitmapImage);

                        // The attachment is the helper's reduced image, re-encoded as PNG, not the
                        // file's own bytes. Nothing here calls SaveToModel, so the attachment is
                        // stored at the next save.
                        note.AttachmentBinaryBase64 = ImageToBase64(FileHelper.ResizeToLessThan1MB(filePath, 0.8));
                        note.AttachmentFileName = Path.GetFileName(filePath);

                        CreateAttachmentContextMenu();
                        return;
                    }


                    // Without the any-files option, documents and music pass here only when their
                    // own option is on. Video is accepted only with the any-files option.
                    if (config.isAllowDragAndDropAnyFiles == false && !(isDocumentFile && config.isAllowDragAndDropDocuments || isMusicFile && config.isAllowDragAndDropMusic))
                    {
                        // Second gate for non-images: with any-files off, an ".mp4" is refused
                        // here even when documents and music are on, and a ".pdf" passes only with
                        // the documents option.
                        MessageBox.Show("The selected file type is not attachable. You may modify the allowed file types in the application settings.", "Desktop Notes");
                        settingsDialog = new SettingsDialog();
                        settingsDialog.Owner = this;
                        settingsDialog.ShowDialog();
                        return;
                    }


                    FileInfo fileInfo = new FileInfo(filePath);
                    long sizeInBytes = fileInfo.Length;

                    // 10 * 1024 * 1024 is 10,485,760 bytes; a file of exactly that size passes
                    // because the test is strictly greater.
                    if (isImageFile==false && sizeInBytes > 10 * 1024 * 1024 && !config.isAllowDragAndDropLargeFiles) // 10485760 ==> 10mb file size limit
                    {
                        MessageBox.Show("The file exceeds the 10 MB size limit and was not saved to the archive. You can enable support for large files in the application settings.", "Desktop Notes");
                        settingsDialog = new SettingsDialog();
                        settingsDialog.Owner = this;
                        settingsDialog.ShowDialog();
                        return;
                    }

                    // Images returned earlier, so every file reaching this point is a non-image.
                    if (!isImageFile)
                    {
                        var ext = Path.GetExtension(filePath);
                        BgImage.Source = FileHelper.GetDefaultFileIcon(ext);
                        note.ImageBase64 = ImageToBase64(this.BgImage.Source as BitmapImage);

                        // The whole file is kept as Base64, about four characters for every three
                        // bytes, so a 9 MB file stores roughly 12 MB of text.
                        note.AttachmentBinaryBase64 = Convert.ToBase64String(File.ReadAllBytes(filePath));
                        note.AttachmentFileName = Path.GetFileName(filePath);
                        CreateAttachmentContextMenu();
                        return;
                    }
                }



            }
        }

        private void Attachment_MouseLeftButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // Opens the attachment only on a double-click and only when one exists; marking the
            // event handled keeps the press from going further.
            if (e.ClickCount >= 2 && note.AttachmentBinaryBase64 != "")
            {
                e.Handled = true;
                OpenAttachedFile_MouseDoubleClick();
            }
        }

        private void BgImage_MouseLeftButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // A press on the attachment arms the drag out that Window_MouseLeave starts.
            if (note.AttachmentBinaryBase64 != "")
            {
                _startPoint = e.GetPosition(null);
                _isDraggingFile = true;
            }
        }

        /// <summary>
        /// Writes the attachment to the temp folder under its own name, opens it with the shell's
        /// default program, and starts two background tasks: one waits for that program to exit and
        /// keeps any edit, the other waits until the file can be locked and deletes it.
        /// </summary>
        private void OpenAttachedFile_MouseDoubleClick()
        {
            try
            {
                

                // Decodes the attachment bytes, or the preview image when there are none.
                byte[] fileBytes = note.AttachmentBinaryBase64 != "" ? Convert.FromBase64String(note.AttachmentBinaryBase64) : Convert.FromBase64String(note.ImageBase64);
                if (fileBytes == null) return;


                // Save to file
                string tempFile = Path.Combine(Path.GetTempPath(), note.AttachmentFileName ?? "");
                File.WriteAllBytes(tempFile, fileBytes);


                // Start the default application with the file and wait for it to exit
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = tempFile,
                    UseShellExecute = true
                });

                // With UseShellExecute, Process.Start can return null when the file is handed to a
                // program that is already running; then no edit check runs and only
                // EditFileFetcher cleans up.
                if (process != null)
                    Task.Run(() =>
                    {
                        process.WaitForExit();
                        Task.Run(ProcessEditDecision);
                    });


               // Started whether or not a process was returned.
               Task.Run(EditFileFetcher);

                async Task ProcessEditDecision()
                {
                    try
                    { 
                        // Any change to the file's bytes counts as an edit, whatever its length,
                        // and the temp file is deleted either way. This runs on a worker thread,
                        // so the save, which reads the window's controls, runs on the window's.
                        var fileBytes2 = File.ReadAllBytes(tempFile);
                        if (!fileBytes2.SequenceEqual(fileBytes))
                        {
                            // The edited bytes replace the attachment while the preview image
                            // stays as it was.
                            note.AttachmentBinaryBase64 = Convert.ToBase64String(fileBytes2);
                            Dispatcher.Invoke(SaveToModel);
                        }
                            

                        File.Delete(tempFile);
                    }
                    catch 
                    {  }
                    

                }

                // This runs alongside ProcessEditDecision. Whichever deletes the temp file first
                // wins, and the other one's failure is swallowed.
                async Task EditFileFetcher()
                {
                    // Waiting to be able to delete the file
                    while (true)
                    {
                        // The first check comes after 1 s; after each failed open it waits a
                        // further 2 s, so checks repeat about every 3 s.
                        try
                        {
                            await Task.Delay(1000);
                            // FileShare.None succeeds only when no other process has the file
                            // open.
                            using (var stream = File.Open(tempFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            {
                                break;
                            }
                        }
                        catch
                        {
                            // The other task may have deleted the file already, and then there is
                            // nothing left to wait for.
                            if (!File.Exists(tempFile)) break;
                            await Task.Delay(2000);
                        }
                    }
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {}
                }


            }
            catch (Exception ex)
            {
                // Shows the exception message, for example when the temp file cannot be written.
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void BtnReminder_Click(object sender, RoutedEventArgs e)
        {
            // The reminder dialog opens only after the activation check passes.
            if (!SystemMessageDialog.VerifyActivationCompleted("Calendar Reminder", this))
            {
                return;
            }
            ReminderForm dlg = new ReminderForm(note.reminderTime, this);
            var result = dlg.ShowDialog();

            // OK hands the chosen time to the dashboard, which starts the reminder timer; any
            // result other than OK or Abort leaves the reminder unchanged.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                DateTime selectedDateTime = dlg.m_selectedDateTime;

                ((App)Application.Current).GetDashboardWindow().StartReminderTimer(note, selectedDateTime);
                ((App)Application.Current).GetDashboardWindow().RefreshOneItem(note);

            }
            else if (result == System.Windows.Forms.DialogResult.Abort)
            {
                // Abort from the dialog clears the reminder and drops its timer.
                note.reminderTime = null;
                // The Abort path changes only the in-memory note; it is stored at the next
                // SaveToModel.
                note.reminder_timer?.Stop();
                note.reminder_timer = null;
            }

            UpdateReminderButtonGUI();
        }

        public void UpdateReminderButtonGUI()
        {

            // DateTime.MinValue counts the same as no reminder.
            if (note.reminderTime != null && note.reminderTime != DateTime.MinValue)
                LblReminderIcon.Text = "  🔔 ";
            else
                LblReminderIcon.Text = "  🔕 ";

        }


        /// <summary>
        /// Width and impediment sizing run here because UpdateImpediment uses ActualWidth, which
        /// layout has set by Loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTaskNameWidth();
            UpdateImpediment();
            UpdateAssignedToWidth();


            // Hooked here, in code, so a double-click on the image opens the attachment.
            this.BgImage.MouseLeftButtonDown += Attachment_MouseLeftButtonClicked;

            DesktopNotes.Utils.UserInputProtection.DisableWindowScreenshot(this);
        }

        /// <summary>
        /// Hides controls as the free width shrinks, using the window's set Width. With 200 px free
        /// all show; at 150 the completed box hides; at 120 the time-spent label hides too; at 40
        /// the timer button hides as well.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double occupied = LblAssignedTo.ActualWidth + LblTime.ActualWidth;

            ChkCompleted.Visibility = base.Width - occupied <= 175 ? Visibility.Hidden : Visibility.Visible;
            LblTimeSpent.Visibility = base.Width - occupied <= 135 ? Visibility.Hidden : Visibility.Visible;
            BtnTimer.Visibility = base.Width - occupied <= 45 ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            // Runs only when a press on the attachment armed the drag and the left button reads as
            // released when the pointer leaves the window.
            if (_isDraggingFile && Mouse.LeftButton == MouseButtonState.Released)
            {
                try
                {
                    byte[] fileBytes = note.AttachmentBinaryBase64 != "" ? Convert.FromBase64String(note.AttachmentBinaryBase64) : Convert.FromBase64String(note.ImageBase64);
                    if (fileBytes == null)
                        return;
                    var endPoint = e.GetPosition(null);
                    var diff = _startPoint - endPoint;
                    if (_isDraggingFile)
                    {
                        // Only a move beyond the system drag threshold counts; a smaller one just
                        // disarms the drag below.
                        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            // Save to file
                            var tempFile = Path.Combine(Path.GetTempPath(), note.AttachmentFileName ?? "");
                            // Save temp file
                            File.WriteAllBytes(tempFile, fileBytes);

                            // Start Explorer drag operation (not WPF DND)
                            var data = new DataObject(DataFormats.FileDrop, new[] { tempFile });
                            // DoDragDrop blocks until the drop ends, so the temp file is deleted
                            // only after the target has copied or moved it.
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll);
                            File.Delete(tempFile);
                            _isDraggingFile = false;
                            Mouse.OverrideCursor = null;

                            
                        }
                    }
                    
                }
                catch { }
                // The drag is always disarmed, even when the threshold was not met or an error was
                // swallowed.
                _isDraggingFile = false;
                Mouse.OverrideCursor = null;


            }
        }

        /// <summary>
        /// Start position for the next FindText search; reset to 0 on any content change and when a
        /// search finds nothing.
        /// </summary>
        private int _lastSearchIndex = 0;
        /// <summary>
        /// Case-insensitive search that moves forward from the previous match. In "ab xab",
        /// searching "ab" selects index 0, then 4, then finds nothing and resets, so the fourth
        /// call starts again at the top.
        /// </summary>
        public void FindText(string search)
        {
            if (string.IsNullOrEmpty(search)) return;

            int index = TxtContent.Text.IndexOf(search, _lastSearchIndex, StringComparison.OrdinalIgnoreCase);
            if (index == -1)
            {
                _lastSearchIndex = 0; // reset
                return;
            }

            if (index >= 0)
            {
                TxtContent.Focus();
                TxtContent.Select(index, search.Length);

                // Optional: bring highlighted part into view
                TxtContent.Dispatcher.InvokeAsync(() =>
                {
                    // Scrolling is queued on the dispatcher so it runs after focus and selection
                    // have been applied.
                    TxtContent.ScrollToLine(TxtContent.GetLineIndexFromCharacterIndex(index));
                });
            }

            _lastSearchIndex = index + search.Length;
        }

        // Prevents deflecting the input buttons to the parent's window
        private void BtnTimer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the timer the same way a click does.
            BtnTimer_Click(sender, e);
        }


        private void BtnTimer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the timer the same way a click does.
            BtnTimer_Click(sender, e);
        }
    }
}

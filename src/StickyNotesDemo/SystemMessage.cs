/*
 * Plays short completion sounds and shows a topmost message dialog that gates trial features and
 * checks the system region. Beep melodies run Console.Beep on a thread-pool task, while MP3
 * playback goes through one shared static MediaPlayer and falls back to a melody when the file is
 * missing. VerifyActivationCompleted bumps per-feature counters on the shared App config and
 * passes while a limit holds or the full version is activated. Past a limit, an authenticated user
 * sees the dialog, whose Activate button opens the About window to start store activation.
 */
using DesktopNotes;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Windows.Graphics;
using WinRT.Interop;
using static StickyNotesDemo.App;
using Button = System.Windows.Controls.Button;
using Point = System.Windows.Point;
using Window = System.Windows.Window;

namespace StickyNotesDemo
{
    public static class TimerCompletionSound
    {
        /// <summary>
        /// Beep frequencies in hertz, shared by the first two melodies.
        /// </summary>
        private const int G5 = 784;
        private const int B5 = 988;
        private const int D6 = 1175;

        // Beep
        public static async Task PlayAsync()
        {
            // Console.Beep blocks for each note, so the melody runs on the thread pool; here it
            // lasts about 220+40+260+50+420 = 990 ms.
            await Task.Run(async () =>
            {
                Console.Beep(G5, 220);
                await Task.Delay(40);
                Console.Beep(B5, 260);
                await Task.Delay(50);
                Console.Beep(D6, 420);
            });
        }

        // Beep
        public static async Task PlayTaskCompletionMelody()
        {
            // The same three notes as PlayAsync but shorter, about 790 ms in all.
            await Task.Run(async () =>
            {
                Console.Beep(G5, 180);
                await Task.Delay(40);
                Console.Beep(B5, 200);
                await Task.Delay(50);
                Console.Beep(D6, 320);
            });
        }

        // Beep
        public static async Task PlaySoftBell()
        {
            await Task.Run(async () =>
            {
                Console.Beep(880, 400);  // A5
                await Task.Delay(60);
                Console.Beep(1319, 220); // E6
                await Task.Delay(40);
                Console.Beep(1047, 180); // C6
            });
        }

        /// <summary>
        /// One player shared by every call, so starting a new file stops whatever was playing
        /// before.
        /// </summary>
        private static MediaPlayer _player = new MediaPlayer();

        // SoundEffectsEnabled
        public static void PlayMp3CompletionSound()
        {
            // Config is read on each call, so toggling the setting takes effect at once; when
            // disabled, not even the beep fallback plays.
            if (((App)Application.Current).GetConfig().isSoundEffectsEnabled == false)
                return;

            // The path is relative to the application base directory, so the file must sit under
            // Assets/Sounds in the output folder.
            PlayMp3(System.IO.Path.Join(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Sounds", "time_expired.mp3"));
        }

        public static void PlayMp3(string filePath)
        {
            // A blank or missing path starts the beep melody without awaiting it, so this method
            // returns at once.
            if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath))
            {
                PlayTaskCompletionMelody();
                return;
            }

            _player.Stop(); // stop any currently playing sound
            _player.Open(new Uri(filePath, UriKind.Absolute));
            // When playback ends or fails, the player is closed, which releases the opened file.
            _player.MediaEnded += (s, e) =>
            {
                _player.Stop();
                _player.Close();
            };
            _player.MediaFailed += (s, e) =>
            {
                _player.Close();
            };
            // Play starts playback and returns before the sound finishes.
            _player.Play();
        }
    }

   
    public partial class SystemMessageDialog : Window
    {
        private static uint feature_trial_max_use_limit = 653;
        private static uint runtime_activated_feature_use_counter = 0;
        private App.AppConfig _config;

        public void CenterWindow(Window window)
        {
            IntPtr hWnd = new WindowInteropHelper(window).Handle;
            WindowId windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
            AppWindow appWindow = AppWindow.GetFromWindowId(windowId);

            DisplayArea displayArea =
                DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);

            // Centers within the work area of the display holding the window, falling back to the
            // primary display. For example, a width of 1920 and a window 800 wide give left = 560.
            // Move takes screen coordinates, so the work area's origin is added.
            var left = displayArea.WorkArea.X + (displayArea.WorkArea.Width - appWindow.Size.Width) / 2;
            var top = displayArea.WorkArea.Y + (displayArea.WorkArea.Height - appWindow.Size.Height) / 2;

            appWindow.Move(new PointInt32(left, top));
        }
        /// <summary>
        /// Topmost keeps the dialog above other windows, and the config is cached for the instance.
        /// </summary>
        public SystemMessageDialog()
        {
            InitializeComponent();
            Topmost = true;
            _config = ((App)Application.Current).GetConfig();
        }

        /// <summary>
        /// Activated installs always pass; otherwise each known feature counts its uses against a
        /// limit: Search 500, New note 25, Reminder 25, Theme 1, Drag &amp; Drop 10. For example,
        /// the 26th New note call raises its counter to 26, fails 26 &lt;= 25 and falls through.
        /// Names are matched with Contains in this order, so the first match wins, and an unknown
        /// name raises no counter.
        /// </summary>
        public static bool VerifyActivationCompleted(string featureName, Window? parent)
        {
            runtime_activated_feature_use_counter++;

            AppConfig config = ((App)(System.Windows.Application.Current)).GetConfig();
            if (config.IsFullVersionActivated())
                return true;

            if (featureName.Contains("Search"))
            {
                config.feature_search_use_counter++;
                if (config.feature_search_use_counter <= 500)
                    return true;
            }
            else if (featureName.Contains("New note"))
            {
                config.feature_newnote_use_counter++;
                if (config.feature_newnote_use_counter <= 25)
                    return true;
            }
            else if (featureName.Contains("Reminder"))
            {
                config.feature_reminder_use_counter++;
                if (config.feature_reminder_use_counter <= 25)
                    return true;
            }
            else if (featureName.Contains("Theme"))
            {
                config.feature_theme_use_counter++;
                if (config.feature_theme_use_counter <= 1)
                    return true;
            }
            else if (featureName.Contains("Drag & Drop"))
            {
                config.feature_draganddrop_use_counter++;
                if (config.feature_draganddrop_use_counter <= 10)
                    return true;
            }

            // An unauthenticated user is refused silently, with no dialog.
            if (AppConfig.IsAuthenticated == false)
                return false;

            SystemMessageDialog dlg = new SystemMessageDialog();
            dlg.Activate();

            // The parent becomes owner only when one is given and the main window is active.
            if (parent != null && System.Windows.Application.Current.MainWindow.IsActive)
                dlg.Owner = parent;

            dlg.Title = "Activation Required - " + featureName;
            dlg.MsgText.TextWrapping = TextWrapping.Wrap;
            dlg.MsgText.Text = "This feature is available only in the activated version. Would you like to continue with activation?";
            // Only the Activate choice is offered; Quit stays hidden.
            dlg.ButtonActivate.Visibility = Visibility.Visible;
            dlg.ButtonQuit.Visibility = Visibility.Collapsed;

            // ShowDialog blocks until the dialog closes, and the result is false whatever the
            // choice, so callers must check again after activation.
            dlg.ShowDialog();

            return false;
        }

        /// <summary>
        /// Opens the About window centered over the main window, begins store activation, then
        /// shows it modally.
        /// </summary>
        public static void ActivateProduct()
        {
            About w = new About()
            {
                Topmost = true,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            w.OpenActivationMicrosoftStore();
            w.ShowDialog();
        }

        private void Activate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes this modal dialog before the About window opens.
            DialogResult = true;
            SystemMessageDialog.ActivateProduct();
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, once the window exists, so the title bar and theme can be applied.
            DashboardWindow.MakeCustomColorTitleBarAndColorTheme(this);
        }

        public static bool VerifySystemRequirementsAndQuit()
        {
            // Uppercased two-letter region code; only US, CA and JP pass the switch below.
            string systemRegion = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpperInvariant(); // US, CA, JP
            string languageCode = CultureInfo.InstalledUICulture.Name.ToLowerInvariant(); //en-us

            switch (systemRegion)
            {
                case "US":
                case "CA":
                case "JP":
                    return true;
            }

            // Any other region shows the dialog with its default content modally and reports
            // false.
            new SystemMessageDialog().ShowDialog();
            return false;
        }
    }
}

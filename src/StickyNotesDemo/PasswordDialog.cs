/*
 * Shows one password prompt that sets the admin password on first run and checks it on later runs.
 * The constructor reads the app config and picks the title from it. Pressing Enter in the password
 * box passes the text to PasswordCheck, which sets the dialog result. The failed-attempt counter
 * is static, so every instance in the process shares it and opening a new dialog does not reset
 * it.
 */
using System.Windows;
using System.Windows.Input;

namespace StickyNotesDemo
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {
        App.AppConfig _config;
        /// <summary>
        /// Counts wrong entries across all dialogs in the process; the fourth failure closes the
        /// dialog as not accepted.
        /// </summary>
        static uint password_attempts = 0;

        public PasswordDialog()
        {
            InitializeComponent();
            _config = ((App)Application.Current).GetConfig();
            if (_config.IsFirstRun())
                Title = "Set Admin Password - " + AppInfo.ApplicationName;
            else
                Title = "Enter Password - " + AppInfo.ApplicationName;
            this.Topmost = true;
        }

        private void PasswordDialog_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordInput.Focus();
            System.Windows.Input.Keyboard.Focus(PasswordInput); // Ensure focus after window is loaded
            DashboardWindow.MakeCustomColorTitleBarAndColorTheme(this);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false; // Set DialogResult to false when Cancel button is clicked
        }

        private void PasswordInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string password = PasswordInput.Password;
                PasswordCheck(password);
            }
        }

        private void PasswordCheck(string password)
        {

            // On first run, whatever was entered, even an empty string, is hashed and saved as the
            // admin password, and IsAuthenticated is not set on this path.
            if (_config.IsFirstRun())
            {
                _config.adminPassword = _config.Hash(password);
                _config.SaveConfig(_config);
                DialogResult = true;
                SettingsDialog f = new SettingsDialog();
                f.Show();

                return;
            }

            if (_config.Verify(password, _config.adminPassword))
            {
                App.AppConfig.IsAuthenticated = true; // Set the flag to true when the password is verified
                DialogResult = true;
                return;
            }
            else
            {
                password_attempts++;
                this.Title = "Wrong password " + password_attempts.ToString();
                // With the counter starting at zero, failures one to three only change the title,
                // and the fourth raises it to 4 and ends the dialog.
                if (password_attempts > 3)
                {
                    DialogResult = false;
                    return;
                }

            }

        }

    }
}

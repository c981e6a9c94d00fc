/*
 * Runs a settings window that reads the application config once, copies its theme index, sound
 * flag and drag-and-drop flags into controls on Loaded, and saves each change back through
 * SaveConfig right away. Picking a theme rewrites brush entries in the application-wide resource
 * dictionary, and most themes first replace the dashboard main window with a newly built one that
 * has transparency turned on or off. Theme indices 4 to 6 and every drag-and-drop checkbox must
 * pass an activation check, which either lets the change through or reverts the control. The
 * header mouse handlers let the dialog be dragged by capturing the mouse.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DesktopNotes.Utils;

namespace StickyNotesDemo
{
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// Taken from the App in the constructor; every handler changes this instance in place and
        /// then persists it with SaveConfig(_config).
        /// </summary>
        private App.AppConfig _config;
        // Variables for dragging the SettingsDialog
        private bool isDragging = false;
        /// <summary>
        /// Cursor position relative to this window at mouse-down; each move shifts Left and Top by
        /// how far the cursor has drifted from this point.
        /// </summary>
        private Point dragStart;

        /// <summary>
        /// The config must be loaded before UpdateLabelActivate, because that method reads the
        /// activation state and license key from it; the other controls are filled later, in
        /// SettingsDialog_Loaded.
        /// </summary>
        public SettingsDialog()
        {
            InitializeComponent();
            _config = ((App)Application.Current).GetConfig();
            UpdateLabelActivate();
        }

        /// <summary>
        /// Switches the version and activation labels between two states. When activated, it shows
        /// "Full Version", hides the Activate link and puts the upper-cased serial number in the
        /// Activated label's tooltip. Otherwise it shows an unlicensed caption and a clickable
        /// Activate label. It runs again after a successful activation, so the dialog updates
        /// without being reopened.
        /// </summary>
        private void UpdateLabelActivate()
        {
            if (_config.IsFullVersionActivated())
            {
                LblVersion.Text = AppInfo.Version + " Full Version";
                LblVersion.ToolTip = "Version " + AppInfo.Version;
                LblActivate.Visibility = System.Windows.Visibility.Collapsed;
                LblActivated.Visibility = System.Windows.Visibility.Visible;

                // The serial number comes from the stored license key and is upper-cased only for
                // display.
                string sn = DesktopNotesLicense.ExtractSerialNumber(_config.licenseKey).ToUpper();
                LblVersion.Text = AppInfo.Version + " Full Version";
                LblActivated.ToolTip = "S/N: " + sn;
            }
            else
            {
                LblVersion.Text = "Version " + AppInfo.Version + " Unlicensed copy";
                LblVersion.ToolTip = "Version " + AppInfo.Version;
                // Font size and weight are set only on this branch, so if the labels later switch
                // to the activated state they keep the small bold text.
                LblVersion.FontSize = 9;
                LblVersion.FontWeight = System.Windows.FontWeights.Bold;

                LblActivate.Visibility = System.Windows.Visibility.Visible;
                LblActivate.ToolTip = "Click to Activate";
                LblActivated.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each setting is saved when it changes, so closing needs no save of its own.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the controls from the config. The theme header uses GetThemeNameFromIndex, so a
        /// stored index above 6 is shown as "Default".
        /// </summary>
        private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            string themeName = GetThemeNameFromIndex(_config.themeSkinSelected);
            ThemeButton.Header = themeName;
            m_checkbox_sound.IsChecked = _config.isSoundEffectsEnabled;
            m_CheckBox_AllowDragAndDrop_AnyFiles.IsChecked = _config.isAllowDragAndDropAnyFiles;
            m_CheckBox_AllowDragAndDrop_Documents.IsChecked = _config.isAllowDragAndDropDocuments;
            m_CheckBox_AllowDragAndDrop_MusicFiles.IsChecked = _config.isAllowDragAndDropMusic;
            m_CheckBox_AllowLargeData.IsChecked = _config.isAllowDragAndDropLargeFiles;
        }

        /// <summary>
        /// Records the grab point and captures the mouse on the header, so move events keep
        /// arriving even when a fast drag pulls the cursor off it.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragging = true;
            dragStart = e.GetPosition(this);
            Mouse.Capture(sender as UIElement);
        }

        /// <summary>
        /// Adding the drift to Left and Top brings the window back under the cursor; for example, a
        /// grab at (50,10) with the cursor now at (70,5) moves the window by +20 and -5. The
        /// LeftButton check stops the motion if the button was released without an up event.
        /// </summary>
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = e.GetPosition(null);
                Left += pos.X - dragStart.X;
                Top += pos.Y - dragStart.Y;
            }
        }

        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ending the drag and releasing capture lets other elements receive mouse input again.
            isDragging = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Writes the selected index into the config first and then applies the matching theme.
        /// Indices 0 to 3 apply directly; 4 to 6 must pass VerifyActivationCompleted first, and
        /// each branch sets the header to the item's text and closes the theme dropdown.
        /// </summary>
        private void LstThemes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = LstThemes.SelectedIndex;
            // Only a ListBoxItem selection is handled. A cleared selection gives a null item and
            // index -1, so nothing runs and -1 is never cast to uint.
            ListBoxItem? current = LstThemes.SelectedItem as ListBoxItem;
            if (current != null)
            {
                _config.themeSkinSelected = ((uint)idx);
                if (idx < 4)
                {
                    if (idx == 0) ApplyDefaultTheme();
                    else if (idx == 1) ApplySystemTheme();
                    else if (idx == 2) ApplyLightColorsTheme();
                    else if (idx == 3) ApplyDarkTheme();

                    // The header takes the list item's own Content rather than the name from
                    // GetThemeNameFromIndex, so the two can differ if the list text changes.
                    ThemeButton.Header = current.Content;
                    ThemeButton.IsExpanded = false;

                    _config.SaveConfig(_config);
                }
                else if (idx >= 4)
                {
                    if (idx == 4)
                    {   // Project Theme
                        // If activation is refused, the method returns before the header or theme
                        // changes, and the dropdown stays open.
                        if (!SystemMessageDialog.VerifyActivationCompleted("Project Theme", this)) return;
                        ThemeButton.Header = current.Content;
                        ApplyProjectTheme();
                        ThemeButton.IsExpanded = false;
                        _config.themeSkinSelected = ((uint)idx);
                        _config.SaveConfig(_config);
                    }
                    else if (idx == 5)
                    {   // Archive theme
                        if (!SystemMessageDialog.VerifyActivationCompleted("Archive Theme", this)) return;
                        ThemeButton.Header = current.Content;
                        ApplyArchiveTheme();
                        ThemeButton.IsExpanded = false;
                        _config.themeSkinSelected = ((uint)idx);
                        _config.SaveConfig(_config);
                    }
                    else if (idx == 6)
                    {   // Task progress theme
                        if (!SystemMessageDialog.VerifyActivationCompleted("Task Progress", this)) return;
                        ThemeButton.Header = current.Content;
                        ApplyProgressNotesTheme();
                        ThemeButton.IsExpanded = false;
                        _config.themeSkinSelected = ((uint)idx);
                        _config.SaveConfig(_config);
                    }

                } else
                {   // Default to system theme
                    ThemeButton.Header = current.Content;
                    ApplySystemTheme();
                    ThemeButton.IsExpanded = false;
                    _config.themeSkinSelected = 1;
                    _config.SaveConfig(_config);
                }

            }
        }

        /// <summary>
        /// Applies a theme from an index, for callers outside the list. Indices 4 to 6 apply only
        /// when activation passes and then return. Otherwise they fall through to the default
        /// theme, as does any index of 7 or more. For example, index 5 without activation applies
        /// the default theme, which also saves index 0.
        /// </summary>
        public void ApplyThemeSkin(uint index)
        {
            if (index == 0) ApplyDefaultTheme();
            else if (index == 1) ApplySystemTheme();
            else if (index == 2) ApplyLightColorsTheme();
            else if (index == 3) ApplyDarkTheme();
            else if (index == 4)
            {   // Project plan
                if (SystemMessageDialog.VerifyActivationCompleted("Project Theme", this)) { ApplyProjectTheme(); return; }
            }
            else if (index == 5)
            {   // Archive database
                if (SystemMessageDialog.VerifyActivationCompleted("Archive Theme", this)) { ApplyArchiveTheme(); return; }
            }
            else if (index == 6)
            {   // Task progress
                if (SystemMessageDialog.VerifyActivationCompleted("Task Progress Theme", this)) { ApplyProgressNotesTheme(); return; }
            }

            // Reached for 4 to 6 only when activation was refused, and for any index above 6;
            // indices 0 to 3 also get here but skip the block.
            if (index > 3)
            {   // Default color theme
                ApplyDefaultTheme();
            }
        }

        /// <summary>
        /// Turns a stored index into the display name shown on load; an unknown index gives
        /// "Default", the same as index 0.
        /// </summary>
        private string GetThemeNameFromIndex(uint index)
        {
            if (index == 0) return "Default";
            if (index == 1) return "System";
            if (index == 2) return "Light";
            if (index == 3) return "Dark";
            if (index == 4) return "Project plan";
            if (index == 5) return "Archive database";
            if (index == 6) return "Task progress";
            return "Default";
        }

        /// <summary>
        /// The reverse of GetThemeNameFromIndex, using exact, case-sensitive matches; an unknown
        /// name gives 0, and a null name throws at Equals.
        /// </summary>
        private uint GetThemeIndexFromName(string name)
        {
            if (name.Equals("Default")) return 0;
            if (name.Equals("System")) return 1;
            if (name.Equals("Light")) return 2;
            if (name.Equals("Dark")) return 3;
            if (name.Equals("Project plan")) return 4;
            if (name.Equals("Archive database")) return 5;
            if (name.Equals("Task progress")) return 6;
            return 0;
        }

        /// <summary>
        /// Rebuilds the main window without transparency, overwrites the shared brush resources,
        /// shows the window and saves index 0. Some keys copy an entry set earlier, so those lines
        /// must stay below the entry they copy. NoteListMarginOffset is not set here, so a margin
        /// left by the System or Project theme stays in effect.
        /// </summary>
        private void ApplyDefaultTheme()
        {
            DashboardWindow? mainWindow = RecreateMainWindowForNonTransparency();
            Application.Current.Resources["WindowBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFDF4A3")!; // Light yellow background
            Application.Current.Resources["LabelForegroundBrush"] = new SolidColorBrush(Colors.Black);

            Application.Current.Resources["RoundedButtonBorderThickness"] = new Thickness(1);
            Application.Current.Resources["RoundedButtonBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFDF4A3")!; // Light yellow background
            Application.Current.Resources["RoundedButtonBorderBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#E0C200")!;
            
            Application.Current.Resources["RoundedButtonHoverBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            Application.Current.Resources["RoundedButtonHoverBorderBrush"] = new SolidColorBrush(Colors.Black);
            Application.Current.Resources["RoundedButtonHoverForegroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);
            Application.Current.Resources["RoundedButtonForegroundBrush"] = new SolidColorBrush(Colors.Black);

            Application.Current.Resources["NoteItemBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFDF4A3")!; // Light yellow background
            Application.Current.Resources["NoteSelectedHoverBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFBE6")!; // Hover & Selected row
            // Stores the same brush object already held under NoteSelectedHoverBrush, so both keys
            // share one instance.
            Application.Current.Resources["NoteListBackgroundBrush"]   = Application.Current.Resources["NoteSelectedHoverBrush"];
            // Copies the border brush set a few lines above, so note items get the same border
            // colour as the rounded buttons.
            Application.Current.Resources["NoteItemBorderBrush"]     = Application.Current.Resources["RoundedButtonBorderBrush"];

            Application.Current.Resources["SearchBoxBackgroundBrush"] = Application.Current.Resources["NoteSelectedHoverBrush"];
            Application.Current.Resources["SearchBoxForegroundBrush"] = new SolidColorBrush(Colors.Black);
            Application.Current.Resources["SearchBoxBorderBrush"]     = new SolidColorBrush(Colors.Black);

            if (mainWindow != null) mainWindow.Show();

            _config.themeSkinSelected = 0;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Acts only when the current main window is an initialized DashboardWindow. It gets a new
        /// window from the DashboardManager singleton, makes it the MainWindow before closing the
        /// old one, then hides it, removes the chrome, turns on transparency with a transparent
        /// background and shows it. It returns null and changes nothing when there is no such
        /// window.
        /// </summary>
        private DashboardWindow? RecreateMainWindowForTransparency()
        {   // Recreate for Transparency
            Window? mainWindow = Application.Current.MainWindow is DashboardWindow ? Application.Current.MainWindow : null;
            DashboardWindow? newMainWindow = null;
            if(mainWindow != null && mainWindow.IsInitialized)
            {
                // Copies the app's start-up arguments into DashboardManager before ReInstantiate
                // is called.
                DashboardManager.argsOnStartup = App.argsOnStartup;
                newMainWindow = SystemManagerSingleton<DashboardManager>.Singleton().ReInstantiate();
                // Assigning MainWindow before Close means the application's MainWindow never
                // points at the closed window.
                Application.Current.MainWindow = newMainWindow;
                mainWindow.Close();                

                newMainWindow.Hide();
                // WPF requires WindowStyle.None whenever AllowsTransparency is true, so the style
                // is changed first.
                if (newMainWindow.WindowStyle != WindowStyle.None)  newMainWindow.WindowStyle = WindowStyle.None;
                if(!newMainWindow.AllowsTransparency)               newMainWindow.AllowsTransparency = true;
                if(newMainWindow.Background != System.Windows.Media.Brushes.Transparent)
                    newMainWindow.Background = System.Windows.Media.Brushes.Transparent;

                newMainWindow.Show(); 
            }
            return newMainWindow;
        }

        /// <summary>
        /// Same replacement steps as the transparent version, but it restores single-border chrome
        /// and turns transparency off; the background is left as ReInstantiate set it.
        /// </summary>
        private DashboardWindow? RecreateMainWindowForNonTransparency()
        {   // Recreate for 'non-Transparency'
            Window? mainWindow = Application.Current.MainWindow is DashboardWindow ? Application.Current.MainWindow : null;
            DashboardWindow? newMainWindow = null;
            if (mainWindow != null && mainWindow.IsInitialized)
            {
                DashboardManager.argsOnStartup = App.argsOnStartup;
                newMainWindow = SystemManagerSingleton<DashboardManager>.Singleton().ReInstantiate();
                Application.Current.MainWindow = newMainWindow;
                mainWindow.Close();                

                newMainWindow.Hide();
                 if (newMainWindow.WindowStyle != WindowStyle.SingleBorderWindow) newMainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                if (newMainWindow.AllowsTransparency) newMainWindow.AllowsTransparency = false;

                newMainWindow.Show();
            }
            return newMainWindow;
        }

        /// <summary>
        /// A dark theme on a transparent window: the window background has alpha 220 of 255, so the
        /// desktop shows through faintly. It saves index 1 and shows the rebuilt window even when
        /// Application.Current is null.
        /// </summary>
        private void ApplySystemTheme()
        {
            DashboardWindow? mainWindow = this.RecreateMainWindowForTransparency();
            if (Application.Current != null)
            {
                Application.Current.Resources["WindowBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(220, 30, 30, 30));
                Application.Current.Resources["LabelForegroundBrush"] = new SolidColorBrush(Colors.White);

                Application.Current.Resources["RoundedButtonBorderThickness"] = new Thickness(0);
                Application.Current.Resources["RoundedButtonBackgroundBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonBorderBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonForegroundBrush"] = new SolidColorBrush(Colors.White);
                Application.Current.Resources["RoundedButtonHoverBackgroundBrush"] = new SolidColorBrush(Colors.Green);
                Application.Current.Resources["RoundedButtonHoverBorderBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonHoverForegroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);

                // The search box shares the window's brush object, so both have the same
                // translucent dark fill.
                Application.Current.Resources["SearchBoxBackgroundBrush"] = Application.Current.Resources["WindowBackgroundBrush"];
                Application.Current.Resources["SearchBoxForegroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);

                // Only the System and Project themes set this margin; the other themes leave
                // whatever value is already there.
                Application.Current.Resources["NoteListMarginOffset"] = new Thickness(4,4,4,4);
                Application.Current.Resources["NoteListBackgroundBrush"] = new SolidColorBrush(Colors.Transparent);
                Application.Current.Resources["NoteItemBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#66000000")!;
                Application.Current.Resources["NoteItemBorderBrush"] = new SolidColorBrush(Colors.Transparent);
                Application.Current.Resources["NoteSelectedHoverBrush"] = new SolidColorBrush(Colors.Black);

                _config.themeSkinSelected = 1;
                _config.SaveConfig(_config);
            }

            if (mainWindow != null) mainWindow.Show();
        }

        /// <summary>
        /// Uses the same brushes as the System theme except the hover and selection brush, which is
        /// DarkRed, and it saves index 4.
        /// </summary>
        private void ApplyProjectTheme()
        {
            DashboardWindow? mainWindow = this.RecreateMainWindowForTransparency();
            if (Application.Current != null)
            {
                Application.Current.Resources["WindowBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(220, 30, 30, 30));
                Application.Current.Resources["LabelForegroundBrush"] = new SolidColorBrush(Colors.White);

                Application.Current.Resources["RoundedButtonBorderThickness"] = new Thickness(0);
                Application.Current.Resources["RoundedButtonBackgroundBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonBorderBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonForegroundBrush"] = new SolidColorBrush(Colors.White);
                Application.Current.Resources["RoundedButtonHoverBackgroundBrush"] = new SolidColorBrush(Colors.Green);
                Application.Current.Resources["RoundedButtonHoverBorderBrush"] = new SolidColorBrush(Colors.Black);
                Application.Current.Resources["RoundedButtonHoverForegroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);

                Application.Current.Resources["SearchBoxBackgroundBrush"] = Application.Current.Resources["WindowBackgroundBrush"];
                Application.Current.Resources["SearchBoxForegroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);

                Application.Current.Resources["NoteListMarginOffset"] = new Thickness(4, 4, 4, 4);
                Application.Current.Resources["NoteListBackgroundBrush"] = new SolidColorBrush(Colors.Transparent);
                Application.Current.Resources["NoteItemBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#66000000")!;
                Application.Current.Resources["NoteItemBorderBrush"] = new SolidColorBrush(Colors.Transparent);
                Application.Current.Resources["NoteSelectedHoverBrush"] = new SolidColorBrush(Colors.DarkRed);

                _config.themeSkinSelected = 4;
                _config.SaveConfig(_config);
            }

            if (mainWindow != null) mainWindow.Show();
        }

        /// <summary>
        /// Builds on the Project theme, including its window rebuild and its save of index 4, then
        /// overrides only the hover brush and saves again with 5. Any change to ApplyProjectTheme
        /// therefore carries into this theme.
        /// </summary>
        private void ApplyArchiveTheme()
        {
            ApplyProjectTheme();
            Application.Current.Resources["NoteSelectedHoverBrush"] = new SolidColorBrush(Colors.LightGray);

            _config.themeSkinSelected = 5;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Applies the Default brushes, which rebuild the window without transparency and save 0,
        /// then saves 6. It then rebuilds the window again with transparency, so the final window
        /// is transparent but keeps the default brushes, because those stay in the application
        /// resources.
        /// </summary>
        private void ApplyProgressNotesTheme()
        {
            ApplyDefaultTheme();
            _config.themeSkinSelected = 6;
            _config.SaveConfig(_config);

            DashboardWindow? mainWindow = RecreateMainWindowForTransparency();
            if (mainWindow != null) mainWindow.Show();
        }

        /// <summary>
        /// Sets most brushes through SetColor. RoundedButtonBorderThickness and
        /// NoteListMarginOffset are not touched, so they keep the values from the previous theme.
        /// Saves index 3.
        /// </summary>
        public void ApplyDarkTheme()
        {
            DashboardWindow? mainWindow = this.RecreateMainWindowForTransparency(); 
            SetColor("WindowBackgroundBrush", Colors.Black);
            SetColor("LabelForegroundBrush", Colors.White);

            SetColor("RoundedButtonBackgroundBrush", Colors.Black);
            SetColor("RoundedButtonForegroundBrush", Colors.White);
            SetColor("RoundedButtonBorderBrush", Colors.Black);
            SetColor("RoundedButtonHoverBackgroundBrush", Colors.Green);
            SetColor("RoundedButtonHoverForegroundBrush", Colors.White);
            SetColor("RoundedButtonHoverBorderBrush", Colors.Black);

            Application.Current.Resources["NoteItemBackgroundBrush"] = new SolidColorBrush(Colors.Transparent);
            Application.Current.Resources["NoteSelectedHoverBrush"] = new SolidColorBrush(Colors.DarkSlateGray);    
            Application.Current.Resources["NoteListBackgroundBrush"] = (SolidColorBrush)new BrushConverter().ConvertFrom("#66000000")!;
            Application.Current.Resources["NoteItemBorderBrush"] = Application.Current.Resources["RoundedButtonBorderBrush"];

            Application.Current.Resources["SearchBoxBackgroundBrush"] = new SolidColorBrush(Colors.WhiteSmoke);
            // Copies the brushes set just above, so the search text becomes black like the button
            // background and the search border becomes white like the button text.
            Application.Current.Resources["SearchBoxForegroundBrush"] = Application.Current.Resources["RoundedButtonBackgroundBrush"];
            Application.Current.Resources["SearchBoxBorderBrush"] = Application.Current.Resources["RoundedButtonForegroundBrush"];

            _config.themeSkinSelected = 3;
            _config.SaveConfig(_config);

            if (mainWindow != null) mainWindow.Show();
        }

        public void ApplyLightColorsTheme()
        {
            DashboardWindow? mainWindow = this.RecreateMainWindowForTransparency();
            SetColor("WindowBackgroundBrush", Colors.White);
            SetColor("LabelForegroundBrush", Colors.Black);

            SetColor("RoundedButtonBackgroundBrush", Color.FromRgb(238,238,238));
            SetColor("RoundedButtonForegroundBrush", Colors.Black);
            SetColor("RoundedButtonBorderBrush", Colors.Gray);
            SetColor("RoundedButtonHoverBackgroundBrush", Colors.Black);
            SetColor("RoundedButtonHoverForegroundBrush", Colors.White);
            SetColor("RoundedButtonHoverBorderBrush", Colors.Black);

            Application.Current.Resources["NoteItemBackgroundBrush"] = Application.Current.Resources["RoundedButtonHoverForegroundBrush"];
            Application.Current.Resources["NoteSelectedHoverBrush"] = Application.Current.Resources["RoundedButtonBackgroundBrush"];
            Application.Current.Resources["NoteListBackgroundBrush"] = Application.Current.Resources["WindowBackgroundBrush"];
            Application.Current.Resources["NoteItemBorderBrush"] = new SolidColorBrush(Colors.Transparent);

            Application.Current.Resources["SearchBoxBackgroundBrush"] = Application.Current.Resources["NoteSelectedHoverBrush"];
            Application.Current.Resources["SearchBoxForegroundBrush"] = Application.Current.Resources["LabelForegroundBrush"];
            Application.Current.Resources["SearchBoxBorderBrush"] = Application.Current.Resources["RoundedButtonForegroundBrush"];


            _config.themeSkinSelected = 2;
            _config.SaveConfig(_config);

            if (mainWindow != null) mainWindow.Show();
        }

        /// <summary>
        /// Stores a new brush under the key instead of changing the existing one, so anything bound
        /// through DynamicResource picks up the replacement.
        /// </summary>
        private static void SetColor(string key, Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            Application.Current.Resources[key] = brush;
        }

        /// <summary>
        /// If activation is refused, the box is unchecked and nothing is saved. Otherwise the box's
        /// state, with null counted as false, is written and saved. Unchecking goes through the
        /// same activation check.
        /// </summary>
        private void CheckBox_AllowDragAndDrop_AnyFiles(object sender, RoutedEventArgs e)
        {
            if (!SystemMessageDialog.VerifyActivationCompleted("Allow Drag & Drop",this))
            {
                m_CheckBox_AllowDragAndDrop_AnyFiles.IsChecked = false;
                return;
            }
            _config.isAllowDragAndDropAnyFiles = m_CheckBox_AllowDragAndDrop_AnyFiles.IsChecked ?? false;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Same activation-gated pattern as the any-files checkbox, applied to the documents flag.
        /// </summary>
        private void CheckBox_AllowDragAndDrop_Documents(object sender, RoutedEventArgs e)
        {
            if (!SystemMessageDialog.VerifyActivationCompleted("Drag & Drop Documents",this))
            {
                m_CheckBox_AllowDragAndDrop_Documents.IsChecked = false;
                return;
            }
            _config.isAllowDragAndDropDocuments = m_CheckBox_AllowDragAndDrop_Documents.IsChecked ?? false;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Same activation-gated pattern, applied to the music-files flag.
        /// </summary>
        private void CheckBox_AllowDragAndDrop_MusicFiles(object sender, RoutedEventArgs e)
        {
            if (!SystemMessageDialog.VerifyActivationCompleted("Drag & Drop Music Files",this))
            {
                m_CheckBox_AllowDragAndDrop_MusicFiles.IsChecked = false;
                return;
            }
            _config.isAllowDragAndDropMusic = m_CheckBox_AllowDragAndDrop_MusicFiles.IsChecked ?? false;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Same activation-gated pattern, applied to the large-files flag; the string is the
        /// feature name shown by the activation check.
        /// </summary>
        private void CheckBox_AllowLargeData(object sender, RoutedEventArgs e)
        {
            if (!SystemMessageDialog.VerifyActivationCompleted("Use 100MB+ Large Files and Data",this))
            {
                m_CheckBox_AllowLargeData.IsChecked = false;
                return;
            }
            _config.isAllowDragAndDropLargeFiles = m_CheckBox_AllowLargeData.IsChecked ?? false;
            _config.SaveConfig(_config);
        }

        /// <summary>
        /// Runs the activation flow and refreshes the labels only if the config now reports full
        /// activation. It then makes the dialog topmost, shows it and focuses it; Topmost stays
        /// true afterwards.
        /// </summary>
        private void LblActivate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SystemMessageDialog.ActivateProduct();

            if (_config.IsFullVersionActivated())
                UpdateLabelActivate();

            this.Topmost = true;
            this.Show();
            this.Activate();
            this.Focus();
            this.BringIntoView();
        }

        /// <summary>
        /// Builds clipboard text from the serial number and the signature verification taken from
        /// the stored key. It copies the text and shows a confirmation only when the serial number
        /// is not empty; otherwise the click does nothing.
        /// </summary>
        private void LblLicense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string sn = DesktopNotesLicense.ExtractSerialNumber(_config.licenseKey).ToUpper();
            string verification = DesktopNotesLicense.ExtractSignatureVerification(_config.licenseKey);
            string clipboardText = sn + "\n\n" + "Activation\n" + verification;

            if (sn != "")
            {
                Clipboard.SetText("Desktop Notes \n\nS/N: " + clipboardText);
                MessageBox.Show(  "License key copied to clipboard \n " + sn, "Clipboard", MessageBoxButton.OK, MessageBoxImage.Information);

                this.Topmost = true;
                this.Show();
                this.Activate();
                this.Focus();
                this.BringIntoView();
            }
        }

        /// <summary>
        /// Not gated by activation. An unchecked or indeterminate (null) box counts as off, and the
        /// flag is saved immediately.
        /// </summary>
        private void CheckBox_SoundOnOff(object sender, RoutedEventArgs e)
        {
            if (m_checkbox_sound.IsChecked==true)
            {
                _config.isSoundEffectsEnabled = true;
            }
            else
                _config.isSoundEffectsEnabled = false;

            _config.SaveConfig(_config);
        }

    }
}

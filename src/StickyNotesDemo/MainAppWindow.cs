/*
 * Keeps a single running instance of the app and a single dashboard window. On startup a named
 * mutex decides whether this process is first; a later process forwards its command-line arguments
 * through a named pipe and shuts down. The first process runs a background pipe listener that
 * hands each received message to the dashboard on the UI thread. It then checks system
 * requirements, loads settings, applies the stored theme, shows the dashboard through
 * DashboardManager and builds the tray icon menu. DashboardManager creates its window lazily from
 * static startup arguments, so those must be set before the first creation.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;

using DesktopNotes.Utils;

namespace StickyNotesDemo
{
    /// <summary>
    /// Holds the one dashboard window; every creation path passes the static argsOnStartup, so its
    /// value at creation time is what the window receives.
    /// </summary>
    public class DashboardManager : SystemManagerSingleton<DashboardManager>
    {
        DashboardWindow m_gui = null;
        public static string[] argsOnStartup
        {
            get; set;
        }
        /// <summary>
        /// Creates a window unconditionally, replacing any existing reference without closing it.
        /// </summary>
        public override void Initialize()
        {
            m_gui = DashboardWindow.CreateInstance(argsOnStartup);
        }
        public override bool IsInitialized()
        {
            if (m_gui == null)
                return false;

            return true;
        }
        /// <summary>
        /// Requires that a window already exist, since m_gui is hidden and closed before a new one
        /// is built with the same startup arguments.
        /// </summary>
        public DashboardWindow ReInstantiate()
        {
            m_gui.Hide();
            m_gui.Close();
            m_gui = null;
            m_gui = DashboardWindow.CreateInstance(argsOnStartup);
            return m_gui;
        }
        public DashboardWindow GetDashBoardWindow()
        {
            if (m_gui == null)
                m_gui = DashboardWindow.CreateInstance(argsOnStartup);
            return m_gui;
        }
    }
    public partial class App : System.Windows.Application
    {
        DashboardWindow? _dashboardWindow = null;
        /// <summary>
        /// Copies App.argsOnStartup into the manager before its window is first created, and
        /// returns the manager's current window, so a window the manager rebuilt is returned too.
        /// </summary>
        public DashboardWindow GetDashboardWindow()
        {
            if (_dashboardWindow == null)
            {
                DashboardManager.argsOnStartup = argsOnStartup;
            }
            _dashboardWindow = DashboardManager.Singleton().GetDashBoardWindow();
            return _dashboardWindow;
        }
        /// <summary>
        /// Kept in a static field so the mutex handle stays open for the life of the process; while
        /// it is open, later launches see createdNew as false.
        /// </summary>
        private static Mutex? _mutex;
        private static string MutexName = AppInfo.ApplicationData + "_SingleInstance";
        /// <summary>
        /// Both names derive from AppInfo.ApplicationData, so every process of the same app finds
        /// the same mutex and pipe.
        /// </summary>
        private static string PipeName = AppInfo.ApplicationData + "Pipe";


        private Hardcodet.Wpf.TaskbarNotification.TaskbarIcon trayIcon;
        private void Tray_Open_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Tray_Exit_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Static guard: the stored theme is applied only while it is false, and OnStartup sets it
        /// before applying.
        /// </summary>
        public static bool isThemeSkinWindowReloadInProgress = false;
        private AppConfig _config;
        public static string[]? argsOnStartup = null;
        protected override void OnStartup(StartupEventArgs e)
        {
            // initiallyOwned true makes the first process own the mutex; createdNew is false when
            // another process already created it.
            _mutex = new Mutex(true, MutexName, out bool createdNew);

            if (!createdNew)
            {
                // App already running → send args instead
                SendToExistingInstance(e.Args);
                Shutdown();
                return;
            }

            // The listener starts before requirements are checked, so it is already running even
            // if startup then shuts down.
            StartPipeServer();

            // Shutdown does not end this method, so a failed requirements check returns here before
            // loading and window creation.
            base.OnStartup(e);
            
            if (!SystemMessageDialog.VerifySystemRequirementsAndQuit()) { 
              Shutdown();
              return;
            }
            
            // GetConfig later returns this same loaded object.
            _config = new App.AppConfig();
            _config.LoadConfig();
            
            if (App.isThemeSkinWindowReloadInProgress == false)
            {
                App.isThemeSkinWindowReloadInProgress = true;
              
                // Recorded in the static field that GetDashboardWindow copies into
                // DashboardManager.
                argsOnStartup = e.Args;
              
                // prime startup reload.
                StickyNotesDemo.SettingsDialog i_modal = new StickyNotesDemo.SettingsDialog();
                i_modal.ApplyThemeSkin(_config.themeSkinSelected);
            }
            // Skips creation when the main window is already a DashboardWindow; otherwise the
            // manager's window becomes the main window and is shown.
            if (!(Application.Current.MainWindow is DashboardWindow))
            {    
               DashboardManager.argsOnStartup = e.Args;
               _dashboardWindow = DashboardManager.Singleton().GetDashBoardWindow();
               Application.Current.MainWindow = _dashboardWindow;
               Application.Current.MainWindow.Show();
            }
            
            // ---- Tray Icon ----
            trayIcon = new Hardcodet.Wpf.TaskbarNotification.TaskbarIcon
            {
                IconSource = new BitmapImage(new Uri("pack://application:,,,/Assets/icon.ico")),
                ToolTipText = "Desktop Sticky Notes"
            };

            trayIcon.ContextMenu = new ContextMenu();
            var openItem = new MenuItem { Header = "Open" };
            trayIcon.ContextMenu.Items.Add(openItem);
            // Each GetDashboardWindow call returns the manager's current window, so show, restore
            // and activate act on the same window unless it is rebuilt in between.
            openItem.Click += (s, args) => { 
                              GetDashboardWindow().Show();
                              GetDashboardWindow().WindowState = WindowState.Normal;
                              GetDashboardWindow().Activate(); 
            };           
            var settingsItem = new MenuItem { Header = "Settings" };
            trayIcon.ContextMenu.Items.Add(settingsItem);
            settingsItem.Click += (s, args) => { 
                                new SettingsDialog().ShowDialog();
            };

            var ExitItem = new MenuItem { Header = "Exit" };
            trayIcon.ContextMenu.Items.Add(ExitItem);
            ExitItem.Click += (s, args) => Shutdown();

           var aboutItem = new MenuItem { Header = "About" };
            trayIcon.ContextMenu.Items.Add(aboutItem);
            aboutItem.Click += (s, args) => { 
                                new About().ShowDialog();
            };

            trayIcon.TrayMouseDoubleClick += (s, args) => {
                GetDashboardWindow().Show();
                GetDashboardWindow().WindowState = WindowState.Normal;
                GetDashboardWindow().Activate();
            };
        }
        /// <summary>
        /// Loads settings lazily if called before OnStartup has created them.
        /// </summary>
        public AppConfig GetConfig()
        {
            if (_config == null)
            {
                _config = new AppConfig();
                _config.LoadConfig();
            }
            return _config;
        }

        /// <summary>
        /// Joins arguments with '|', so ["a.txt", "b c.txt"] becomes "a.txt|b c.txt". Connect waits
        /// at most 1000 ms, and any failure is ignored, so the arguments are dropped if the first
        /// instance does not answer.
        /// </summary>
        private void SendToExistingInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(1000);
                    string message = string.Join("|", args);
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    // Disposing the client closes the pipe, which is what lets the server's
                    // ReadToEnd return.
                    client.Write(bytes, 0, bytes.Length);
                }
            }
            catch { }
        }

        private void StartPipeServer()
        {
            // Serves one client at a time: each loop makes a new server instance, blocks until a
            // client connects, reads until the client closes, then disposes it and waits again.
            var pipeThread = new Thread(() =>
            {
                while (true)
                {
                    using (var server = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        server.WaitForConnection();

                        using (var reader = new StreamReader(server))
                        {
                            string message = reader.ReadToEnd();

                            // Invoke runs the handler on the UI thread and blocks this thread
                            // until it returns, so the next client is not accepted until the
                            // dashboard has handled the message.
                            Current.Dispatcher.Invoke(() =>
                            {
                               GetDashboardWindow().HandleExternalArgs(message);
                            });
                        }
                    }
                }
            });

            // A background thread, so the listener's endless loop does not keep the process
            // running after Shutdown.
            pipeThread.IsBackground = true;
            pipeThread.Start();
        }
    }
}

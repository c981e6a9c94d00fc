/*
 * Implements offline license keys for the notes app and the About window that shows and obtains
 * them. DesktopNotesLicense builds pipe-separated payloads (a random GUID serial, a product tag, a
 * kind, a timestamp, then fields specific to that kind), signs them with HMAC-SHA256 and encodes
 * the result as base64(payload) + "." + base64(signature). Verify and the Extract methods split
 * that form back apart. MachineFingerprint ties some kinds of key to one computer. The About
 * window reads the stored key from the app config to choose between a purchase link and a license
 * link, opens an embedded checkout page, and on a success URL generates, verifies and stores a
 * key.
 */
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using static StickyNotesDemo.DesktopNotesLicense;
using ComOfflineKey = StickyNotesDemo.DesktopNotesLicense;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Windows.Services.Store;
using DesktopNotes;

namespace StickyNotesDemo;

/// <summary>
/// Fixed application strings read by the About window and the rest of the app.
/// </summary>
public static class AppInfo
{

    public static string ApplicationName => "Desktop Notes";
    public static string ApplicationData => "DesktopNotes";
    public static string Version => "1.0.0.6";
}
/// <summary>
/// Every license has the shape base64(UTF-8 payload) "." base64(32-byte HMAC-SHA256 of that
/// payload). Base64 has no '.' or '|', so splitting on '.' yields exactly two parts and the
/// payload's '|' fields are never shifted by encoded content.
/// </summary>
internal static class DesktopNotesLicense
{


    /// <summary>
    /// HMAC key shared by all three generators and both checkers. Changing it makes every license
    /// issued earlier fail the signature comparison.
    /// </summary>
    private static string appSecret = "APP_SECRET_PLACEHOLDER";

    /// <summary>
    /// Builds a six-field ACTIVATION_KEY payload:
    /// serial|DESKTOP_NOTES|ACTIVATION_KEY|now|paymentId|now+24h. It has no machine hash, so it is
    /// not bound to a computer. Verify rejects it once its sixth field is in the past.
    /// </summary>
    public static string GenerateActivationKeyByEmail(string paymentId = "PAYMENT_ID")
    {
        string payload =
       $"{Guid.NewGuid().ToString()}|DESKTOP_NOTES|ACTIVATION_KEY|" +
       $"{System.DateTime.Now.ToString()}" + $"|{paymentId}" + 
       $"|{System.DateTime.Now.AddHours(24).ToString()}";

        var key = Encoding.UTF8.GetBytes(appSecret);
        var data = Encoding.UTF8.GetBytes(payload);

        using var hmac = new System.Security.Cryptography.HMACSHA256(key);
        var signature = hmac.ComputeHash(data);

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) +
            "." +
            Convert.ToBase64String(signature);
    }

    /// <summary>
    /// Builds a seven-field MANUAL_ACTIVATION payload:
    /// serial|DESKTOP_NOTES|MANUAL_ACTIVATION|now|machineHash|paymentId|NO_EXPIRY. Verify accepts
    /// it only on the machine whose hash is in field four, with no expiry.
    /// </summary>
    public static string GenerateActivationLicenseByPaymentID(string paymentId = "PAYMENT_ID")
    {
        var machineHash = MachineFingerprint.GetMachineHash();

        var payload =
             $"{Guid.NewGuid().ToString()}|DESKTOP_NOTES|MANUAL_ACTIVATION|" +
        $"{System.DateTime.Now.ToString()}|" +
            $"{machineHash}|" +
        $"{paymentId}" +
            $"|NO_EXPIRY";

        var key = Encoding.UTF8.GetBytes(appSecret);
        var data = Encoding.UTF8.GetBytes(payload);

        using var hmac = new System.Security.Cryptography.HMACSHA256(key);
        var signature = hmac.ComputeHash(data);

        return
            Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) + "." +
            Convert.ToBase64String(signature);
    }

    /// <summary>
    /// Builds a six-field ACTIVATED payload:
    /// serial|DESKTOP_NOTES|ACTIVATED|now|machineHash|NO_EXPIRY. When ActivateFullVersion gets no
    /// key, this produces one for the current machine.
    /// </summary>
    public static string Generate()
    {
        var machineHash = MachineFingerprint.GetMachineHash();

        // <GUID>|DESKTOP_NOTES|ACTIVATED|timestamp|machineHash|NO_EXPIRY
        var payload =
             $"{Guid.NewGuid().ToString()}|DESKTOP_NOTES|ACTIVATED|" +
        $"{System.DateTime.Now.ToString()}|" +
            $"{machineHash}|NO_EXPIRY";

        var key = Encoding.UTF8.GetBytes(appSecret);
        var data = Encoding.UTF8.GetBytes(payload);

        using var hmac = new System.Security.Cryptography.HMACSHA256(key);
        var signature = hmac.ComputeHash(data);

        return
            Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) + "." +
            Convert.ToBase64String(signature);
    }

    /// <summary>
    /// Returns the GUID serial from field zero without checking the signature. A string without
    /// exactly one '.' gives "". A first part that is not valid base64 throws FormatException.
    /// </summary>
    public static string ExtractSerialNumber(string license)
    {
        var parts = license.Split('.');
        if (parts.Length != 2)
        {
            return "";
        }
        string payload = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));

        return payload.Split('|')[0];
    }

    /// <summary>
    /// Returns field four without checking the signature. In the ACTIVATION_KEY layout that field
    /// is the payment id, while the other two layouts store the machine hash there.
    /// </summary>
    public static string ExtractPaymentID(string license)
    {
        var parts = license.Split('.');
        if (parts.Length != 2)
        {
            return "";
        }
        string payload = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));

        return payload.Split('|')[4];
    }

    /// <summary>
    /// Returns base64 of NotesStorage.EncryptWithKeys applied to a summary of a signed license. Any
    /// failure, including a wrong part count, a signature mismatch or a null encryption result,
    /// returns the encrypted text "Failed". Malformed base64 still throws, because nothing here
    /// catches it.
    /// </summary>
    public static string ExtractSignatureVerification(string license)
    {
        var parts = license.Split('.');
        if (parts.Length != 2)
        {
            return Convert.ToBase64String(NotesStorage.EncryptWithKeys("Failed"));
        }

        var payloadBytes = Convert.FromBase64String(parts[0]);
        var providedSignature = Convert.FromBase64String(parts[1]);

        var payload = Encoding.UTF8.GetString(payloadBytes);

        using var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(appSecret));
        var expectedSignature = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));

        if (!System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
            providedSignature,
            expectedSignature))
        {
            return Convert.ToBase64String(NotesStorage.EncryptWithKeys("Failed"));
        }
        var items = (payload.Split('|'));
        var serial = items[0];
        var product = items[1];
        var reason = items[2];
        var creationtime = items[3];
        var deviceID = "";
        var paymentID = "";
        // The test looks for the literal text PAYMENT_ID in the payload, so field five is taken
        // only when a generator ran with its default paymentId argument.
        if (payload.Contains("PAYMENT_ID"))
        {
            paymentID = items[5];
        }
        if (items.Length > 6)
        {
            deviceID = items[6];
        }
        var encryptedSignature = NotesStorage.EncryptWithKeys("(" + serial + "|" + product + "|" +reason + "|" + creationtime + "|" + paymentID + "|" + deviceID + ")");
        if (encryptedSignature == null)
        {
            return Convert.ToBase64String(NotesStorage.EncryptWithKeys("Failed"));
        }

        return Convert.ToBase64String(encryptedSignature);
    }

    /// <summary>
    /// Checks the signature, the product tag, the creation time, the machine binding and the
    /// expiry, in that order. Any exception (bad base64, a missing field, an unparsable date) lands
    /// in the catch block, which also clears the stored key.
    /// </summary>
    public static bool Verify(string license)
    {
        try
        {
            var parts = license.Split('.');
            if (parts.Length != 2)
            {
                return false;
            }

            var payloadBytes = Convert.FromBase64String(parts[0]);
            var providedSignature = Convert.FromBase64String(parts[1]);

            var payload = Encoding.UTF8.GetString(payloadBytes);

            using var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(appSecret));
            var expectedSignature = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));

            if (!System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                providedSignature,
                expectedSignature))
            {
                return false;
            }
            var items = (payload.Split('|'));
            var serial = items[0];
            var product = items[1];
            var reason = items[2];
            var creationtime = items[3];
            var deviceID = "";
            var paymentID = "";
            // Field positions depend on the kind. In MANUAL_ACTIVATION, fields five and six are
            // the payment id and NO_EXPIRY. In ACTIVATION_KEY, fields four and five are the
            // payment id and the expiry time. ACTIVATED sets neither, because "ACTIVATED" contains
            // neither marker.
            if (reason.Contains("MANUAL_ACTIVATION"))
            {
                var timeStamp = items[4];
                deviceID = items[5];
                paymentID = items[6];
            }
            else if (reason.Contains("ACTIVATION_KEY"))
            {
                deviceID = items[4];
                paymentID = items[5];
            }

            if (product != "DESKTOP_NOTES")
                return false;

            // A creation time at or after the current clock is rejected, so a key stamped in the
            // future fails.
            if (System.DateTime.Parse(creationtime) >= System.DateTime.Now)
            {
                return false; // Expired
            }
            if (reason.Contains("ACTIVATION_KEY"))
            {
                if (deviceID != "" && paymentID != "")
                {

                    var time = System.DateTime.Parse(paymentID);
                    // .Hours is the hour component of the remaining span, not the total. For
                    // example, expiry 10:00 checked at 09:30 leaves 0:30, so hours is 0 and the
                    // key counts as expired during its last hour.
                    float hours = ((time - DateTime.Now).Hours);
                    if (System.DateTime.Parse(creationtime) >= System.DateTime.Now || hours <= 0)
                    {
                        MessageBox.Show($"Manual activation key has been expired", "Desktop Notes");
                        return false; // Expired
                    }
                }
            }
            else if (reason.Contains("ACTIVATED") || reason.Contains("MANUAL_ACTIVATION"))
            {
                // Field four holds the machine hash in both the ACTIVATED and MANUAL_ACTIVATION
                // layouts. A mismatch with this computer's hash rejects the key.
                var requiredDeviceID = items[4];
                if (requiredDeviceID != DesktopNotesLicense.MachineFingerprint.GetMachineHash())
                {
                    return false;
                }
            }

            // Payloads with fewer than six fields are treated as never expiring. Otherwise the
            // expiry comes from the paymentID value chosen above.
            if (items.Length < 6)
            {
                paymentID = "NO_EXPIRY";
            }
            if (paymentID.Contains("NO_EXPIRY"))
            {

                return true;
            }

            // For ACTIVATION_KEY this is the now+24h field. An empty or non-date value throws and
            // falls into the catch block.
            if (System.DateTime.Parse(paymentID) < System.DateTime.Now)
            {
                MessageBox.Show("Activation license has been expired", "Desktop Notes");
                return false;

            }


        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed to verify activation license", "Desktop Notes");
            (System.Windows.Application.Current as App).GetConfig().SetLicenseKey("");
            return false; // Caught exception
        }
        return true;
    }

    public static class MachineFingerprint
    {
        /// <summary>
        /// Returns uppercase hex of SHA-256 over "biosSerial|machineGuid". A missing registry value
        /// contributes "", so a hash is still produced, but it is the same on every machine lacking
        /// both values.
        /// </summary>
        public static string GetMachineHash()
        {
            var bios = GetBiosSerial();
            var guid = GetMachineGuid();

            return Sha256(bios + "|" + guid);
        }

        private static string Sha256(string input)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes);
        }

        private static string GetMachineGuid()
        {
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                // Any registry error is swallowed here, so the fingerprint falls back to an empty
                // GUID part. GetBiosSerial below has no such guard.
                return key?.GetValue("MachineGuid")?.ToString() ?? "";
            }
            catch { }
            return "";
        }
        public static string GetBiosSerial()
        {
            using var key = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");

            return key?.GetValue("SystemSerialNumber")?.ToString() ?? "";
        }
    }

}

/// <summary>
/// Interaction logic for About.xaml
/// </summary>
public partial class About : Window
{
    /// <summary>
    /// Loaded from the application in the constructor; read for the activation state and stored
    /// key, and written on activation.
    /// </summary>
    public App.AppConfig _config;

    /// <summary>
    /// Static, so one checkout at a time is allowed across all About windows, not just this one.
    /// </summary>
    private static bool _isNavigating;

    public About()
    {
        InitializeComponent();
        Topmost = true;
        _config = ((App)Application.Current).GetConfig();

    }

    void Ok_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void AboutDialog_Loaded(object sender, RoutedEventArgs e)
    {
       
        // This starts as the unlicensed text. SwitchLinkToActivated replaces it when the config
        // reports a full version.
        LblVersion.Text = $"Version {AppInfo.Version} {"Unlicensed copy"}";
        LblVersion.ToolTip = $"Version {AppInfo.Version}";
        LblVersion.FontSize = 9;
        LblVersion.FontWeight = FontWeights.Bold;
        if (_config.IsFullVersionActivated())
        {
            SwitchLinkToActivated();
        }
        else
        {
            SwitchLinkToBuy();
        }

        DashboardWindow.MakeCustomColorTitleBarAndColorTheme(this);
    }
    /// <summary>
    /// Ignores its argument. It makes an ACTIVATION_KEY with payment id "1234", then embeds that
    /// whole key as the payment field of a MANUAL_ACTIVATION license. The embedded key has no '|',
    /// so the payload keeps its seven fields.
    /// </summary>
    public void GenerateManualActivationLicense(string paymentIDstring)
    {

        paymentIDstring = GenerateActivationKeyByEmail("1234");
        var key = GenerateActivationLicenseByPaymentID(paymentIDstring);
        ActivateFullVersion(key);
    }

    public async void OpenActivationMicrosoftStore()
    {
        OpenActivationBrowser();
    }

    /// <summary>
    /// Sets the guard before awaiting the checkout and clears it only after that await completes
    /// normally.
    /// </summary>
    public async void OpenActivationBrowser()
    {
        if (_isNavigating)
            return; // Prevent multiple clicks
        _isNavigating = true; // prevent multiple clicks
        string checkoutUrl = "https://buy.stripe.com/CHECKOUT_LINK_ID";
        await OpenStripeCheckout(checkoutUrl);
        _isNavigating = false; // ready for next click
    }
    public void OpenBrowser(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Failed to open browser: " + ex.Message, "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    public async void Buy_UrlRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        OpenActivationMicrosoftStore();
    }

    /// <summary>
    /// Shows a modal window that hosts WebView2 and completes after the window closes or a success
    /// URL is seen. ShowDialog blocks until the window closes, so the await afterwards only
    /// surfaces an exception stored during initialization.
    /// </summary>
    public async Task OpenStripeCheckout(string url)
    {
        var tcs = new TaskCompletionSource();
        var window = new Window
        {
            Title = "Desktop Notes: Activation",
            Width = 1024,
            Height = 768,
            Topmost = true
        };
        var webView = new Microsoft.Web.WebView2.Wpf.WebView2();
        window.Content = webView;

        webView.NavigationStarting += (s, e) =>
        {
            var uri = e.Uri?.ToString();
        };


        webView.NavigationCompleted += async (sender, args) =>
        {
        };
        // WebView2 is initialized in Loaded, so the control has a window before
        // EnsureCoreWebView2Async runs. A failure records the exception, then closes the window.
        window.Loaded += async (_, __) =>
        {
            try
            {
                DashboardWindow.MakeCustomColorTitleBarAndColorTheme(window);
                // Initialize WebView2
                await webView.EnsureCoreWebView2Async();
                webView.Source = new Uri(url);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
                window.Close();
            }
        };
        // TrySetResult is a no-op if the task already holds a result or an exception, so closing
        // after a failure keeps the exception.
        window.Closed += (_, __) => tcs.TrySetResult();

        webView.SourceChanged += (s, e) =>
        {
            var currentUrl = webView.Source.ToString() ?? "";
            // A URL containing payment=success closes the window and activates. The key is
            // generated locally rather than taken from the page.
            if (currentUrl.Contains("payment=success"))
            {
                window.Close();
                tcs.TrySetResult();
                HandlePaymentSuccess();
            }
            else if (currentUrl.Contains("/cancel") || currentUrl.Contains("payment=failure"))
            {
            }
        };

        window.ShowDialog();
        await tcs.Task;
    }

    private void HandlePaymentSuccess()
    {

       ActivateFullVersion();
    }

    private void HandlePaymentCancelled()
    {
    }

    bool _isProcessingCopyToClipboard = false;

    /// <summary>
    /// An empty argument makes ActivateFullVersion generate an ACTIVATED key for this machine. The
    /// key is stored only if Verify accepts it. Result messages are queued on the dispatcher rather
    /// than shown inline.
    /// </summary>
    public void ActivateFullVersion(string licenseOfflineKey = "")
    {
        try
        {
            if (licenseOfflineKey != "")
            {

            }
            else
            {
                licenseOfflineKey = ComOfflineKey.Generate();
            }
            if (ComOfflineKey.Verify(licenseOfflineKey))
            {

                _config.SetLicenseKey(licenseOfflineKey);
                string currentSerial = ComOfflineKey.ExtractSerialNumber(licenseOfflineKey).ToUpper();
                string msg = $"License Key: {currentSerial}";

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show(msg, "Full Version Activated");
                });
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show("Invalid license key.Activation Failed", "Desktop Notes");
                });
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show($"Activation Failed. Error code: {ex.ToString()}");
        }
    }

    /// <summary>
    /// Turns the link into a "License Key" button: it removes the purchase navigation handler and
    /// attaches the clipboard copy handler, with the serial in the tooltip.
    /// </summary>
    private void SwitchLinkToActivated()
    {
        var currentSerial = DesktopNotesLicense.ExtractSerialNumber(_config.licenseKey).ToUpper();
        LblVersion.Text = AppInfo.Version + " Full Version";
        LblBuyLink.Inlines.Clear();
        LblBuyLink.Inlines.Add($"License Key");
        LblBuyLink.ToolTip = $"S/N: {currentSerial}";
        LblBuyLink.NavigateUri = null;
        LblBuyLink.RequestNavigate -= Buy_UrlRequestNavigate;
        LblBuyLink.Click += CopyToClipBoardLicenseKey_Click;
    }
    /// <summary>
    /// Reverses SwitchLinkToActivated: it restores the purchase URI and navigation handler and
    /// removes the clipboard handler.
    /// </summary>
    private void SwitchLinkToBuy()
    {

        LblBuyLink.Inlines.Clear();
        LblBuyLink.Inlines.Add(new Bold(new Run("Activate")));
        LblBuyLink.ToolTip = "Activate the software with a one-time purchase to unlock all features.\n" +
            "This is a one-time offline product purchase with no subscriptions or recurring costs";

        LblBuyLink.NavigateUri = new Uri("https://buy.stripe.com/BUY_LINK_ID");
        LblBuyLink.Click -= CopyToClipBoardLicenseKey_Click;
        LblBuyLink.RequestNavigate += Buy_UrlRequestNavigate;

    }

    /// <summary>
    /// Copies the serial plus the encrypted summary from ExtractSignatureVerification. The flag
    /// stops re-entry while the message box is open. Nothing is copied when no serial can be read
    /// from the stored key.
    /// </summary>
    private void CopyToClipBoardLicenseKey_Click(object sender, RoutedEventArgs e)
    {
        if (_isProcessingCopyToClipboard)
        {
            return;
        }
        _isProcessingCopyToClipboard = true;
        var currentSerial = DesktopNotesLicense.ExtractSerialNumber(_config.licenseKey).ToUpper();

        string msg = $"{currentSerial}" + "\n" +"\n" + "Activation" + "\n" + ComOfflineKey.ExtractSignatureVerification(_config.licenseKey);

        if (currentSerial != "")
        {
            Clipboard.SetText("Desktop Notes " + "\n" + "\n" + "S/N: " + msg);
            MessageBox.Show("License key copied to clipboard " + "\n " + currentSerial, "Clipboard");
        }
        _isProcessingCopyToClipboard = false;


    }
}

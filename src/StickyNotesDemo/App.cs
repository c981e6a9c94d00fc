/*
 * Stores the app's settings, feature use counters and window placement in an encrypted,
 * base64-encoded config.data file under the user's application data folder. LoadConfig reads the
 * file, decodes it and decrypts it with Windows DPAPI when a round-trip self-test succeeds,
 * falling back to NotesStorage's key-based decryption. It then copies each deserialized value into
 * the current instance. SaveConfig runs the same self-test to choose how to encrypt, so a file is
 * read back the way it was written as long as the test result does not change between runs.
 * Hashing, license checks and the DPAPI helpers are small wrappers over these.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;

using DesktopNotes.Utils;

namespace StickyNotesDemo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
  public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The JsonPropertyName attributes fix the keys in the stored JSON, so renaming a C#
        /// property leaves the file format unchanged. Changing an attribute string makes older
        /// files lose that value on load.
        /// </summary>
        public class AppConfig
        {
            [JsonPropertyName("adminPassword ")] 
            public string adminPassword { get; set; } = string.Empty;

            [JsonPropertyName("licenseKey")]
            public string licenseKey { get; set; } = string.Empty;
        
            [JsonPropertyName("feature_search_use_counter")]
            public uint feature_search_use_counter { get; set; }

            [JsonPropertyName("feature_reminder_use_counter")]
            public uint feature_reminder_use_counter { get; set; }

            /// <summary>
            /// The stored key differs from the property name; files carry this counter under the
            /// attribute's key.
            /// </summary>
            [JsonPropertyName("feature_addnote_use_counter")]
            public uint feature_newnote_use_counter { get; set; }

            [JsonPropertyName("feature_theme_use_counter")]
            public uint feature_theme_use_counter { get; set; }

            [JsonPropertyName("feature_draganddrop_use_counter")]
            public uint feature_draganddrop_use_counter { get; set; }

            /// <summary>
            /// Defaults to true, so a first run, or a file without this key, has sound effects on.
            /// </summary>
            [JsonPropertyName("isSoundEffectsEnabled")]
            public bool isSoundEffectsEnabled { get; set; } = true;

            [JsonPropertyName("ThemeSkinSelected")]
            public uint themeSkinSelected { get; set; }

            [JsonPropertyName("isAllowDragAndDropAnyFiles")]
            public bool isAllowDragAndDropAnyFiles { get; set; }

            [JsonPropertyName("isAllowDragAndDropDocuments")]
            public bool isAllowDragAndDropDocuments { get; set; }

            [JsonPropertyName("isAllowDragAndDropMusic")]
            public bool isAllowDragAndDropMusic { get; set; }

            [JsonPropertyName("isAllowDragAndDropLargeFiles")]
            public bool isAllowDragAndDropLargeFiles { get; set; }

            [JsonPropertyName("Left")]
            public double Left { get; set; }

            [JsonPropertyName("Top")]
            public double Top { get; set; }

            /// <summary>
            /// Width and Height start at 600 by 450 when no file exists or the stored JSON lacks
            /// them.
            /// </summary>
            [JsonPropertyName("Width")]
            public double Width { get; set; } = 600;

            [JsonPropertyName("Height")]
            public double Height { get; set; } = 450;

            [JsonPropertyName("windowState")]
            public WindowState windowState { get; set; }

            /// <summary>
            /// Static, so System.Text.Json neither writes nor reads it; the flag lives only for the
            /// process and is shared by every AppConfig instance.
            /// </summary>
            public static bool IsAuthenticated { get; set; }

            public AppConfig() {
                this.adminPassword = string.Empty;
                this.licenseKey = string.Empty;
            }

            /// <summary>
            /// Combines the roaming application data folder with the AppInfo.ApplicationData
            /// subfolder and the fixed file name.
            /// </summary>
            static string ConfigPath =>
                System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    AppInfo.ApplicationData,
                    "config.data");

            /// <summary>
            /// True when no file exists or the loaded admin password is empty, so it answers
            /// correctly only after LoadConfig has filled this instance.
            /// </summary>
            public bool IsFirstRun()
            {
                return !File.Exists(ConfigPath) || adminPassword == "";
            }
            public AppConfig LoadConfig()
            {
                // With no file, a new default instance is returned and this instance is left
                // unchanged; callers that ignore the return value keep whatever this already held.
                if (!File.Exists(ConfigPath))
                {
                    // setup default values for the Class Constructor.
                    return new AppConfig();
                    
                }
                try
                {
                    // Current method V2 - Hardware Encryption and Config file is Decrypted

                    string base64output = File.ReadAllText(ConfigPath);
                    // Decoded up front for the key-based path; text that is not valid base64
                    // throws here and lands in the catch below.
                    byte[] output = Convert.FromBase64String(base64output);
                    
                    string json;
                    
                    // The self-test has no try of its own, so a DPAPI exception raised there also
                    // goes to the catch and the file is moved aside.
                    if (HardwareUserKey.HardwareEncryptionTestPassed())
                    {
                        json = HardwareUserKey.DecryptUserData(base64output);
                        // DecryptUserData returns an empty string on any failure, which is the
                        // signal to retry with NotesStorage, for example for a file written while
                        // the self-test was failing.
                        if (json == "")
                        {
                            // Fall-back in-the-event of failed decryption transition, first attempt
                            json = NotesStorage.DecryptWithKeys(output);
                        }
                    }
                    else {
                        json = NotesStorage.DecryptWithKeys(output);
                    }
                    // Case-insensitive matching lets keys that differ from the attributes only in
                    // case still bind.
                    AppConfig? cfg = JsonSerializer.Deserialize<AppConfig>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    // Values are copied field by field into this instance rather than replacing
                    // it, so references to this object held elsewhere see the loaded settings. A
                    // property not listed here keeps its current value.
                    if (cfg != null) {
                       this.adminPassword = cfg.adminPassword;
                       this.licenseKey = cfg.licenseKey;

                       this.feature_reminder_use_counter = cfg.feature_reminder_use_counter;
                       this.feature_newnote_use_counter = cfg.feature_newnote_use_counter;
                       this.feature_search_use_counter = cfg.feature_search_use_counter;
                       this.feature_theme_use_counter = cfg.feature_theme_use_counter;
                       this.feature_draganddrop_use_counter = cfg.feature_draganddrop_use_counter;
                       this.isSoundEffectsEnabled = cfg.isSoundEffectsEnabled;
                       
                       this.themeSkinSelected = cfg.themeSkinSelected;
                       
                       this.isAllowDragAndDropAnyFiles = cfg.isAllowDragAndDropAnyFiles;
                       this.isAllowDragAndDropMusic = cfg.isAllowDragAndDropMusic;
                       this.isAllowDragAndDropLargeFiles = cfg.isAllowDragAndDropLargeFiles;
                       this.isAllowDragAndDropDocuments = cfg.isAllowDragAndDropDocuments;
                       
                       this.Left = cfg.Left;
                       this.Top = cfg.Top;
                       this.Width = cfg.Width;
                       this.Height = cfg.Height;
                       this.windowState = cfg.windowState;
                    
                    }
                }
                catch (Exception ex)
                {
                    // Any read, decrypt or parse failure leaves the current values untouched. The
                    // file is moved aside and the failure shown, so the next save, which writes
                    // these values, does not overwrite the stored settings.
                    var msg = ex.ToString();
                    try
                    {
                        File.Move(ConfigPath, ConfigPath + ".bak", true);
                        MessageBox.Show("Load settings: " + msg + "\n\nThe settings file is kept as " + ConfigPath + ".bak", "Failed to load - Desktop Notes");
                    }
                    catch { }
                }
                return this;
            }
            

            public void SaveConfig(AppConfig config)
            {
                // Created outside the try, so a failure to create the folder reaches the caller
                // while later failures do not.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                // Exceptions from serializing, encrypting or writing are discarded, so the caller
                // cannot tell whether the save happened.
                try
                {
                    // Serializes the passed config, which need not be this instance.
                    var options = new JsonSerializerOptions { WriteIndented = true };
                    string jsonStr = JsonSerializer.Serialize(config, options);

                    byte[] buffer;
                    if (HardwareUserKey.HardwareEncryptionTestPassed())
                    {
                        // EncryptUserData yields base64, which is decoded to bytes only so both
                        // branches end with a byte buffer that is base64-encoded once on write.
                        string base64output = HardwareUserKey.EncryptUserData(jsonStr);
                        buffer = Convert.FromBase64String(base64output);
                    }
                    else {
                        buffer = NotesStorage.EncryptWithKeys(jsonStr);
                    }
                    File.WriteAllText(ConfigPath, Convert.ToBase64String(buffer));
                }
                catch
                {
                }


            }


            /// <summary>
            /// Returns the base64 of the SHA-256 digest of the UTF-8 bytes; the 32-byte digest
            /// always encodes to 44 characters ending in one '='.
            /// </summary>
            public string Hash(string input)
            {
                using var sha256 = SHA256.Create();
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }

            /// <summary>
            /// Rehashes the input and compares with ordinal string equality, so storedHash must be
            /// in exactly the format Hash produces.
            /// </summary>
            public bool Verify(string input, string storedHash)
            {
                return Hash(input) == storedHash;
            }


            /// <summary>
            /// Saves the whole instance at once, including any other unsaved change held in it.
            /// </summary>
            public void SetLicenseKey(string key)
            {
                licenseKey = key;
                SaveConfig(this);
            }

            /// <summary>
            /// A null or empty key returns false without calling the verifier.
            /// </summary>
            public bool IsFullVersionActivated()
            {
                if (string.IsNullOrEmpty(licenseKey)) return false;
                return DesktopNotesLicense.Verify(licenseKey);
            }

            /// <summary>
            /// The test result is discarded; a DPAPI exception in the test reaches the caller
            /// before the save runs.
            /// </summary>
            public void GenerateHardwareToken()
            {
                // HardwareToken
                HardwareUserKey.HardwareEncryptionTestPassed();
                SaveConfig(this);
            }
            #region HARDWARE_USER_KEY

            /// <summary>
            /// Wraps Windows DPAPI with CurrentUser scope and no extra entropy, so data it protects
            /// can be unprotected only under the same Windows user account.
            /// </summary>
            public static class HardwareUserKey
            {

                private static byte[] Encrypt(string data)
                {
                    // Empty input is rejected here, and EncryptUserData turns that into an empty
                    // result.
                    if (string.IsNullOrEmpty(data))
                        throw new ArgumentException("data cannot be null or empty");

                    return ProtectedData.Protect(
                        Encoding.UTF8.GetBytes(data),
                        null,
                        DataProtectionScope.CurrentUser
                    );
                }

                private static string Decrypt(byte[] encrypted)
                {
                    byte[] decrypted = ProtectedData.Unprotect(
                        encrypted,
                        null,
                        DataProtectionScope.CurrentUser
                    );
                    return Encoding.UTF8.GetString(decrypted);
                }

                /// <summary>
                /// Round-trips a fixed string through Protect and Unprotect, including the base64
                /// step used for stored data. Exceptions are not caught here and go to the caller.
                /// LoadConfig and SaveConfig call it on every run.
                /// </summary>
                public static bool HardwareEncryptionTestPassed()
                {
                    string src = "text123";
                    string base64output = Convert.ToBase64String(HardwareUserKey.Encrypt(src));
                    string decrypted = Decrypt(Convert.FromBase64String(base64output));
                    return (src == decrypted);
                }

                /// <summary>
                /// Returns base64 ciphertext, or an empty string on any failure, including empty
                /// input.
                /// </summary>
                public static string EncryptUserData(string data)
                {
                    try
                    {
                        return Convert.ToBase64String(Encrypt(data));
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }

                /// <summary>
                /// Returns the plaintext, or an empty string when the input is not base64 or cannot
                /// be unprotected for this user.
                /// </summary>
                public static string DecryptUserData(string encrypted)
                {
                    try
                    {
                        return Decrypt(Convert.FromBase64String(encrypted));
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
            }
            #endregion // HARDWARE_USER_KEY
        }
    }
}

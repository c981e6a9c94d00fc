using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using Path = System.IO.Path;
using File = System.IO.File;


namespace StickyNotesDemo
{
    /// <summary>
    /// Data for a single sticky note: its window placement, its content and
    /// the task and time tracking details attached to it.
    /// </summary>
    
    public class Note
    {
        /// <summary>
        /// Unique identifier.  GUID guarantees uniqueness across sessions.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Window left coordinate saved in DIPs.
        /// </summary>
        public double Left { get; set; } = 0;

        /// <summary>
        /// Window top coordinate saved in DIPs.
        /// </summary>
        public double Top { get; set; } = 0;

        /// <summary>
        /// Width of the note window in device independent pixels.
        /// </summary>
        public double Width { get; set; } = 300;  
        
        /// <summary>
        /// Height of the note window in device independent pixels.
        /// </summary>
        public double Height { get; set; } = 190;
        
        /// <summary>
        /// The textual content stored within the note.
        /// </summary>
        public string Content { get; set; } = "Description and notes";
        
        /// <summary>
        /// Base64‑encoded image attached to the note.  An empty string means
        /// no image has been attached.
        /// </summary>
        public string ImageBase64 { get; set; } = "";

        /// <summary>
        /// Entire attachment file, Base64‑encoded.
        /// </summary>
        public string AttachmentBinaryBase64 { get; set; } = "";

        /// <summary>Original file name of the attachment.</summary>
        public string AttachmentFileName { get; set; } = "";

        /// <summary>Task name.</summary>
        public string TaskName { get; set; } = "Task Name";

        /// <summary>Name of the person assigned to the task.  Defaults to “NAME”.</summary>
        public string AssignedTo { get; set; } = "NAME";

        /// <summary>Allocated time for the task in hours.  Default is 8.</summary>
        public double AllocatedHours { get; set; } = 8;

        /// <summary>Time spent on the task stored as a TimeSpan.</summary> 
        public TimeSpan TimeSpent { get; set; } = TimeSpan.Zero;

        
        /// <summary>
        /// User-written summary of what's blocking progress on this note.
        /// Empty when not yet set.
        /// </summary>
        public string ImpedimentText { get; set; } = "";

        /// <summary>
        /// How many minutes the user estimated this task would take total.
        /// Zero means no estimate was entered.
        /// </summary>
        public int EstimatedMinutes { get; set; } = 0;

        /// <summary>
        /// Running total of minutes actually spent on this task.
        /// </summary>
        public int SpentMinutes { get; set; } = 0;

        /// <summary>
        /// True while this note's timer is actively counting.
        /// </summary>
        public bool IsTimerRunning { get; set; } = false;

        /// <summary>
        /// Whether the task of this note is completed.
        /// </summary>
        public bool IsCompleted { get; set; } = false;

        /// <summary>
        /// The moment the currently-running session began, if any.
        /// </summary>
        public DateTime? TimerStart { get; set; } = null;

        /// <summary>
        /// The moment scheduled for this note's reminder, or null when
        /// no reminder is set.
        /// </summary>
        public DateTime? reminderTime { get; set; } = null;
        
        public DispatcherTimer reminder_timer = null;

        /// <summary>
        /// Whether the note is kept top-most.
        /// </summary>
        public bool IsTopMost { get; set; } = false;

        /// <summary>
        /// Notes the user has archived instead of deleting.
        /// </summary>
        public bool IsArchived { get; set; } = false;

        /// <summary>Ensures a valid Id and non-negative minute counts.</summary>
        public void EnsureValid()
        {
            if (string.IsNullOrWhiteSpace(Id)) Id = Guid.NewGuid().ToString();
            if (EstimatedMinutes < 0) EstimatedMinutes = 0;
            if (SpentMinutes < 0) SpentMinutes = 0;
        }
    }
    /// <summary>
    /// Persists notes as an encrypted JSON array in a file in the user’s
    /// local application data directory.
    /// </summary>
    public static class NotesStorage
    {
        private static string StorageFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppInfo.ApplicationData);
        private static string StorageFile => Path.Combine(StorageFolder, "notes.data");

        private static JsonSerializerOptions JsonOptions => new()
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };
        public static string DecryptWithKeys(byte[] encryptedBytes)
        {
            try
            {
            byte[] hardwareAesKey = Convert.FromBase64String("w7Hw6f7Q+Gn4bT7j2l6S7W7ArKW1VF5tViT6tDOaD8D=");
            byte[] hardwareAesIV = Convert.FromBase64String("ZHVtbXlJbml0VmVjdG9yIQ==");
            using (Aes aes = Aes.Create())
            {
                aes.Key = hardwareAesKey;
                aes.IV  = hardwareAesIV;

                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
            }
            catch 
            {
                return "";
            }
        }

        public static byte[] EncryptWithKeys(string text)
        {
            try
            {
                byte[] hardwareAesKey  = Convert.FromBase64String("w7Hw6f7Q+Gn4bT7j2l6S7W7ArKW1VF5tViT6tDOaD8D=");
                byte[] hardwareAesIV   = Convert.FromBase64String("ZHVtbXlJbml0VmVjdG9yIQ==");

                using (Aes aes = Aes.Create())
                {
                    aes.Key = hardwareAesKey;
                    aes.IV  = hardwareAesIV;

                    using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                    using (MemoryStream msEncrypt = new MemoryStream())
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(text);
                        swEncrypt.Close();
                        return msEncrypt.ToArray();
                    }
                }
            }
            catch 
            {
                return null;
            }
        }
        /// <summary>
        /// Loads a collection of <see cref="Note"/> from persisted storage.  If no
        /// data exists or deserialization fails the returned sequence will be empty.
        /// </summary>
        public static IEnumerable<Note> Load()
        {
            try
            {
                if (!Directory.Exists(StorageFolder))
                {
                    Directory.CreateDirectory(StorageFolder);
                }
                if (!File.Exists(StorageFile))
                {
                    return new List<Note>();
                }
                string encryptedBytesString = File.ReadAllText(StorageFile);
                byte[] encryptedBytes = Convert.FromBase64String(encryptedBytesString);

                string decrypted;
                if (App.AppConfig.HardwareUserKey.HardwareEncryptionTestPassed())
                {
                    decrypted = App.AppConfig.HardwareUserKey.DecryptUserData(encryptedBytesString);
                    if (decrypted == "")
                    {
                        decrypted = DecryptWithKeys(encryptedBytes);
                    }
                }
                else
                {
                    decrypted = DecryptWithKeys(encryptedBytes);
                }
                var notes = JsonSerializer.Deserialize<List<Note>>(decrypted, JsonOptions)
                            ?? new List<Note>();
                foreach (var note in notes)
                {
                    note.EnsureValid();
                }
                return notes;

            }
            catch (Exception ex)
            {
                // A file that cannot be read is moved aside and the failure shown, so the next
                // save, which writes only the notes it is given, does not overwrite the stored ones.
                try
                {
                    File.Move(StorageFile, StorageFile + ".bak", true);
                    System.Windows.Forms.MessageBox.Show("Load from database: " + ex.ToString() + "\n\nThe notes file is kept as " + StorageFile + ".bak", "Failed to load - Desktop Notes");
                }
                catch { }
                return new List<Note>();
            }
        }

        /// <summary>
        /// Persists the given notes to disk.  The notes collection is serialized
        /// into JSON, encrypted and stored in the notes storage file.
        /// </summary>
        public static void Save(IEnumerable<Note> notes)
        {
            try
            {
                if (!Directory.Exists(StorageFolder))
                {
                    Directory.CreateDirectory(StorageFolder);
                }
                string json =  JsonSerializer.Serialize(
                        notes.Select(n => { n.EnsureValid(); return n; }).ToList(),
                        JsonOptions);
                byte[] encrypted;
                if (App.AppConfig.HardwareUserKey.HardwareEncryptionTestPassed())
                {
                    encrypted = Convert.FromBase64String(App.AppConfig.HardwareUserKey.EncryptUserData(json));
                }
                else
                {
                    encrypted = EncryptWithKeys(json);
                }
                File.WriteAllText(StorageFile, Convert.ToBase64String(encrypted));
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Save to database: " + ex.ToString(), "Failed to save - Desktop Notes");
            }
        }
    }
}

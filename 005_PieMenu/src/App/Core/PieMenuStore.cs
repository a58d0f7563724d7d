/*
 * Loads the pie library from one folder, saves it through a temporary file, and watches that
 * folder so outside edits reach the callback given at construction. knownJson holds the last text
 * read or written, which lets a reload skip the store's own saves and unchanged files. Each file
 * event starts or restarts one shared timer under a lock. Once 250 ms pass with no further event,
 * the reload runs on the UI thread: it re-reads, parses and normalises the file, then hands the
 * result to the callback. Reloads happen only after StartWatching, and Dispose stops both the
 * watcher and the timer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using PieMenu.Model;
using Rhino;

namespace App.Core
{
    // Reads, writes and watches pie-menus.json in the library folder.
    internal sealed class PieMenuStore : IDisposable
    {
        public const string FileName = "pie-menus.json";

        /// <summary>
        /// Each file event restarts this delay, so a burst of writes closer together than 250 ms
        /// produces a single reload.
        /// </summary>
        private const int FileChangeDebounceMilliseconds = 250;
        private readonly string loadedFolder;
        private readonly Action<PieLibrary> menusChanged;
        private FileSystemWatcher watcher;
        /// <summary>
        /// Compared by exact string equality, so even a whitespace-only edit counts as a change.
        /// </summary>
        private string knownJson;
        /// <summary>
        /// Created on the first file event and reused afterwards; it is only touched while holding
        /// debounceLock.
        /// </summary>
        private System.Threading.Timer changeDebounce;
        private readonly object debounceLock = new object();

        public PieMenuStore(string loadedFolder, Action<PieLibrary> menusChanged)
        {
            this.loadedFolder = loadedFolder;
            this.menusChanged = menusChanged;
        }

        // The shared library folder, under the user's roaming profile.
        public static string GetDefaultDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                ResourceStrings.Strings.LibraryFolder());
        }

        // Folder the current menus were loaded from; used as the save destination.
        public string GetDirectory()
        {
            return loadedFolder;
        }

        // Full path of the JSON file inside the loaded folder.
        public string GetFilePath()
        {
            return Path.Combine(this.GetDirectory(), FileName);
        }

        // Reads the library, falling back to defaults on missing or malformed files.
        public PieLibrary Load()
        {
            if (!File.Exists(this.GetFilePath()))
            {
                // With no file present, the defaults are written out so the next start finds one;
                // a failed write is only logged, and the defaults are returned either way.
                PieLibrary defaults = PieLibraryLoader.LoadDefaultLibrary();
                try
                {
                    this.Save(defaults);
                }
                catch (Exception exception)
                {
                    App.Dialogs.Logger.LogException(exception);
                }

                return defaults;
            }

            string json;
            try
            {
                json = this.ReadFile();
            }
            catch (Exception exception)
            {
                // A file that cannot be read yields the defaults and leaves knownJson unchanged.
                return this.LoadFallback(exception.Message);
            }

            // Recorded before parsing, so a later watcher event for this same invalid text is
            // ignored rather than reported again.
            knownJson = json;
            PieLibrary parsed;
            string error;
            return TryDeserialize(json, out parsed, out error)
                ? parsed
                : this.LoadFallback(error);
        }

        // Writes the library atomically: a temporary file, then replace or move.
        public void Save(PieLibrary library)
        {
            Directory.CreateDirectory(this.GetDirectory());
            string json = Serialize(library);
            // Set before writing, so the watcher event caused by this save finds identical text
            // and does not reload.
            knownJson = json;

            string targetPath = this.GetFilePath();
            // The random hex part keeps two saves from colliding on the same temporary name.
            string temporaryPath = targetPath + ".tmp-" + Guid.NewGuid().ToString("N")
                + ResourceStrings.Strings.TemporaryFileSuffix();
            // Written as UTF-8 without a byte order mark.
            File.WriteAllText(temporaryPath, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));

            if (File.Exists(targetPath))
            {
                // File.Replace needs an existing destination, which is why a first save moves the
                // file into place instead; passing a null backup name keeps no backup.
                File.Replace(temporaryPath, targetPath, destinationBackupFileName: null);
            }
            else
            {
                File.Move(temporaryPath, targetPath);
            }
        }

        // Renders the library as indented JSON.
        public static string Serialize(PieLibrary library)
        {
            using (var output = new MemoryStream())
            {
                // ownsStream is false so that disposing the writer leaves the MemoryStream open
                // for ToArray below.
                using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(
                    output, Encoding.UTF8, ownsStream: false, indent: true, indentChars: "  "))
                {
                    var serializer = new DataContractJsonSerializer(typeof(PieLibrary));
                    serializer.WriteObject(writer, library);
                    writer.Flush();
                }

                // One space after each key; a colon inside a string value is left alone.
                return Regex.Replace(Encoding.UTF8.GetString(output.ToArray()),
                    "^(\\s*\"(?:[^\"\\\\]|\\\\.)*\"):[ ]*", "$1: ", RegexOptions.Multiline);
            }
        }

        // Parses JSON, normalises the result, and reports a readable fault when the shape
        // is unexpected.
        public static bool TryDeserialize(string json, out PieLibrary library, out string error)
        {
            library = null;
            error = string.Empty;

            try
            {
                // A null argument is read as an empty JSON object.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json ?? "{}")))
                {
                    library = (PieLibrary)new DataContractJsonSerializer(typeof(PieLibrary))
                        .ReadObject(stream);
                }

                // The JSON literal null deserializes to a null library.
                if (library == null)
                {
                    error = "The pie library is empty.";
                    return false;
                }

                // Normalisation runs only once parsing has succeeded, so callers always receive a
                // repaired library.
                PieLibraryNormalizer.Normalize(library);
                return true;
            }
            catch (Exception exception) when (
                exception is SerializationException
                || exception is InvalidCastException
                || exception is System.Xml.XmlException
                || exception is System.Reflection.TargetInvocationException) // Mono wraps the reader's errors in it.
            {
                error = exception.Message;
                return false;
            }
        }

        // Produces an independent deep copy by serialising and restoring the value.
        public static T DeepCopy<T>(T value) where T : class
        {
            // The round trip builds a new object graph, so it covers only members the data
            // contract serializer writes.
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        // Starts watching the loaded folder for changes to the library file.
        public void StartWatching()
        {
            // A second call is a no-op while a watcher exists.
            if (this.watcher != null)
            {
                return;
            }

            try
            {
                // The folder is created first because FileSystemWatcher rejects a directory that
                // does not exist.
                Directory.CreateDirectory(this.GetDirectory());
                this.watcher = new FileSystemWatcher(this.GetDirectory(), FileName)
                {
                    NotifyFilter = NotifyFilters.FileName
                        | NotifyFilters.Size
                        | NotifyFilters.LastWrite,
                };

                // Deletions are not subscribed, so removing the file leaves the loaded menus in
                // place.
                this.watcher.Changed += this.OnFileEvent;
                this.watcher.Created += this.OnFileEvent;
                this.watcher.Renamed += this.OnFileEvent;
                this.watcher.EnableRaisingEvents = true;
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogMessage("Could not watch " + this.GetFilePath() + ": " + exception.Message);
                // After a failure the store runs without live reloads; because watcher is null
                // again, a later call can retry.
                this.watcher = null;
            }
        }

        // Stops watching and notification.
        public void Dispose()
        {
            if (this.watcher != null)
            {
                // Events are switched off before disposal so no new callbacks start during
                // teardown.
                this.watcher.EnableRaisingEvents = false;
                this.watcher.Dispose();
                this.watcher = null;
            }

            lock (this.debounceLock)
            {
                this.changeDebounce?.Dispose();
                this.changeDebounce = null;
            }
        }

        // The watcher raises its events on pool threads, so the timer is made and reset under a lock.
        private void OnFileEvent(object sender, FileSystemEventArgs args)
        {
            lock (this.debounceLock)
            {
                if (this.changeDebounce == null)
                {
                    // The timer starts without a due time; the Change call below is what arms it.
                    this.changeDebounce = new System.Threading.Timer(this.OnDebounceElapsed);
                }

                // A one-shot timer pushed back on every event: events at 0, 100 and 200 ms give a
                // single reload at about 450 ms.
                this.changeDebounce.Change(FileChangeDebounceMilliseconds, System.Threading.Timeout.Infinite);
            }
        }

        // Reloads the file, ignoring the read of our own most recent save.
        private void LoadFromFile()
        {
            string json;
            try
            {
                json = this.ReadFile();
            }
            catch (IOException)
            {
                // A file locked mid-write is skipped silently; the writer's next event arms
                // another attempt.
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }

            // Either the store's own save or content that has not changed, so nothing is reloaded.
            if (json == knownJson)
            {
                return;
            }

            PieLibrary parsed;
            string error;
            // Invalid text is logged and the current menus are kept; knownJson stays as it was, so
            // a corrected file reloads.
            if (!TryDeserialize(json, out parsed, out error))
            {
                App.Dialogs.Logger.LogMessage("Reload ignored: " + error);
                return;
            }

            knownJson = json;
            App.Dialogs.Logger.LogMessage("Reloaded after a file change.");
            // This runs on the UI thread, because OnDebounceElapsed marshals the call there.
            this.menusChanged(parsed);
        }

        private PieLibrary LoadFallback(string error)
        {
            App.Dialogs.Logger.LogMessage(this.GetFilePath() + " is invalid: " + error);
            return PieLibraryLoader.LoadDefaultLibrary();
        }

        private string ReadFile()
        {
            // The share flags allow reading while another process holds the file open for writing
            // or replacement.
            using (FileStream stream = new FileStream(
                this.GetFilePath(),
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
            {
                return reader.ReadToEnd();
            }
        }

        // Runs the reload on the UI thread once the debounce period has passed.
        private void OnDebounceElapsed(object state)
        {
            // Timer callbacks arrive on pool threads, so the reload and the menusChanged callback
            // are sent to the Rhino UI thread.
            RhinoApp.InvokeOnUiThread(new Action(this.LoadFromFile));
        }
    }
}

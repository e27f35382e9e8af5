namespace SystemToolsWindows.StartupItems
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SystemToolsWindows.StartupItems.Model;
    using SystemToolsWindows.StartupItems.Type;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Utilizr.FileSystem;
    using Utilizr.Globalization;
    using Utilizr.Info;
    using Utilizr.Logging;
    using Utilizr.Windows;

    /// <summary>
    /// Responsible for managing the state of all founds startup programs. Namely, saving
    /// and loading it from the disk, and enabling/disabling the start ups
    /// </summary>
    public class StartupProgramsState
    {
        /// <summary>
        /// Save to file where we are confident starting there is no important data (this is essentially the template we revert to in the case of a parse error in client environment)
        /// </summary>
        private const string _emptyJsonTemplate = @"{}";

        /// <summary>
        /// The directory where this state, and the file programs are stored
        /// </summary>
        private readonly string _startupDir = Path.Combine(AppInfo.AppDirectory, Lang.StartupPrograms);

        /// <summary>
        /// Raw text of the state file as last read by ReadAllFromFile; SaveAll writes it back
        /// through RevertToMostRecent if a save throws. It stays null until the first read.
        /// </summary>
        private string _lastSavedVersion;

        /// <summary>
        /// The path to the State file
        /// </summary>
        public string JsonFilePath
        {
            // Each get makes the directory and writes the "{}" template when the file is absent,
            // so a first read parses as an empty object instead of throwing.
            get
            {
                // The file and folder names come from Lang resource strings, so they are looked up
                // at run time.
                var retval = Path.Combine(_startupDir, Lang.StartupState_json);

                try
                {
                    if (!Directory.Exists(_startupDir))
                        Directory.CreateDirectory(_startupDir);

                    if (!File.Exists(retval))
                        CreateEmptyTemplate(retval);

                }
                catch (Exception)
                {
                    //COULD FAIL BECAUSE OF PERMISSION ISSUES, NOT A BIG DEAL
                }

                // The path is returned even when creating the folder or file failed; the read or
                // write that follows then throws and logs.
                return retval;
            }
        }

        /// <summary>
        /// The path to the directory for states and start ups
        /// </summary>
        public string FileOutputDirectory
        {
            // Same creation-on-read as JsonFilePath, without touching the state file itself.
            get
            {
                try
                {
                    if (!Directory.Exists(_startupDir))
                        Directory.CreateDirectory(_startupDir);
                }
                catch (Exception)
                {
                    //COULD FAIL BECAUSE OF PERMISSION ISSUES, NOT A BIG DEAL
                }

                return _startupDir;
            }
        }

        /// <summary>
        /// The encoding version we save as, this allows us to tell the difference between a file being updated (i.e. adding plist entries),
        /// vs the file format changing
        /// </summary>
        public object NewestJsonEncodingVersion { get; internal set; }

        /// <summary>
        /// Reads the Json comntents from a file
        /// </summary>
        /// <param name="path">The path to the state json document</param>
        /// <returns></returns>
        internal virtual string ReadJsonContents(string path)
        {
            // Virtual so the read can be overridden in a subclass, for example to supply JSON
            // without touching the disk.
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Attempts to disable the startup item
        /// </summary>
        /// <param name="toDisable">The startup item to disable</param>
        /// <returns>True if successful false otherwise</returns>
        public bool Disable(StartupProgramEventArgs toDisable)
        {
            // Only the JSON record is added here; moving the file or deleting the registry value
            // is done separately by the type-specific classes.
            bool retval = false;
            List<JStartupProgram> all;

            //First lets read the current data
            if (!ReadAllFromFile(out all))
                return retval;

            // The item is appended without checking for an existing entry of the same name, so
            // disabling the same name twice stores two records.
            var newStartup = GetJsonStartupProgram(toDisable);

            //Now that we've read every start up from the file, add it to the list and save again
            all.Add(newStartup);
            // The whole file is rewritten; on failure SaveAll restores the text read just above.
            retval = SaveAll(all);

            return retval;
        }

        /// <summary>
        /// Attempts to enable the startup item
        /// </summary>
        /// <param name="toEnable">The startup item to enable</param>
        /// <returns>True if successful false otherwise</returns>
        public bool Enable(StartupProgramEventArgs toEnable)
        {
            List<JStartupProgram> startups;

            if (!ReadAllFromFile(out startups))
                return false;

            // Matching is by Name only, and only the first match is removed; further records with
            // the same name stay in the file.
            var toRemove = startups.FirstOrDefault(p => p.IsEquivalentOf(toEnable));

            if (toRemove != null)
            {
                startups.Remove(toRemove);
                return SaveAll(startups);
            }

            // An item with no record counts as success, so enabling something never stored does
            // not fail.
            return true;
        }

        /// <summary>
        /// Gets the Json Startup Program representation of a given startup program event args
        /// </summary>
        /// <param name="startup">The Startup Program Event args object (which are the new peresentation)</param>
        /// <returns>The Json equivalent of that startup program</returns>
        public JStartupProgram GetJsonStartupProgram(StartupProgramEventArgs startup)
        {
            JStartupProgram retval = new JStartupProgram
            {
                Name = startup.Name,
                Data = new List<JStartupProgramData>(),
                Publisher = startup.Publisher,
            };

            foreach (var data in startup.Data)
            {
                // The registry value kind is stored as its enum name text and parsed back through
                // RegistryHelper.GetRegistryValueKind when loading.
                retval.Data.Add(new JStartupProgramData
                {
                    Data = data.Data,
                    Location = data.Location,
                    RegistryType = data.RegType.ToString(),
                    RegistryView = data.RegView,
                    StartupProgramType = data.SaveType,
                });
            }

            return retval;
        }

        /// <summary>
        /// Attempts to read all the programs from file
        /// </summary>
        /// <param name="startups">This will contain all the start up programs from the file</param>
        /// <returns>True if successful, false otherwise</returns>
        internal bool ReadAllFromFile(out List<JStartupProgram> startups)
        {
            bool retval = false;
            // The list is created before the try, so callers get an empty list, never null, even
            // when false is returned.
            startups = new List<JStartupProgram>();

            try
            {
                string json = ReadJsonContents(JsonFilePath);
                // Saved before parsing, so unparseable text becomes the revert target too.
                _lastSavedVersion = json;
                JObject root = JObject.Parse(json);
                // The property names are ignored; only the values are read, in document order.
                if (root == null)
                    return retval;

                foreach (JProperty property in root.Properties())
                {
                    // Each value is turned back into JSON text and then deserialized separately;
                    // null or empty values are skipped.
                    var programJson = property?.Value?.ToString();

                    if (!string.IsNullOrEmpty(programJson))
                        startups.Add(JsonConvert.DeserializeObject<JStartupProgram>(programJson));
                }

                retval = true;
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }

            return retval;
        }

        /// <summary>
        /// Saves all the startup items to file
        /// </summary>
        /// <param name="startups">The startup items to be saved</param>
        /// <returns>True if successful, false otherwise</returns>
        internal bool SaveAll(List<JStartupProgram> startups)
        {
            bool retval = false;

            try
            {
                JsonSerializer ser = new JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.None
                };

                // The StreamWriter truncates the file before anything is written, so a failure
                // part way through leaves a partial file until RevertToMostRecent runs.
                using (StreamWriter writer = new StreamWriter(JsonFilePath))
                {
                    using (JsonTextWriter jwriter = new JsonTextWriter(writer))
                    {
                        jwriter.WriteStartObject();
                        jwriter.WriteRaw(Environment.NewLine);
                        for (int i = 0; i < startups.Count; i++)
                        {
                            // Keys are rebuilt from the index on every save (Lang._0i formatting
                            // i), so they run from zero and are renumbered after each removal.
                            jwriter.WritePropertyName(string.Format(Lang._0i, i));
                            ser.Serialize(jwriter, startups[i]);
                        }
                        jwriter.WriteRaw(Environment.NewLine);
                        jwriter.WriteEndObject();
                    }
                }

                retval = true;
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex, Lang.FailedToSaveStartupItems, JsonFilePath);
                // A revert failure is only logged; the method still returns false.
                RevertToMostRecent();
            }

            return retval;
        }

        /// <summary>
        /// Reverts back to last version that was saved
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        public bool RevertToMostRecent()
        {
            bool retval = false;
            try
            {
                // If no read has happened yet, _lastSavedVersion is null and nothing is written,
                // which leaves the file empty.
                using (StreamWriter writer = new StreamWriter(JsonFilePath))
                {
                    writer.Write(_lastSavedVersion);
                    writer.Flush();
                    writer.Close();
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }
            return retval;
        }

        /// <summary>
        /// Creates an empty json template for the state
        /// </summary>
        /// <param name="filePath">The path to save the file template</param>
        /// <returns>True if successful, false otherwise</returns>
        private bool CreateEmptyTemplate(string filePath)
        {
            bool retval = false;

            try
            {
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    writer.Write(_emptyJsonTemplate);
                    writer.Flush();
                    writer.Close();
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }

            return retval;
        }

        /// <summary>
        /// Gets all the Start up programs that are currently disabled
        /// </summary>
        /// <param name="disabled">Will contain all disabled Start up programs if successful</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool GetAllDisabled(out List<StartupProgramEventArgs> disabled)
        {
            bool retval = false;
            disabled = new List<StartupProgramEventArgs>();
            List<JStartupProgram> programs;
            // Programs are converted even when the read failed; the list is then empty, so the
            // result is an empty list with false returned.
            retval = ReadAllFromFile(out programs);

            foreach (JStartupProgram jp in programs)
            {
                StartupProgramEventArgs newEvent = jp.GetStartupProgramEquivalent();
                newEvent.IsEnabled = false;
                newEvent.IsUpdated = false;

                //also, the icon path needs to be correctly set (json program details dont keep the updated icon path)
                foreach (var data in newEvent.Data)
                {
                    try
                    {
                        // The icon path takes the first data entry whose resolved path exists;
                        // later entries are then skipped.
                        string path = string.Empty;

                        //file, lets combine the output dir with the name
                        if (data.SaveType == StartupProgramType.File)
                            path = Path.Combine(FileOutputDirectory, Path.GetFileName(ExecutableExtensionRemover.GetExecutablePathWithoutArguments(data.Data)));
                        else
                            path = ExecutableExtensionRemover.GetExecutablePathWithoutArguments(data.Data);

                        // Any exception while resolving the path is ignored, and that entry simply
                        // gives no icon.
                        if (File.Exists(path))
                        {
                            newEvent.IconDataPath = path;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                disabled.Add(newEvent);
            }

            return retval;
        }

        /// <summary>
        /// Removes duplicates where the data is identical, but the names for some reason are different
        /// </summary>
        /// <param name="duplicate">The duplicate to look for</param>
        /// <returns></returns>
        public bool RemoveDuplicates(StartupProgramEventArgs duplicate)
        {
            // Every record whose name equals the given name is dropped, unlike Enable, which drops
            // only the first.
            List<JStartupProgram> startups;

            if (!ReadAllFromFile(out startups))
                return false;

            List<JStartupProgram> toSave = startups.Where(p => !p.IsEquivalentOf(duplicate)).ToList();

            return SaveAll(toSave);
        }
    }
}

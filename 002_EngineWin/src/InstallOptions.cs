/*
 * Holds install-time settings that the Loadable base reads from and writes to a file in the
 * application directory, where getLoadPath builds the path and the two custom steps pass the text
 * through unchanged. Most members are plain flags. ShowAnonymousLogin is computed from the saved
 * user details and is kept out of the JSON. ShouldRequestTrial inspects a file beside the program
 * once, records that it did so, and saves the options so the result persists.
 */
using System;
using CyleRia.User;
using System.IO;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Newtonsoft.Json;
using ho;

namespace Engine.Win
{
    public class InstallOptions : Loadable<InstallOptions>
    {
        public const string FRESS_SCAN_STR_CHECK = "Setup";

        public const bool FREE_FIXES = true;

        public bool MaxDetection { get; set; }

        public bool NotifyTestMode { get; set; }

        public bool VerboseLogging { get; set; }

        public bool TesterLogging { get; set; }

        public bool LoginIsInitialView { get; set; }

        public bool AnonymousLogin { get; set; } = false;

        [JsonIgnore]
        public bool ShowAnonymousLogin
        {
            get
            {
                if (Loadable<Details>.Instance.IsAutoSignupEmailAddress)
                {
                    return true;
                }
                else if (Loadable<Details>.Instance.EmailAddress.IsNullOrEmpty() && AnonymousLogin)
                {
                    return true;
                }

                return false;
            }
        }

        [JsonProperty("tOption")]
        public TrialOption TrialOptions { get; set; } = new TrialOption();

        public bool DelayStartupGui { get; set; } = false;

        [JsonProperty("defaultWebshieldEnable")]
        public bool DefaultWebshieldEnable { get; set; } = true;
        
        /// <summary>
        /// Private but serialized, so once set it survives a reload and later calls skip the source
        /// check.
        /// </summary>
        [JsonProperty("checkedSourceName")]
        private bool _checkedSourceName = false;

        public bool ShowDefUpdContext { get; set; }

        /// <summary>
        /// Starts true and is cleared only by a matching source name; it is saved with the options,
        /// so the decision sticks.
        /// </summary>
        [JsonProperty("requestTrial")]
        private bool _requestTrial = true;
        [JsonProperty("requestTrialLength")]
        public int RequestTrialLength { get; set; } = 7;

        public bool ShouldRequestTrial()
        {
            //can change depending on the download source
            if (!_checkedSourceName)
            {
                string selfNamePath = Path.Combine(AppInfo.AppDirectory, Strings.PATH_TO_ME);
                try
                {
                    if (File.Exists(selfNamePath))
                    {
                        string contents = File.ReadAllText(selfNamePath).Trim();
                        // Only the file-name part of the path read from the file is compared, with
                        // both sides lowercased, and any substring match turns the trial request
                        // off.
                        if (Path.GetFileName(contents).ToLowerInvariant().Contains(Strings.FRESS_STRING_SEARCH.ToLowerInvariant()))
                        {
                            _requestTrial = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(Strings.TRIAL_SOURCE_CHECK_ERROR, ex, Strings.LINE_INFO_FILE_NAME);
                }
                finally
                {
                    // Set in finally, so a failed read still counts as checked and leaves
                    // _requestTrial at its current value for good.
                    _checkedSourceName = true;
                    try
                    {
                        // A save refused for access rights is ignored, leaving the flag set only
                        // in memory; other save errors propagate to the caller.
                        Save(Strings.LINE_INFO_FILE_NAME);
                    }
                    catch (UnauthorizedAccessException)
                    { }
                }
            }

            return _requestTrial;
        }

        [JsonProperty("OEM")]
        public bool OEM { get; set; } = false;

        public static string FileName { get; } = Strings.INSTALL_OPTIONS;

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.AppDirectory, FileName);
        }
    }

    public class TrialOption
    {
        public bool NoDelay { get; set; }
        public bool NoAutoDelay { get; set; }
        public bool DisableAutoTrialUpgrade { get; set; }
    }
}

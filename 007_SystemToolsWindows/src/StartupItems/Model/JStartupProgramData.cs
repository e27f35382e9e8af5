namespace SystemToolsWindows.StartupItems.Model
{
    using Newtonsoft.Json;
    using SystemToolsWindows.StartupItems.Type;
    using System;
    using Utilizr.Globalization;
    using Utilizr.Windows;

    /// <summary>
    /// Json serialize friendly piece of data on the startup program
    /// </summary>
    [Serializable]
    public class JStartupProgramData
    {
        /// <summary>
        /// The data that the startup program points to (could be a command, or a path to an executable
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        /// <summary>
        /// The original location of the startup program (provides registry directory or directory the executable was in)
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        /// <summary>
        /// The startup program type (based on source)
        /// </summary>
        [JsonProperty(PropertyName = "startupType")]
        public StartupProgramType StartupProgramType { get; set; }

        /// <summary>
        /// Gets or sets the type of the registry
        /// </summary>
        [JsonProperty(PropertyName = "registryType")]
        public string RegistryType { get; set; }

        /// <summary>
        /// Gets or sets the view of the registry
        /// </summary>
        [JsonProperty(PropertyName = "registryView")]
        public RegistryViewType RegistryView { get; set; }

        /// <summary>
        /// Gets the start up program data equivalent of this
        /// </summary>
        /// <returns></returns>
        public StartupProgramData GetStartupProgramDataEquivalent()
        {
            return new StartupProgramData
            {
                Data = Data,
                Location = Location,
                SaveType = StartupProgramType,
                RegType = RegistryHelper.GetRegistryValueKind(RegistryType),
                RegView = RegistryView,
            };
        }

        /// <summary>
        /// RegistryView is left out of the equality check, so entries that differ only in view
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var appItem = obj as JStartupProgramData;

            if (appItem == null)
                return false;

            return Data == appItem.Data &&
                Location == appItem.Location &&
                StartupProgramType == appItem.StartupProgramType &&
                RegistryType == appItem.RegistryType;
        }

        public override int GetHashCode()
        {
            // The hash comes from the formatted string, so it depends on the Lang format including
            // the compared fields; RegistryView is not among them.
            return ToString().GetHashCode();
        }

        public override string ToString() => string.Format(Lang.JStartupProgramData_JStartupProgramData_ToString,
            this.Data,
            this.Location,
            this.StartupProgramType,
            this.RegistryType);
    }
}

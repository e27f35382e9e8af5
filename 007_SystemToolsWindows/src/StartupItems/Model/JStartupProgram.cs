namespace SystemToolsWindows.StartupItems.Model
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Json serialize friendly details on the newly written Json document. Directly correlates to the startup program
    /// </summary>
    [Serializable]
    public class JStartupProgram
    {
        /// <summary>
        /// Can use this to compensate for progressive updates, i.e. new currently not availble properties on old builds
        /// (where if we added it it would have been ignored, but we want the build to know there's important data it's ignoring)
        /// </summary>
        [JsonProperty(PropertyName = "jev")]
        public int Jev { get; set; } = 3;

        /// <summary>
        /// Defines the name of the start up program (usually its publisher)
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Contains the publisher name if it exists
        /// </summary>
        [JsonProperty(PropertyName = "publisher")]
        public string Publisher { get; set; }

        /// <summary>
        /// The data (details) of the startup program
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public List<JStartupProgramData> Data { get; set; }

        /// <summary>
        /// Determines if a potential equivalent matches this
        /// </summary>
        /// <param name="potentialEquivalent"></param>
        /// <returns></returns>
        public bool IsEquivalentOf(StartupProgramEventArgs potentialEquivalent)
        {
            // Names are compared with ordinal, case-sensitive equality. This throws if Name is
            // null.
            return Name.Equals(potentialEquivalent.Name);
        }

        /// <summary>
        /// Gets the start up program event args equivalent of this
        /// </summary>
        /// <returns>The StartupProgramEventArgs equivalent</returns>
        public StartupProgramEventArgs GetStartupProgramEquivalent()
        {
            StartupProgramEventArgs eventArgs = new StartupProgramEventArgs
            {
                Name = Name,
                IsEnabled = false,
                IsUpdated = false,
                Publisher = Publisher,
                Data = new List<StartupProgramData>(),
            };

            // This throws if Data is null, for example for a record saved without a "data" array.
            foreach (var data in Data)
            {
                StartupProgramData newData = data.GetStartupProgramDataEquivalent();
                eventArgs.Data.Add(newData);
                // Overwritten on each pass, so the tooltip ends up as the last entry's Data.
                eventArgs.TooltipString = data.Data;
            }

            return eventArgs;
        }
    }
}

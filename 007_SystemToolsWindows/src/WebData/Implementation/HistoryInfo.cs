/*
 * Turns "url,count" strings from a browser's history table into HistoryInfo objects, logging and
 * skipping any entry that can't be split or parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Utilizr;

namespace SystemToolsWindows.WebData.Implementation
{
    [DebuggerDisplay("Url={" + nameof(Url) + "}, " + nameof(VisitCount) + "={" + nameof(VisitCount) + "}")]
    public class HistoryInfo
    {
        public string Url { get; set; }

        public int? VisitCount { get; set; }

        internal static List<HistoryInfo> FromSqlString(List<string> entries)
        {
            var historyInfos = new List<HistoryInfo>();
            foreach (var entry in entries)
            {
                try
                {
                    int commaIndex = entry.LastIndexOf(',');
                    historyInfos.Add(new HistoryInfo
                    {
                        Url = entry.Substring(0, commaIndex),
                        VisitCount = Convert.ToInt32(entry.Substring(commaIndex + 1, entry.Length - commaIndex - 1))
                    });
                }
                catch (Exception e)
                {
                    Utilizr.Logging.Log.Exception(e, "Can't get history search from browser!");
                }
            }

            return historyInfos;
        }
    }
}

/*
 * Holds two lists of name fragments and tests strings against them without regard to case.
 * ExcludedAllStrings joins both lists, with the brand entries first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Win
{
	public static class TuneUpExclusions
	{
		static List<string> _excludedAllStrings;
		public static List<string> ExcludedAllStrings
		{
			get
			{
				// Built once on first read, and the same list object is returned after that, so
				// changes made by callers persist.
				if (_excludedAllStrings == null)
				{
					_excludedAllStrings = new List<string>();
					_excludedAllStrings.AddRange(ExcludedBrandStrings);
					_excludedAllStrings.AddRange(ExcludedAvStrings);
				}
				return _excludedAllStrings;
			}
		}

		public static bool ContainsExcludedBrandName(string str)
		{
			// Both sides are lower-cased, so entries that differ only in case match the same
			// input; str must not be null.
			return ExcludedBrandStrings.Any(i => str.ToLowerInvariant().Contains(i.ToLowerInvariant()));
		}

		public static bool ContainsExcludedAvName(string str)
		{
			return ExcludedAvStrings.Any(i => str.ToLowerInvariant().Contains(i.ToLowerInvariant()));
		}

		public static string[] ExcludedBrandStrings { get; } = new[]
		{
			"SecureLine",
			"AntiTrack",
			"HideMyAss",
		};
		public static string[] ExcludedAvStrings { get; } = new[]
		{
			"Hotspot Shield",
			"Hotspot Shield",
			"Hide.me VPN",
			"hide.me VPN",
			"Hide.me",
			"hide.me",
			"NordVPN",
			"Ghostery",
			"HideMyAss!",
			"Avast SecureLine",
			"Block Dvertizr",
			"VPN Morebrowser",
		};
	}
}

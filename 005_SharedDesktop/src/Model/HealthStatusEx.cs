/*
 * Extension methods that return the greatest HealthStatus in a set, or NoResults when there is
 * nothing to compare.
 */
using System.Collections.Generic;
using System.Linq;

namespace SharedDesktop.Model
{
	public static class HealthStatusEx
	{
		public static HealthStatus Highest(this IEnumerable<HealthStatus> statuses)
		{
			// Copies the sequence to an array so that an empty sequence also falls through to
			// NoResults.
			return statuses.ToArray().Highest();
		}

		public static HealthStatus Highest(this HealthStatus[] statuses)
		{
			if(statuses == null || statuses.Length == 0)
				return HealthStatus.NoResults;
			else
				return statuses.Max();
		}
	}
}

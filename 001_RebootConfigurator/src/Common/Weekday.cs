/*
 * Pairs one day of the week with whether it is ticked.
 */
namespace RebootConfigurator.Common
{
	using System;

	public class Weekday
	{
		public DayOfWeek Day { get; set; }
		public bool IsSelected { get; set; }
	}
}

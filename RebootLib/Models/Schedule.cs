namespace RebootLib.Models
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// When the scheduled task runs the check: weekly, on these days, at StartTime.
	/// </summary>
	public class Schedule
	{
		public List<DayOfWeek> Weekdays { get; set; } = new List<DayOfWeek>();

		/// <summary>
		/// Time of day as "HH:mm", the form schtasks.exe takes.
		/// </summary>
		public string StartTime { get; set; }
	}
}

namespace RebootLib.Models
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Everything the settings file holds.
	/// </summary>
	public class FullSettings
	{
		/// <summary>
		/// For XmlSerializer, which appends to lists: they start empty.
		/// </summary>
		public FullSettings()
		{
		}

		/// <summary>
		/// Fills the defaults when useDefaults is true.
		/// </summary>
		public FullSettings(bool useDefaults)
		{
			if (!useDefaults)
				return;

			this.MaxCountDown = "7:00";
			this.FinalCountdown = 15;
			this.ToastInterval = 5;
			this.WndHeight = 350;
			this.WndWidth = 525;
			this.FrameColor = "SteelBlue";
			this.Schedule.StartTime = "12:00";
			this.Schedule.Weekdays.AddRange(
			                                new[]
			                                {
				                                DayOfWeek.Monday,
				                                DayOfWeek.Tuesday,
				                                DayOfWeek.Wednesday,
				                                DayOfWeek.Thursday,
				                                DayOfWeek.Friday
			                                });
			this.Checks = new Checks
			              {
				              ComponentBasedServicing = true,
				              WindowsUpdate = true,
				              PendingFileRenameOperations = true,
				              ConfigMgrClient = true
			              };
			this.Languages.Add(
			                   new LanguageText
			                   {
				                   Id = "en-US",
				                   MinimizeButtonText = "Minimize",
				                   RestartButtonText = "Restart now",
				                   CountDownText = "Automatic restart in:",
				                   ToastTextLine1 = "A restart is required",
				                   ToastTextLine2 = "Your computer restarts in %TIMELEFT%.",
				                   TrayIconText = "Restart in %TIMELEFT%",
				                   FinalText = "Your computer restarts now."
			                   });
		}

		/// <summary>
		/// Countdown of the user window as "h:m".
		/// </summary>
		public string MaxCountDown { get; set; }

		/// <summary>
		/// Seconds that shutdown.exe waits after the countdown.
		/// </summary>
		public int FinalCountdown { get; set; }

		/// <summary>
		/// Minutes between two balloon reminders.
		/// </summary>
		public int ToastInterval { get; set; }

		public int WndHeight { get; set; }
		public int WndWidth { get; set; }
		public bool UseSoftwareCenterBranding { get; set; }

		/// <summary>
		/// A colour name or "#AARRGGBB".
		/// </summary>
		public string FrameColor { get; set; }

		public Schedule Schedule { get; set; } = new Schedule();
		public Checks Checks { get; set; } = new Checks();
		public List<LanguageText> Languages { get; set; } = new List<LanguageText>();
	}
}

namespace RebootLib.Models
{
	/// <summary>
	/// The texts of the user window in one language; %TIMELEFT% in the tray and balloon texts is
	/// replaced by the time left.
	/// </summary>
	public class LanguageText
	{
		/// <summary>
		/// Culture name, such as "en-US"; never null, as callers compare it with Equals.
		/// </summary>
		public string Id { get; set; } = string.Empty;
		public string MinimizeButtonText { get; set; } = string.Empty;
		public string RestartButtonText { get; set; } = string.Empty;
		public string CountDownText { get; set; } = string.Empty;
		public string ToastTextLine1 { get; set; } = string.Empty;
		public string ToastTextLine2 { get; set; } = string.Empty;
		public string TrayIconText { get; set; } = string.Empty;
		/// <summary>
		/// The comment that shutdown.exe shows for the final countdown.
		/// </summary>
		public string FinalText { get; set; } = string.Empty;
	}
}

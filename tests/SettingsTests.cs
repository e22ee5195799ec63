/*
 * Checks that the default settings survive an XmlSerializer round trip through a file, written as
 * the configurator saves it and read back as the watcher loads it.
 */
namespace RebootTests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using RebootLib.Models;
	using Xunit;

	public class SettingsTests
	{
		[Fact]
		public void DefaultSettingsSurviveSaveAndLoad()
		{
			// The configurator's Default then Save, and the watcher's load.
			var path = Path.GetTempFileName();
			try
			{
				// append false overwrites the empty file that GetTempFileName created.
				SettingsUtils.WriteToXmlFile(path, new FullSettings(true), false);
				var loaded = SettingsUtils.ReadFromXmlFile<FullSettings>(path);

				Assert.Equal("7:00", loaded.MaxCountDown);
				Assert.Equal(15, loaded.FinalCountdown);
				Assert.Equal(5, loaded.ToastInterval);
				Assert.Equal(350, loaded.WndHeight);
				Assert.Equal(525, loaded.WndWidth);
				// The defaults never set branding, so it must come back false.
				Assert.False(loaded.UseSoftwareCenterBranding);
				Assert.Equal("SteelBlue", loaded.FrameColor);
				Assert.Equal("12:00", loaded.Schedule.StartTime);
				// Five days, not ten: the loaded object's list starts empty before the serializer
				// appends to it.
				Assert.Equal<DayOfWeek>(
				             new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday },
				             loaded.Schedule.Weekdays);
				Assert.True(loaded.Checks.ComponentBasedServicing && loaded.Checks.WindowsUpdate
				            && loaded.Checks.PendingFileRenameOperations && loaded.Checks.ConfigMgrClient);
				// Exactly one language must come back.
				var language = Assert.Single(loaded.Languages);
				Assert.Equal("en-US", language.Id);
				Assert.Equal("Restart in %TIMELEFT%", language.TrayIconText);
				Assert.Equal("Your computer restarts in %TIMELEFT%.", language.ToastTextLine2);
				Assert.Equal("Your computer restarts now.", language.FinalText);
			}
			finally
			{
				// Runs even when an assertion fails, so no temp file is left behind.
				File.Delete(path);
			}
		}
	}
}

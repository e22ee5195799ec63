/*
 * Exercises RebootChecker and Utils against the registry API and a stub schtasks.exe. Each test
 * creates the keys, values or PATH entry it needs, asserts what the code reports, and removes its
 * changes in a finally.
 */
namespace RebootTests
{
	using System;
	using System.IO;
	using Microsoft.Win32;
	using RebootLib.Models;
	using RebootWatcher.Common;
	using Xunit;

	/// <summary>
	/// Under Mono, Mono's own registry stands in for Windows'; every key a test sets is removed.
	/// </summary>
	public class WatcherTests
	{
		private const string CbsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
		private const string SessionManagerKey = @"SYSTEM\CurrentControlSet\Control\Session Manager";

		/// <summary>
		/// Each access opens a fresh 64-bit HKLM, the same view the code under test reads.
		/// </summary>
		private static RegistryKey Hklm => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

		[Fact]
		public void RebootRequiredFindsPendingRestartOnlyThroughEnabledChecks()
		{
			var checker = new RebootChecker();
			// ConfigMgrClient stays false, so no WMI query runs and only registry state decides.
			var registryChecks = new Checks { ComponentBasedServicing = true, WindowsUpdate = true, PendingFileRenameOperations = true };
			// false: no exception when the key is already absent, so the test starts from a known
			// state.
			Hklm.DeleteSubKeyTree(CbsKey, false);
			Assert.False(checker.RebootRequired(registryChecks).AnyTrue);

			// Only the key's existence matters, so it is created and closed at once.
			Hklm.CreateSubKey(CbsKey).Dispose();
			using (var sessionManager = Hklm.CreateSubKey(SessionManagerKey))
			{
				// Two entries, one of them empty, give a string array of length 2, enough for the
				// rename check.
				sessionManager.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\old.dll", string.Empty }, RegistryValueKind.MultiString);
			}
			try
			{
				var found = checker.RebootRequired(registryChecks);
				Assert.True(found.ComponentBasedServicing && found.PendingFileRenameOperations && found.AnyTrue);
				// Enabled, but its key was never created.
				Assert.False(found.WindowsUpdate);
				// The CBS key and rename value are still present, yet with only WindowsUpdate
				// enabled nothing is found.
				Assert.False(checker.RebootRequired(new Checks { WindowsUpdate = true }).AnyTrue);
			}
			finally
			{
				Hklm.DeleteSubKeyTree(CbsKey, false);
				using (var sessionManager = Hklm.OpenSubKey(SessionManagerKey, true))
				{
					// false: a missing value is not an error during cleanup.
					sessionManager.DeleteValue("PendingFileRenameOperations", false);
				}
			}
		}

		[Fact]
		public void IsProtectedPCFollowsTheDword()
		{
			try
			{
				// Relies on the key being absent when the test starts.
				Assert.False(Utils.IsProtectedPC());
				using (var key = Hklm.CreateSubKey(@"SOFTWARE\RebootWatcher"))
				{
					// A DWORD of 0 counts as unprotected; only a nonzero value marks the PC.
					key.SetValue("ProtectedPC", 0, RegistryValueKind.DWord);
					Assert.False(Utils.IsProtectedPC());
					key.SetValue("ProtectedPC", 1, RegistryValueKind.DWord);
					Assert.True(Utils.IsProtectedPC());
				}
			}
			finally
			{
				Hklm.DeleteSubKeyTree(@"SOFTWARE\RebootWatcher", false);
			}
		}

		[Fact]
		public void CreateScheduledTaskHandsSchtasksTheDaysAndTime()
		{
			// stubs/schtasks.exe records its arguments; it is put first on PATH.
			var root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the output folder to the first ancestor that holds stubs.
			while (!Directory.Exists(Path.Combine(root, "stubs")))
				root = Path.GetDirectoryName(root);
			var argsFile = Path.GetTempFileName();
			var path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs") + Path.PathSeparator + path);
			// The child process inherits this variable, which names the file the stub writes to.
			Environment.SetEnvironmentVariable("SCHTASKS_ARGS", argsFile);
			try
			{
				var schedule = new Schedule { Weekdays = { DayOfWeek.Tuesday, DayOfWeek.Friday }, StartTime = "18:30" };
				Utils.CreateScheduledTask("/opt/RebootWatcher/RebootWatcher.exe", schedule);

				var args = File.ReadAllLines(argsFile);
				// Tuesday and Friday become TUE and FRI joined by a comma; each value is read as
				// the entry right after its switch.
				Assert.Equal("TUE,FRI", args[Array.IndexOf(args, "/D") + 1]);
				Assert.Equal("18:30", args[Array.IndexOf(args, "/ST") + 1]);
				Assert.Equal("WEEKLY", args[Array.IndexOf(args, "/SC") + 1]);
				Assert.Equal("SYSTEM", args[Array.IndexOf(args, "/RU") + 1]);
				Assert.Contains("/F", args);
			}
			finally
			{
				// Restores PATH so later code resolves programs as before.
				Environment.SetEnvironmentVariable("PATH", path);
				File.Delete(argsFile);
			}
		}
	}
}

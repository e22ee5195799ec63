using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using RebootLib.Models;
using RebootWatcher.Common;
using RebootWatcher.Natives;

namespace RebootWatcher
{
    /// <summary>
    ///     Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Passing this GUID on the command line makes a second launch open the user window instead
        /// of running the check-and-restart flow.
        /// </summary>
        private readonly string _startGuid = "{447FBA73-790E-428F-9AE3-3900B116A30E}";
        /// <summary>
        /// Passing this GUID only registers the scheduled task and exits, without checking whether
        /// a restart is required.
        /// </summary>
        private readonly string _initGuid = "{A623AB02-D78F-4847-A548-13915B63E8DF}";
        private readonly string _path = AppDomain.CurrentDomain.BaseDirectory;
        private string _self = string.Empty;
        private string _configfile = string.Empty;

        protected override void OnStartup(StartupEventArgs e)
        {
            _self = Path.Combine(_path, "RebootWatcher.exe");
            _configfile = Path.Combine(_path, "Settings", "RebootWatcher.xml");

            // Without the settings file there is nothing to check against, so the process ends
            // with exit code 0 before anything else runs.
            if (File.Exists(_configfile))
            {
                Globals.Settings = SettingsUtils.ReadFromXmlFile<FullSettings>(_configfile);
                Globals.Log.Information("Loaded Settings.");
            }
            else
            {
                Globals.Log.Error("OnStartup", "Failed to load Settings, exiting.");
                Environment.Exit(0);
            }
            // "DEBUG" is compared case-insensitively and skips the checks, so the window can be
            // tested without a pending restart. Only the arguments are searched, as the full
            // command line holds the exe's path, which may contain "debug".
            if (!Environment.CommandLine.Contains(_startGuid) && 
                !string.Join(" ", e.Args).ToUpper().Contains("DEBUG"))
            {
                if (Environment.CommandLine.Contains(_initGuid))
                {
                    Utils.CreateScheduledTask(_self, Globals.Settings.Schedule);
                    Environment.Exit(0);
                }
                try
                {
                    var rbc = new RebootChecker();
                    if (!rbc.RebootRequired(Globals.Settings.Checks).AnyTrue)
                    {
                        Globals.Log.Information("Result of reboot validation: The computer does not require a restart at this time.");
                        Environment.Exit(0);
                    }
                    // A restart with nobody logged on interrupts no one, so it happens at once
                    // with no countdown.
                    if (!NativeMethods.IsUserLoggedOn())
                    {
                        Globals.Log.Information("Result of reboot validation: The computer requires a restart and no user is logged on.");
                        RestartComputer(0);
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    Globals.Log.Error("OnStartup", ex.Message);
                    Environment.Exit(0);
                }
                Globals.Log.Information("Launching user instance.");

                // The task is re-created before the user instance is launched, so the schedule
                // also exists on machines that never ran the init GUID.
                Utils.CreateScheduledTask(_self, Globals.Settings.Schedule);
                // This call returns only when the user instance ends, and its exit code decides
                // whether the computer is restarted.
                var exitCode = NativeMethods.Run(_self, _startGuid, true);
                Globals.Log.Information("User instance returned exit code: '" + exitCode + "'");
                // 100 is set by the window when the user agrees or the countdown ends, and 0
                // replaces it when Windows itself is shutting down. 1 comes from the window when
                // no language is configured, and 1073807364 (0x40010004) is the code of a process
                // that Windows ends during shutdown. Only 100 gets the final countdown, and the
                // other two restart the computer immediately.
                if (exitCode == 100 || exitCode == 1 || exitCode == 1073807364)
                {
                    Globals.Log.Information("User instance returned, restarting computer.");
                    RestartComputer(exitCode == 1 || exitCode == 1073807364 ? 0 : Globals.Settings.FinalCountdown);
                }
                else
                {
                    Globals.Log.Warning("User instance did not return '100' (user reboot), skipping force reboot.");
                }
                Globals.Log.Information("Closing application (SYSTEM).");
                Environment.Exit(0);
            }
            new MainWindow { ShowActivated = true }.Show();
        }

        /// <summary>
        /// The comment shown by shutdown.exe is only passed when delay is above 0. With a delay of
        /// 0 the command is "-r -f -t 0".
        /// </summary>
        private void RestartComputer(int delay = 15)
        {
            try
            {
                Globals.Log.Information("Restarting computer.");
                var id = Thread.CurrentThread.CurrentUICulture.Name;
                // Falls back to the first configured language when none matches the UI culture,
                // and throws, caught below, if the list is empty.
                var line = Globals.Settings.Languages.Where(x => x.Id.Equals(id)).FirstOrDefault() ?? Globals.Settings.Languages.First();
                // Double quotes are replaced because the text sits inside the quoted -c argument
                // and would otherwise end it early.
                var text = (line.FinalText ?? string.Empty).Replace("\"", "'");
                var arg = delay > 0 ? ( "-r -f -t " + delay + " -c \"" + text + "\"" ) : "-r -f -t 0";
                new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        FileName = "shutdown.exe",
                        Arguments = arg
                    }
                }.Start();
            }
            catch (Exception ex)
            {
                Globals.Log.Error("RestartComputer", ex.Message);
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using RebootLib.Models;

namespace RebootWatcher.Common
{
    public static class Utils
    {
        /// <summary>
        /// Creates, or replaces, the weekly task "RebootWatcher" that runs the exe as SYSTEM on the
        /// schedule's days at its start time.
        /// </summary>
        public static void CreateScheduledTask(string exePath, Schedule schedule)
        {
            try
            {
                // schtasks.exe takes the days as MON,TUE,...: the first three letters of the name.
                var days = string.Join(",", schedule.Weekdays.Select(x => x.ToString().Substring(0, 3).ToUpperInvariant()));
                var arg = "/Create /F /TN RebootWatcher /TR \"\\\"" + exePath + "\\\"\" /SC WEEKLY /D " + days +
                          " /ST " + schedule.StartTime + " /RU SYSTEM /RL HIGHEST";
                using (var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = "schtasks.exe",
                        Arguments = arg
                    }
                })
                {
                    process.Start();
                    process.WaitForExit();
                    Globals.Log.Information("schtasks.exe returned exit code: '" + process.ExitCode + "'");
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CreateScheduledTask", ex.Message);
            }
        }

        /// <summary>
        /// A protected PC has a DWORD ProtectedPC other than 0 in HKLM\SOFTWARE\RebootWatcher.
        /// </summary>
        public static bool IsProtectedPC()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hklm.OpenSubKey(@"SOFTWARE\RebootWatcher"))
            {
                return key?.GetValue("ProtectedPC") is int value && value != 0;
            }
        }

        /// <summary>
        /// Turns base64 image data, such as the Software Center logo, into an image.
        /// </summary>
        public static BitmapImage ToBitmapImage(string base64)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }
    }
}

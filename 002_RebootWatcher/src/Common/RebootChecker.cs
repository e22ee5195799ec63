/*
 * Decides whether Windows has a restart pending by combining up to four independent checks: three
 * registry probes against the 64-bit HKLM view and a query to the ConfigMgr client over WMI. The
 * caller passes a Checks of enabled flags and gets back a Checks of findings, so a result flag can
 * be true only where its check was enabled.
 */
using System;
using System.Management;
using Microsoft.Win32;
using RebootLib.Models;

namespace RebootWatcher.Common
{
    public class RebootChecker
    {
        /// <summary>
        /// Runs each check enabled in checks and returns which of them found a pending restart.
        /// </summary>
        public Checks RebootRequired(Checks checks)
        {
            // The 64-bit view makes a 32-bit process read the real keys rather than their
            // WOW6432Node copies.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Each flag is built as enabled && probe, so a disabled check short-circuits and
                // never touches the registry or WMI.
                return new Checks
                {
                    ComponentBasedServicing = checks.ComponentBasedServicing &&
                        KeyExists(hklm, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"),
                    WindowsUpdate = checks.WindowsUpdate &&
                        KeyExists(hklm, @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"),
                    PendingFileRenameOperations = checks.PendingFileRenameOperations && HasPendingFileRenames(hklm),
                    ConfigMgrClient = checks.ConfigMgrClient && IsCcmRebootPending()
                };
            }
        }

        private static bool KeyExists(RegistryKey hklm, string path)
        {
            using (var key = hklm.OpenSubKey(path))
            {
                // The key's presence alone signals the restart; none of its values is read.
                return key != null;
            }
        }

        private static bool HasPendingFileRenames(RegistryKey hklm)
        {
            using (var key = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                // A missing key gives null, which fails the pattern; the value must be a
                // multi-string with at least one entry, so ["\??\C:\old.dll", ""] counts.
                return key?.GetValue("PendingFileRenameOperations") is string[] operations && operations.Length > 0;
            }
        }

        /// <summary>
        /// Asks the ConfigMgr client; false where there is no client.
        /// </summary>
        private static bool IsCcmRebootPending()
        {
            try
            {
                using (var utilities = new ManagementClass(@"root\ccm\ClientSDK", "CCM_ClientUtilities", null))
                {
                    var result = utilities.InvokeMethod("DetermineIfRebootPending", null, null);
                    // Either flag is enough; a missing or null property makes the cast throw,
                    // which the catch turns into false.
                    return (bool)result["RebootPending"] || (bool)result["IsHardRebootPending"];
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Warning("ConfigMgr client check skipped: " + ex.Message);
                return false;
            }
        }
    }
}

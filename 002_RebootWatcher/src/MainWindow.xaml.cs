/*
 * Shows a restart countdown window with a tray icon, and its exit code is the result that the
 * starting process reads. The constructor applies size, branding and the tray icon, then queues
 * CustomLoad. CustomLoad picks the language texts, parses MaxCountDown and loads the matching RTF.
 * It then starts a one-second timer whose Timer_Tick updates the countdown, tooltip and balloons,
 * and switches to a final state in the last two minutes. The window can only close through
 * BtRestart_Click, either by the user or when the time runs out, because Window_Closing cancels
 * every other close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using RebootWatcher.Properties;
using System.Drawing;
using System.ComponentModel;
using System.Media;
using System.Windows.Forms;
using Microsoft.Win32;
using RebootLib.Models;
using RebootWatcher.Ccm;
using RebootWatcher.Common;
using RebootWatcher.Natives;
using MessageBox = System.Windows.Forms.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace RebootWatcher
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly string _path = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The countdown is measured from construction time by the system clock, so changing the
        /// clock shifts the time left.
        /// </summary>
        private readonly DateTime _startTime = DateTime.Now;
        private bool _isExit = false;
        /// <summary>
        /// Fallback of 7 hours, kept when MaxCountDown cannot be parsed in CustomLoad.
        /// </summary>
        private TimeSpan _timeAllowed = new TimeSpan(7, 0, 0);
        private DispatcherTimer _timer = new DispatcherTimer();
        private string _toastLine1Text = string.Empty;
        private string _toastLine2Text = string.Empty;
        private string _notifyIconText = string.Empty;
        /// <summary>
        /// Counted in timer ticks of one second, so the constructor turns ToastInterval into
        /// seconds, for example 15 into 900.
        /// </summary>
        private int _toastIntervall = 60;
        /// <summary>
        /// Starts at 1 so that with 900 the first balloon appears on the 900th tick.
        /// </summary>
        private int _toastIntervallCounter = 1;

        private NotifyIcon _notifyIcon;

        private string _displayTime = string.Empty;
        private bool _finalState = false;

        public MainWindow()
        {
            InitializeComponent();
            // Set first so that an ordinary exit reports 100 unless SessionEnding changes it to 0.
            Environment.ExitCode = 100;
            // Static system event; the handler only changes the exit code and does not stop the
            // session from ending.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            Height = Globals.Settings.WndHeight;
            Width = Globals.Settings.WndWidth;
            _toastIntervall = Globals.Settings.ToastInterval * 60;
            if (Globals.Settings.UseSoftwareCenterBranding)
            {
                var ui = CcmUtils.GetClientUI();
                if (ui != null)
                {
                    StdTitle.Visibility = Visibility.Collapsed;
                    ScTitle.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(ui.Color))
                    {
                        ScTitle.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(ui.Color);
                    }
                    if (!string.IsNullOrEmpty(ui.Logo))
                    {
                        Orglogo.Source = Utils.ToBitmapImage(ui.Logo);
                    }
                    if (!string.IsNullOrEmpty(ui.Orgname))
                    {
                        OrgName.Text = ui.Orgname;
                    }
                    rtfBox.Margin = new Thickness(5, 40, 5, 5);
                }
            }
            else
            {
                FrameGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(Globals.Settings.FrameColor);
            }
            // The tray icon comes from the embedded product.ico resource.
            var ms = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/RebootWatcher;component/Images/product.ico")).Stream;
            var ic = new Icon(ms);
            _notifyIcon = new NotifyIcon
            {
                ContextMenuStrip = new ContextMenuStrip(), Icon = ic, Visible = true
            };
            _notifyIcon.Click += NotifyIcon_Click;
            _notifyIcon.Text = @"RebootWatcher";
            _notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;

            // Deferred to Loaded priority so CustomLoad runs after the window's elements have been
            // loaded.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                CustomLoad();
            }));
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Windows is either shutting down, restarting or user is logging off
            if (e.Reason == SessionEndReasons.SystemShutdown)
            {
                // Only a system shutdown sets 0; a logoff leaves the code at 100.
                Environment.ExitCode = 0;
            }
        }

        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            // Setting Topmost on and then off brings the window to the front without keeping it
            // above other windows, except in the final state, where it has to stay on top.
            Topmost = true;
            Show();
            if (!_finalState)
            {
                Topmost = false;
            }
        }

        private void CustomLoad()
        {
            var id = Thread.CurrentThread.CurrentUICulture.Name;
            LanguageText currentLanguage = null;
            if (Globals.Settings.Languages.Count() < 1)
            {
                Globals.Log.Error("CustomLoad", "No language settings available, exiting.");
                // Exit code 1 signals that no language is configured.
                Environment.Exit(1);
            }
            else if (Globals.Settings.Languages.Where(x => x.Id.Equals(id)).Any())
            {
                currentLanguage = Globals.Settings.Languages.Where(x => x.Id.Equals(id)).First();
            }
            else
            {
                // The id is replaced too, so the RTF file of the fallback language is loaded.
                currentLanguage = Globals.Settings.Languages.First();
                id = currentLanguage.Id;
            }
            try
            {
                BtMinimize.Content = currentLanguage.MinimizeButtonText;
                BtRestart.Content = currentLanguage.RestartButtonText;
                LbCountDownText.Content = currentLanguage.CountDownText;
                _toastLine1Text = currentLanguage.ToastTextLine1;
                _toastLine2Text = currentLanguage.ToastTextLine2;
                _notifyIconText = currentLanguage.TrayIconText;
                // Expects "H:MM", e.g. "7:30" gives 7 h 30 min; a value without a colon is used
                // for both parts, so "5" gives 5 h 5 min.
                var arr = Globals.Settings.MaxCountDown.Split(':');
                var h = Convert.ToInt32(arr.First());
                var m = Convert.ToInt32(arr.Last());
                _timeAllowed = new TimeSpan(h, m, 0);
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CustomLoad - 1", ex.Message);
            }
            // For example "Settings\de-DE.rtf"; if it is missing, the box keeps its XAML content.
            var fp = Path.Combine(_path, "Settings", id + ".rtf");
            try
            {
                if (File.Exists(fp))
                {
                    using (var fs = new FileStream(fp, FileMode.Open, FileAccess.Read))
                    {
                        var tr = new TextRange(rtfBox.Document.ContentStart, rtfBox.Document.ContentEnd);
                        tr.Load(fs, System.Windows.DataFormats.Rtf);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CustomLoad - 2", ex.Message);
            }

            _timer.Interval = new TimeSpan(0, 0, 0, 1);
            _timer.Tick += Timer_Tick;
            _timer.IsEnabled = true;
            _timer.Start();
            Topmost = false;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            var elapsed = DateTime.Now - _startTime;
            var timeLeft = _timeAllowed - elapsed;
            // Ends one second early, so the display never shows 00:00:00 before closing.
            if (timeLeft.TotalSeconds <= 1)
            {
                _timer.Stop();
                // On a protected PC the timer stays stopped and only the labels are cleared, so no
                // automatic restart happens.
                if (!Utils.IsProtectedPC())
                {
                    // Routes through the same path as the button so _isExit is set before Close.
                    BtRestart_Click(this, null);
                }
                else
                {
                    LbCountDownText.Content = string.Empty;
                    LbCountDownTime.Content = string.Empty;
                }
            }
            else
            {
                // "hh" shows only the hours component, so days of a span of 24 hours or more are
                // not displayed.
                _displayTime = timeLeft.ToString("hh\\:mm\\:ss");
                LbCountDownTime.Content = _displayTime;
                _notifyIcon.Text = _notifyIconText.Replace("%TIMELEFT%", _displayTime);
                // Post-increment: the comparison uses the old value, then the counter goes up by
                // one.
                if (_toastIntervallCounter++ >= _toastIntervall)
                {
                    _toastIntervallCounter = 1;
                    ShowToast();
                }
                // Runs once; _finalState keeps the window on top and hides every way to minimize
                // it for the last 120 seconds.
                if (!_finalState && timeLeft.TotalSeconds <= 120)
                {
                    _finalState = true;
                    Topmost = true;
                    Show();
                    LbCountDownTime.Foreground = new SolidColorBrush(Colors.Red);
                    BtMinimize.Visibility = Visibility.Collapsed;
                    BtTitleMinimize.Visibility = Visibility.Collapsed;
                    BtTitleMinimize2.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void BtRestart_Click(object sender, RoutedEventArgs e)
        {
            // Lets Window_Closing accept this close instead of cancelling it.
            _isExit = true;
            Close();
        }

        private void BtMinimize_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Swallows Alt+F4 so the window cannot be closed from the keyboard.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void ShowToast()
        {
            _notifyIcon.BalloonTipTitle = _toastLine1Text.Replace("%TIMELEFT%", _displayTime);
            _notifyIcon.BalloonTipText = _toastLine2Text.Replace("%TIMELEFT%", _displayTime);
            // The argument is a timeout in milliseconds.
            _notifyIcon.ShowBalloonTip(10);
        }

        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // In the final state the window is already forced on top, so the click is ignored.
            if (_finalState)
            {
                return;
            }
            // The balloon event is raised by the WinForms tray icon, so the window is accessed
            // through its dispatcher.
            Dispatcher.Invoke(() =>
            {
                Topmost = true;
                Show();
                Topmost = false;
            });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_isExit)
            {
                // Every close not started by BtRestart_Click, such as the title bar or the
                // taskbar, is cancelled.
                e.Cancel = true;
            }
            else
            {
                _notifyIcon.Visible = false;
                // Disposing removes the tray icon at once instead of leaving a stale entry until
                // the mouse passes over it.
                _notifyIcon.Dispose();
                // Sets 100 again on this close, replacing any 0 set earlier by SessionEnding.
                Environment.ExitCode = 100;
            }
        }
        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (!_finalState)
            {
                // Lets the opened browser appear above the window, except in the final state.
                Topmost = false;
            }
            Process.Start(e.Uri.ToString());
        }
    }
}

/*
 * Edits a settings object that is either opened from an XML file or built from defaults, and
 * writes it back to XML. The window holds the ticked weekdays in _weekdays and the frame colour in
 * the colour picker, and copies both into the settings only when saving. After each change to the
 * settings or to its language list, DataContext is cleared and set again so the bindings read the
 * object anew. Remove requests from language views are joined through a class handler as each view
 * loads.
 */
namespace RebootConfigurator
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;

	using Common;
	using EventArguments;
	using Microsoft.Win32;
	using RebootLib.Models;
	using UserControls;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Null until BtOpen_Click or BtDefault_Click assigns it, and those two are the handlers
		/// that enable TbControl.
		/// </summary>
		private FullSettings _settings;

		/// <summary>
		/// Sets the Monday-first order of the weekday rows.
		/// </summary>
		private readonly List<DayOfWeek> _allDays = new List<DayOfWeek>
		                                            {
			                                            DayOfWeek.Monday,
			                                            DayOfWeek.Tuesday,
			                                            DayOfWeek.Wednesday,
			                                            DayOfWeek.Thursday,
			                                            DayOfWeek.Friday,
			                                            DayOfWeek.Saturday,
			                                            DayOfWeek.Sunday
		                                            };

		/// <summary>
		/// Survives from one settings object to the next; its ticks are copied into
		/// Schedule.Weekdays only on save.
		/// </summary>
		private readonly ObservableCollection<Weekday> _weekdays = new ObservableCollection<Weekday>();

		public MainWindow()
		{
			this.InitializeComponent();
			// The language list's template creates the views, and the markup compiler cannot join
			// their RemoveMe there; each view is joined when it loads.
			EventManager.RegisterClassHandler(typeof(LanguageView), LoadedEvent, new RoutedEventHandler(this.LanguageView_Loaded));
			// Starts with seven rows, Monday to Sunday, none ticked.
			this._allDays.ForEach(
			                      x => this._weekdays.Add(
			                                              new Weekday
			                                              {
				                                              Day = x
			                                              }));
		}

		private void BtAddLanguage_Click(
			object sender,
			RoutedEventArgs e)
		{
			// Clearing DataContext and setting it again makes the bindings read the grown language
			// list.
			this.DataContext = null;

			this._settings.Languages.Add(new LanguageText());

			this.DataContext = this._settings;
		}

		private void LanguageView_Loaded(
			object sender,
			RoutedEventArgs e)
		{
			// A view loads again on each return to its tab, so it is joined once.
			var view = (LanguageView)sender;
			view.RemoveMe -= this.LanguageView_RemoveMe;
			view.RemoveMe += this.LanguageView_RemoveMe;
		}

		[SuppressMessage(
			"Microsoft.Performance",
			"CA1811:AvoidUncalledPrivateCode",
			Justification = "VS just don't get this")]
		private void LanguageView_RemoveMe(
			object sender,
			RemoveLanguageArg e)
		{
			// The last language is kept: with a single entry the request is ignored.
			if (this._settings.Languages.Count() < 2)
				return;

			this.DataContext = null;

			// Removes every entry whose Id equals the sent text, so entries with the same Id go
			// together.
			this._settings.Languages.RemoveAll(x => x.Id.Equals(e.Id));

			this.DataContext = this._settings;
		}

		private void MaskedTextBox_PreviewKeyDown(
			object sender,
			KeyEventArgs e)
		{
			// Space is swallowed before the masked box sees it.
			if (e.Key == Key.Space)
				e.Handled = true;
		}

		private void ProjectListView_OnRequestBringIntoView(
			object sender,
			RequestBringIntoViewEventArgs e)
		{
			// Marks the request handled so the list does not scroll to an element that asks to be
			// shown.
			e.Handled = true;
		}

		#region Button-Clicks

		private void BtOpen_Click(
			object sender,
			RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			                 {
				                 Filter = "XML files(.xml)|*.xml|all Files(*.*)|*.*"
			                 };

			if (fileDialog.ShowDialog() != true)
				return;

			// The file is read and its frame colour parsed before anything is cleared, so a file
			// that is no settings file leaves the current settings as they are.
			FullSettings settings;
			Brush frameColor;
			try
			{
				settings = SettingsUtils.ReadFromXmlFile<FullSettings>(fileDialog.FileName);
				frameColor = (Brush)new BrushConverter().ConvertFrom(settings.FrameColor);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, fileDialog.FileName, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Weekday raises no change notice, so old ticks are cleared and the box is unbound
			// here and rebound after the new days are ticked.
			this.ClearWeekdays();
			this.DataContext = null;

			this._settings = settings;

			// For a schedule of Monday and Friday, only those two rows end up ticked.
			this._weekdays.Where(x => this._settings.Schedule.Weekdays.Contains(x.Day))
				.ToList()
				.ForEach(x => x.IsSelected = true);

			this.WeekBox.ItemsSource = this._weekdays;

			this.cpFrameColor.SelectedColor = frameColor;

			this.DataContext = this._settings;
			this.TbControl.IsEnabled = true;
		}

		private void BtSave_Click(
			object sender,
			RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog
			                 {
				                 Filter = "XML files(.xml)|*.xml|all Files(*.*)|*.*"
			                 };

			if (fileDialog.ShowDialog() != true)
				return;

			// Ticked rows are written in row order: ticking Sunday and Tuesday gives [Tuesday,
			// Sunday].
			this._settings.Schedule.Weekdays = this._weekdays.Where(x => x.IsSelected)
				.Select(x => x.Day)
				.ToList();

			// Stores the brush's string form, which BrushConverter parses again on the next open.
			this._settings.FrameColor = this.cpFrameColor.SelectedColor.ToString();

			SettingsUtils.WriteToXmlFile(fileDialog.FileName, this._settings, false);
		}

		private void BtDefault_Click(
			object sender,
			RoutedEventArgs e)
		{
			this.ClearWeekdays();
			this.DataContext = null;

			// The FullSettings(true) constructor supplies the defaults here, with no file read.
			this._settings = new FullSettings(true);

			this._weekdays.Where(x => this._settings.Schedule.Weekdays.Contains(x.Day))
				.ToList()
				.ForEach(x => x.IsSelected = true);

			this.WeekBox.ItemsSource = this._weekdays;

			this.cpFrameColor.SelectedColor = (Brush)new BrushConverter().ConvertFrom(
			                                                                          this._settings.FrameColor);

			this.DataContext = this._settings;
			this.TbControl.IsEnabled = true;
		}

		#endregion

		/// <summary>
		/// Unticks every row and unbinds the week box; the callers rebind it after ticking the new
		/// days.
		/// </summary>
		private void ClearWeekdays()
		{
			this._weekdays.ToList().ForEach(x => x.IsSelected = false);
			this.WeekBox.ItemsSource = null;
		}
	}
}

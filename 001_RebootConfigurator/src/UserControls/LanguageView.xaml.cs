/*
 * Edits one language entry and offers every specific culture name for its Id. It tints its
 * background while it has focus. Its remove button raises RemoveMe with the Id box's current text,
 * and the owner decides whether to drop the entry.
 */
namespace RebootConfigurator.UserControls
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	using EventArguments;

	public partial class LanguageView : UserControl
	{
		public LanguageView()
		{
			this.InitializeComponent();
			// Leaves out any culture whose Name is empty.
			this.IdBox.ItemsSource =
				CultureInfo.GetCultures(CultureTypes.SpecificCultures)
					.Select(x => x.Name)
					.Where(y => !string.IsNullOrEmpty(y))
					.ToList();
		}

		public event EventHandler<RemoveLanguageArg> RemoveMe;

		private void UserControl_GotFocus(
			object sender,
			RoutedEventArgs e)
		{
			this.Background = Brushes.LightYellow;
		}

		private void UserControl_LostFocus(
			object sender,
			RoutedEventArgs e)
		{
			this.Background = Brushes.Azure;
		}

		private void UserControl_MouseLeftButtonUp(
			object sender,
			MouseButtonEventArgs e)
		{
			// A click anywhere on the view gives it focus, which triggers the tint.
			this.Focus();
		}

		private void BtRemoveLanguage_Click(
			object sender,
			RoutedEventArgs e)
		{
			// Sends the text as typed, so an edited but unsaved Id is what gets matched.
			this.RemoveMe(this, new RemoveLanguageArg { Id = this.IdBox.Text });
		}
	}
}

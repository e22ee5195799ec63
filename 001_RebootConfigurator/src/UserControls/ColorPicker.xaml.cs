/*
 * Offers a combo box of named colours behind a Brush dependency property. Setting SelectedColor
 * through the CLR property also selects the item whose Name parses to the same colour.
 */
namespace RebootConfigurator.UserControls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	public partial class ColorPicker : UserControl
	{
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(
			                            nameof(SelectedColor),
			                            typeof(Brush),
			                            typeof(ColorPicker),
			                            new UIPropertyMetadata(null));

		public ColorPicker()
		{
			this.InitializeComponent();
		}

		public Brush SelectedColor
		{
			get => (Brush)this.GetValue(SelectedColorProperty);
			// Only this setter syncs the combo, since a binding writes straight to the dependency
			// property. Every item is checked, so when two names share a colour the last match
			// stays selected.
			set
			{
				this.SetValue(SelectedColorProperty, value);

				foreach (dynamic item in this.superCombo.Items)
				{
					if (((SolidColorBrush)(new BrushConverter().ConvertFromString(item.Name))).Color
						== ((SolidColorBrush)value).Color)
					{
						this.superCombo.SelectedItem = item;
					}
				}
			}
		}
	}
}

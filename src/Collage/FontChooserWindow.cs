using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Collage
{
	public partial class FontChooserWindow : Window
	{
		public FontChooserWindow()
		{
			this.InitializeComponent();
			this.FamilyList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(family => family.Source);
			this.WeightBox.ItemsSource = new FontWeight[] { FontWeights.Light, FontWeights.Normal, FontWeights.SemiBold, FontWeights.Bold, FontWeights.Black };
			this.StyleBox.ItemsSource = new FontStyle[] { FontStyles.Normal, FontStyles.Italic, FontStyles.Oblique };
		}

		/// <summary>
		/// The caller sets FontFamily, FontWeight and FontStyle after construction, so the lists
		/// are synced to them here. A weight not in the list leaves that box unselected.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			foreach (FontFamily family in this.FamilyList.Items)
			{
				if (family.Source == base.FontFamily.Source)
				{
					this.FamilyList.SelectedItem = family;
					this.FamilyList.ScrollIntoView(family);
				}
			}
			this.WeightBox.SelectedItem = base.FontWeight;
			this.StyleBox.SelectedItem = base.FontStyle;
		}

		/// <summary>
		/// The choice goes into the window's own font properties, which the caller reads back. A
		/// box left unselected keeps the value the caller set.
		/// </summary>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			if (this.FamilyList.SelectedItem != null)
			{
				base.FontFamily = (FontFamily)this.FamilyList.SelectedItem;
			}
			if (this.WeightBox.SelectedItem != null)
			{
				base.FontWeight = (FontWeight)this.WeightBox.SelectedItem;
			}
			if (this.StyleBox.SelectedItem != null)
			{
				base.FontStyle = (FontStyle)this.StyleBox.SelectedItem;
			}
			base.DialogResult = new bool?(true);
		}
	}
}

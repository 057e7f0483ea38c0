using System.Windows;

namespace Collage
{
	public partial class JpegQualityDialog : Window
	{
		public JpegQualityDialog()
		{
			this.InitializeComponent();
			this.QualitySlider.Maximum = AppConstants.MaxPercentage;
			this.QualitySlider.Value = AppConstants.QualityPercentDefault;
		}

		/// <summary>
		/// The chosen quality as a fraction: the slider's percent over MaxPercentage, so 90 gives
		/// 0.9.
		/// </summary>
		public double Quality
		{
			get
			{
				return this.QualitySlider.Value / AppConstants.MaxPercentage;
			}
		}

		/// <summary>
		/// Cancel (IsCancel) leaves DialogResult false, and the caller then exports nothing.
		/// </summary>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = new bool?(true);
		}
	}
}

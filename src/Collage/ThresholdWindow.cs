/*
 * Hosts the threshold preview and a slider that sets Threshold. Each slider change stores the new
 * value and makes the preview render again. Set_Image_Shape_Click passes the owner's
 * ThresholdedBitmap, as last produced by the preview, to ApplyShapeBitmap.
 */
using System.Windows;
using System.Windows.Controls;
namespace Collage
{
	public partial class ThresholdWindow : Window
	{
		public double Threshold = 0.5;
		public ThresholdWindow(Window owner)
		{
			this.InitializeComponent();
			// The owner must be set before the preview renders, because the preview casts Owner to
			// MainWindow.
			base.Owner = owner;
			this.preview.ParentWindow = this;
			this.Threshold = 0.5;
			this.SyncSlider();
			this.preview.InvalidateVisual();
		}
		private void SyncSlider()
		{
			// Assigns the slider only when it differs from Threshold.
			if (this.thresholdSlider.Value != this.Threshold)
			{
				this.thresholdSlider.Value = this.Threshold;
			}
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void Set_Image_Shape_Click(object sender, RoutedEventArgs e)
		{
			((MainWindow)this.Owner).ApplyShapeBitmap(((MainWindow)this.Owner).ThresholdedBitmap, true);
			base.Close();
		}
		private void changeThreshholdLevel(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.Threshold = this.thresholdSlider.Value;
			// Invalidating makes the preview redo the full threshold pass and replace the owner's
			// ThresholdedBitmap.
			this.preview.InvalidateVisual();
		}
	}
}

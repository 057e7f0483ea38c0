/*
 * Dialog for entering a custom paper size as a width, a height, one of four units and a
 * resolution. Changing the unit converts the typed width and height through whole pixels at the
 * typed resolution and back. Validation runs whenever a box loses focus and again on Set, and it
 * writes limit or timing messages into the message panel. Only input that passes becomes a named
 * PaperSize, which the owning MainWindow saves and applies before the dialog closes with a true
 * result.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
namespace Collage
{
	public  partial class CustomSizeWindow : Window
	{
		public CustomSizeWindow(int width, int height, int dpi)
		{
			this.InitializeComponent();
			// currentUnit is set to Value3 to match list index 3, so a selection-change event
			// raised by the next line finds no unit change and converts nothing.
			this.currentUnit = TriLevelMode.Value3;
			this.UnitBox.SelectedIndex = 3;
			this.WidthBox.Text = width.ToString();
			this.HeightBox.Text = height.ToString();
			this.DpiBox.Text = dpi.ToString();
			this.MessagePanel.Visibility = Visibility.Hidden;
		}

		private void changeUnit(object sender, SelectionChangedEventArgs e)
		{
			// Indexes 0 to 3 map to Value0 to Value3; any other index, including -1 for no
			// selection, falls back to Value3.
			TriLevelMode newUnit = TriLevelMode.Value3;
			if (this.UnitBox.SelectedIndex == 0)
			{
				newUnit = TriLevelMode.Value0;
			}
			else if (this.UnitBox.SelectedIndex == 1)
			{
				newUnit = TriLevelMode.Value1;
			}
			else if (this.UnitBox.SelectedIndex == 2)
			{
				newUnit = TriLevelMode.Value2;
			}
			else if (this.UnitBox.SelectedIndex == 3)
			{
				newUnit = TriLevelMode.Value3;
			}
			if (newUnit != this.currentUnit)
			{
				double widthValue = 0.0;
				double heightValue = 0.0;
				int dpi = 36;
				try
				{
					// The cast truncates a fractional resolution, so 299.9 becomes 299; a
					// resolution outside 36 to 600, or one that is not a number, leaves both boxes
					// as typed and only currentUnit changes.
					dpi = (int)double.Parse(this.DpiBox.Text.Trim());
					if (dpi >= 36 && dpi <= 600)
					{
						// Width and height have separate try blocks, so an unreadable width does
						// not stop the height from converting, and the unreadable box keeps its
						// text.
						try
						{
							widthValue = double.Parse(this.WidthBox.Text.Trim());
							// ToPixels yields a whole pixel count, so the value shown in the new
							// unit is what that rounded count gives back, formatted by
							// FormatNumber.
							int widthPixels = PaperSize.ToPixels(widthValue, this.currentUnit, dpi);
							widthValue = PaperSize.FromPixels(widthPixels, newUnit, dpi);
							this.WidthBox.Text = PaperSize.FormatNumber(widthValue);
						}
						catch (Exception)
						{
						}
						try
						{
							heightValue = double.Parse(this.HeightBox.Text.Trim());
							int heightPixels = PaperSize.ToPixels(heightValue, this.currentUnit, dpi);
							heightValue = PaperSize.FromPixels(heightPixels, newUnit, dpi);
							this.HeightBox.Text = PaperSize.FormatNumber(heightValue);
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// Recorded even when conversion was skipped, so later validation reads the boxes in
			// the newly chosen unit.
			this.currentUnit = newUnit;
		}

		/// <summary>
		/// Returns true only when the resolution is a number from 36 to 600 and both dimensions
		/// convert to between 64 and GetMaxDimension pixels at that resolution; each failure shows
		/// one message, and on success the panel stays hidden even when a timing note is written
		/// into its text.
		/// </summary>
		private bool ValidateInput()
		{
			string editionSuffix = " for your edition of TeltaNor.";
			this.MessageText.Foreground = Brushes.White;
			this.MessagePanel.Visibility = Visibility.Hidden;
			int maxDpi = 600;
			int dpi = 36;
			bool result;
			try
			{
				// A resolution that fails to parse reaches the outer catch, which shows the same
				// range message as an out-of-range value.
				dpi = (int)double.Parse(this.DpiBox.Text.Trim());
				if (dpi < 36 || dpi > maxDpi)
				{
					this.MessagePanel.Visibility = Visibility.Visible;
					this.MessageText.Text = string.Concat(new object[]
					{
						"Resolution should lie between ",
						36,
						"pixels/inch and ",
						maxDpi,
						"pixels/inch."
					});
					result = false;
				}
				else
				{
					double widthValue = 0.0;
					double heightValue = 0.0;
					int widthPixels = 0;
					int heightPixels = 0;
					// A width or height that fails to parse leaves its pixel count at 0, so it
					// fails the 64-pixel minimum below and gets the range message, not a parse
					// error.
					try
					{
						widthValue = double.Parse(this.WidthBox.Text.Trim());
						widthPixels = PaperSize.ToPixels(widthValue, this.currentUnit, dpi);
					}
					catch (Exception)
					{
					}
					try
					{
						heightValue = double.Parse(this.HeightBox.Text.Trim());
						heightPixels = PaperSize.ToPixels(heightValue, this.currentUnit, dpi);
					}
					catch (Exception)
					{
					}
					// The pixel limits are also converted into the current unit, so messages for
					// units other than Value3 quote the bounds in that unit at the typed
					// resolution.
					double minSize = PaperSize.FromPixels(64, this.currentUnit, dpi);
					int maxPixels = PaperSize.GetMaxDimension();
					double maxSize = PaperSize.FromPixels(maxPixels, this.currentUnit, dpi);
					double minHeight = minSize;
					double maxHeight = maxSize;
					string resolutionText = " at a resolution of " + dpi + " pixels/inch";
					// Width is checked before height, so only the width message shows when both
					// are out of range.
					if (widthPixels >= 64 && widthPixels <= maxPixels)
					{
						if (heightPixels >= 64 && heightPixels <= maxPixels)
						{
							this.MessageText.Foreground = Brushes.White;
							// The pixel area picks a timing note: 4000 by 3000 is 12,000,000
							// pixels, above 9,000,000 but not above 16,000,000, which gives the
							// two-minute note; 9,000,000 or fewer clears the text.
							if (widthPixels * heightPixels > 49000000)
							{
								this.MessageText.Text = "Your final collage may take upto 10 minutes to generate";
							}
							else if (widthPixels * heightPixels > 36000000)
							{
								this.MessageText.Text = "Your final collage may take upto 7 minutes to generate";
							}
							else if (widthPixels * heightPixels > 16000000)
							{
								this.MessageText.Text = "Your final collage may take upto 4 minutes to generate";
							}
							else if (widthPixels * heightPixels > 9000000)
							{
								this.MessageText.Text = "Your final collage may take upto 2 minutes to generate";
							}
							else
							{
								this.MessageText.Text = "";
							}
							result = true;
						}
						else if (this.currentUnit != TriLevelMode.Value3)
						{
							this.MessageText.Text = string.Concat(new string[]
							{
								"Height should lie between ",
								PaperSize.FormatNumber(minHeight),
								" ",
								PaperSize.UnitName(this.currentUnit),
								" and ",
								PaperSize.FormatNumber(maxHeight),
								" ",
								PaperSize.UnitName(this.currentUnit),
								resolutionText,
								editionSuffix
							});
							this.MessagePanel.Visibility = Visibility.Visible;
							result = false;
						}
						else
						{
							// For Value3 the limits are quoted directly in pixels, without the
							// resolution.
							this.MessageText.Text = string.Concat(new object[]
							{
								"Height should lie between ",
								64,
								"px and ",
								maxPixels,
								"px",
								editionSuffix
							});
							this.MessagePanel.Visibility = Visibility.Visible;
							result = false;
						}
					}
					else if (this.currentUnit != TriLevelMode.Value3)
					{
						this.MessageText.Text = string.Concat(new string[]
						{
							"Width should lie between ",
							PaperSize.FormatNumber(minSize),
							" ",
							PaperSize.UnitName(this.currentUnit),
							" and ",
							PaperSize.FormatNumber(maxSize),
							" ",
							PaperSize.UnitName(this.currentUnit),
							resolutionText,
							editionSuffix
						});
						this.MessagePanel.Visibility = Visibility.Visible;
						result = false;
					}
					else
					{
						this.MessageText.Text = string.Concat(new object[]
						{
							"Width should lie between ",
							64,
							"px and ",
							maxPixels,
							"px",
							editionSuffix
						});
						this.MessagePanel.Visibility = Visibility.Visible;
						result = false;
					}
				}
			}
			catch (Exception)
			{
				this.MessagePanel.Visibility = Visibility.Visible;
				this.MessageText.Text = string.Concat(new object[]
				{
					"Resolution should lie between ",
					36,
					"pixels/inch and ",
					maxDpi,
					"pixels/inch."
				});
				result = false;
			}
			return result;
		}

		private void Set_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is saved until validation passes, so the parses below only see text that has
			// already converted.
			if (!this.ValidateInput())
			{
				return;
			}
			double widthValue = 0.0;
			double heightValue = 0.0;
			try
			{
				widthValue = double.Parse(this.WidthBox.Text.Trim());
			}
			catch (Exception)
			{
			}
			try
			{
				heightValue = double.Parse(this.HeightBox.Text.Trim());
			}
			catch (Exception)
			{
			}
			string name = this.NameBox.Text.Trim();
			// Names longer than 25 characters are cut to 25 and trimmed again, so a cut that ends
			// in a space drops it.
			if (name.Length > 25)
			{
				name = name.Substring(0, 25).Trim();
			}
			int dpi = (int)double.Parse(this.DpiBox.Text.Trim());
			TriLevelMode unit = this.currentUnit;
			// Width and height are passed in the unit they were typed in, together with the
			// resolution, not as pixels.
			PaperSize paperSize = new PaperSize(widthValue, heightValue, unit, dpi, true, name);
			((MainWindow)this.Owner).SaveCustomPaperSize(paperSize);
			((MainWindow)this.Owner).ApplyPaperSize(paperSize);
			base.DialogResult = new bool?(true);
			base.Close();
		}

		private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.photoapp.example/compare-editions.html?utm_source=winapp&utm_medium=fg2winapp");
		}

		private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.photoapp.example/upgrade.html?utm_source=winapp&utm_medium=fg2winapp#edition");
		}

		/// <summary>
		/// Validation runs here only for its message; the result is discarded.
		/// </summary>
		private void validateOn_LostFocus(object sender, RoutedEventArgs e)
		{
			this.ValidateInput();
		}

		private TriLevelMode currentUnit;
	}
}

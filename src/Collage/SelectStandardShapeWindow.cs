/*
 * Fills a list with the full paths of the files in the shapes folder beside the running assembly.
 * When the user confirms, it sends the selected path to the owning MainWindow's ApplyShapeFile and
 * closes. The Owner must be a MainWindow, or the cast fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
namespace Collage
{
	public partial class SelectStandardShapeWindow : Window
	{
		public SelectStandardShapeWindow()
		{
			this.InitializeComponent();
			this.LoadShapes();
		}
		private void LoadShapes()
		{
			this.shapeListBox.Items.Clear();
			string location = Assembly.GetExecutingAssembly().Location;
			AppUtilities.Log("exepath:" + location);
			// If the assembly location is empty, the list stays empty and nothing is selected.
			if (location != null && location.Trim().Length > 0)
			{
				string appFolder = Directory.GetParent(location).FullName;
				AppUtilities.Log("overallAppContainerDirectory:" + appFolder);
				string path = System.IO.Path.Combine(appFolder, AppConstants.ShapesFolder);
				string[] files = Directory.GetFiles(path);
				for (int i = 0; i < files.Length; i++)
				{
					// Each item is a full file path, and that string is what Select_Shape_Click
					// passes on to the owner.
					this.shapeListBox.Items.Add(files[i]);
				}
				this.shapeListBox.SelectedIndex = 0;
			}
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void Select_Shape_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected the window just closes. Either way it closes after one click.
			if (this.shapeListBox.SelectedIndex != -1)
			{
				((MainWindow)this.Owner).ApplyShapeFile((string)this.shapeListBox.SelectedItem);
			}
			base.Close();
		}
	}
}

/*
 * Fills a list box with the full paths of the files in a folder, found by combining a string-table
 * name with the parent of the application base directory. Select sends the chosen path to the
 * owning MainWindow3's LoadImageFile, and the window closes.
 */
using System;
using System.IO;
using System.Windows;

namespace App.Imaging
{
    /// <summary>
    /// Interaction logic for ShapeSelectionWindow.xaml
    /// </summary>
    public partial class ShapeSelectionWindow : Window
    {
        public ShapeSelectionWindow()
        {
            InitializeComponent();
            LoadListOfShapes();
        }

        private void LoadListOfShapes()
        {
            this.ShapeList.Items.Clear();
            string collages = AppDomain.CurrentDomain.BaseDirectory;
            GeometryHelper.WriteMessage(StringTable.GetString(6173) + collages);
            if (collages != null && collages.Trim().Length > 0)
            {
                // BaseDirectory usually ends with a separator. Directory.GetParent("C:\app\bin\")
                // returns "C:\app\bin", so the folder is looked up inside the base directory
                // itself.
                string collagesFolder = Directory.GetParent(collages).FullName;
                GeometryHelper.WriteMessage(StringTable.GetString(6190) + collagesFolder);
                string collagesPath = Path.Combine(collagesFolder, StringTable.GetString(6249));
                // GetFiles is not recursive and returns full paths. It throws if the folder is
                // missing.
                string[] collageFilesList = Directory.GetFiles(collagesPath);
                string[] splitIndividualCollagesToSendToController = collageFilesList;
                for (int i = 0; i < splitIndividualCollagesToSendToController.Length; i += 1)
                {
                    string collageToAdd = splitIndividualCollagesToSendToController[i];
                    int addToShapesListBox = this.ShapeList.Items.Add(collageToAdd);
                }

                this.ShapeList.SelectedIndex = 0;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Select_Shape_Click(object sender, RoutedEventArgs e)
        {
            // An index of -1 means nothing is selected. The window closes in either case.
            if (this.ShapeList.SelectedIndex != -1)
            {
                ((MainWindow3)Owner).LoadImageFile((string)ShapeList.SelectedItem);
            }
            this.Close();
        }
    }
}

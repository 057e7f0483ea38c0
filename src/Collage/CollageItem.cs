using System.Windows;

namespace Collage
{
    /// <summary>
    /// The font of a selected text item, edited by the font dialog. Nothing creates one in this
    /// program, so GetSelectedItem gives null.
    /// </summary>
    internal class CollageItem
    {
        public string FontFamilyName;
        public FontWeight FontWeight;
        public FontStyle FontStyle;
    }
}

/*
 * Code-behind for a resource dictionary; the constructor loads its entries from the paired XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Theming
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ColorPalette : ResourceDictionary
    {
        public ColorPalette()
        {
            InitializeComponent();
        }
    }
}

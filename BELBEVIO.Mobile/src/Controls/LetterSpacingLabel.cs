/*
 * Label subtype with a plain LetterSpacing auto-property that is not a BindableProperty.
 */
using Xamarin.Forms;

namespace BELBEVIO.Controls
{
    public class LetterSpacingLabel : Label
    {
        public float LetterSpacing
        {
            get;
            set;
        }
    }
}

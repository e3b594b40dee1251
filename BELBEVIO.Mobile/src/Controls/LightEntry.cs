/*
 * Subclasses Entry without adding any members, so it behaves as an Entry.
 */
using Xamarin.Forms;

namespace BELBEVIO.Controls
{
    public class LightEntry : Entry
    {
    }
}

using Xamarin.Forms;

namespace BELBEVIO.Timeline
{
    public partial class TimelinePage : ContentPage
    {
    }
}

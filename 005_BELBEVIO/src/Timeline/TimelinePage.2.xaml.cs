using BELBEVIO.Abstractions;
using BELBEVIO_API.Client;
using BELBEVIO.Core;
using BELBEVIO.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BELBEVIO.Logging;
using BELBEVIO.Abstractions.Commentaries.Entities;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;

namespace BELBEVIO.Timeline
{
    [XamlFilePath("Timeline\\TimelinePage.xaml")]
    public partial class TimelinePage : ContentPage
    {
    }
}

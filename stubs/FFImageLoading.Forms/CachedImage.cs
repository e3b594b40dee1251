// Stand-in for FFImageLoading.Forms' CachedImage: here a plain Xamarin.Forms Image (no cache
// is needed for the bundled images that the app shows).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}

/*
 * Refit interface that posts push registration data to /push/registration.
 */
using Refit;
using System.Threading.Tasks;

namespace BELBEVIO.ApiClient
{
    public interface IPushApiClient
    {
        [Post("/push/registration")]
        Task Registration([Body]RegisterArgs args);
    }
}

/*
 * Async biometric access: whether it can be used, and the boolean outcome of a request.
 */
using System.Threading.Tasks;

namespace BELBEVIO.Device
{
    public interface IBiometrics
    {
        Task<bool> IsAvailable();
        Task<bool> Request();
    }
}

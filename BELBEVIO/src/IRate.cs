/*
 * Rating prompt policy: a status check, a counter, an opt-out flag, the prompt itself and a cache
 * reset.
 */
using System.Threading.Tasks;

namespace BELBEVIO
{
    public interface IRate
    {
        bool CanRate(string status);
        void SetNeverAskAgain();
        void IncrementCounter();
        Task AskForRating();
        void ClearCache();
    }

}

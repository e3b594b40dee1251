/*
 * Store review page, store listing and in-app prompt; both page methods default to the same app
 * id.
 */
namespace BELBEVIO.Device
{
    public interface IRatingService
    {
        void OpenStoreReviewPage(string appId = "com.belbevio.app");
        void OpenStoreListing(string appId = "com.belbevio.app");
        void ShowRatingPrompt();
    }

}

using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using BELBEVIO.Device;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// Decides when the store rating prompt may be shown, keeping RateInfo in local storage.
    /// </summary>
    public class RateImpl : IRate
    {
        const string RATE_INFO_KEY = "RateInfo";

        readonly ILocalStorageAccess storage;
        readonly IAppSettings appSettings;
        readonly IDialogs dialogs;
        readonly ILocalize localize;
        readonly IRatingService ratingService;

        public RateImpl(ILocalStorageAccess storage,
                        IAppSettings appSettings,
                        IDialogs dialogs,
                        ILocalize localize,
                        IRatingService ratingService)
        {
            this.storage = storage;
            this.appSettings = appSettings;
            this.dialogs = dialogs;
            this.localize = localize;
            this.ratingService = ratingService;
        }

        /// <summary>
        /// True while the user has not refused and MinimumDaysBeforeAskingForRating days have
        /// passed since the last time asked (a user never asked is due). No caller gives status a
        /// meaning, so it does not change the answer.
        /// </summary>
        public bool CanRate(string status)
        {
            var info = this.Load();
            return !info.NeverAskAgain &&
                   DateTime.UtcNow - info.LastAsked >= TimeSpan.FromDays(this.appSettings.MinimumDaysBeforeAskingForRating);
        }

        public void SetNeverAskAgain()
        {
            var info = this.Load();
            info.NeverAskAgain = true;
            this.Save(info);
        }

        /// <summary>
        /// Counts the times the user was asked.
        /// </summary>
        public void IncrementCounter()
        {
            var info = this.Load();
            info.CurrentCount++;
            this.Save(info);
        }

        /// <summary>
        /// When allowed and due, records the time and counts the ask, asks, and on yes shows the
        /// store prompt; a no means never ask again.
        /// </summary>
        public async Task AskForRating()
        {
            if (!this.CanRate(null))
                return;

            var info = this.Load();
            info.LastAsked = DateTime.UtcNow;
            info.CurrentCount++;
            this.Save(info);

            var rate = await this.dialogs.Confirm(this.localize["RateAppQuestion"], this.localize["RateNow"], this.localize["NoThanks"]);
            if (rate)
                this.ratingService.ShowRatingPrompt();
            else
                this.SetNeverAskAgain();
        }

        public void ClearCache()
        {
            this.storage.Set(null, RATE_INFO_KEY);
        }

        RateInfo Load()
            => this.storage.Get<RateInfo>(RATE_INFO_KEY) ?? new RateInfo();

        void Save(RateInfo info)
            => this.storage.Set(info, RATE_INFO_KEY);
    }
}

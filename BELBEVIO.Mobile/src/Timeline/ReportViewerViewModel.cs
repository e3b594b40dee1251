/*
 * Shows a downloaded report as HTML and moves the page through loading, showing and done states,
 * then asks the user for a rating. Navigating to the page awaits LoadReport, which is the only
 * code here that changes Html and PageState. The [Reactive] properties raise change notifications,
 * so bound views follow each state change as it happens.
 */
using Prism.Ioc;
using System;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using BELBEVIO.Data;
using Refit;
using System.Threading.Tasks;
using Xamanimation;
namespace BELBEVIO.Timeline
{
    public class ReportViewerViewModel : ViewModel
    {
        private readonly ICoreServices core;
        private readonly IEvaluationService evalService;
        private readonly IRate rate;

        public ReportViewerViewModel(ICoreServices core, IEvaluationService evalService, IRate rate)
        {
            this.core = core;
            this.evalService = evalService;
            this.rate = rate;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await LoadReport();
        }

        public async Task LoadReport()
        {
            // Loading is set before the 500 ms wait so the view reacts before the download starts.
            PageState = ReportPageState.Loading;
            await Task.Delay(500);

            var report = await evalService.DownloadReport();
            // If the download fails, PageState stays Loading and Html keeps its previous value.
            if (report.success)
            {
                // The report's HTML comes from the result's reason field.
                Html = report.reason;
                PageState = ReportPageState.ShowReport;
                await Task.Delay(250);
                PageState = ReportPageState.Done;
                // The rating prompt comes only after a successful load: 500 + 250 + 5000 ms after
                // the load starts, plus the download time.
                await Task.Delay(5000);
                await rate.AskForRating();
            }
        }

        public ILocalize Localize => core.Localize;

        [Reactive]
        public string Html { get; private set; }

        [Reactive]
        public string Password { get; set; }

        [Reactive]
        public ReportPageState PageState { get; private set; }
    }
}

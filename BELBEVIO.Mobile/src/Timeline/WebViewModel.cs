/*
 * View model that asks the evaluation service for the timeline web address each time its page
 * appears. It publishes the address through a change-notifying Uri property for binding, and
 * reports failures through the core services' alert logging.
 */
using System;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using ReactiveUI.Fody.Helpers;
using BELBEVIO.Data;

namespace BELBEVIO.Timeline
{
    public class WebViewModel : ViewModel
    {
        private readonly IEvaluationService evalService;
        private readonly ICoreServices core;

        public WebViewModel(
            ICoreServices core,
            IEvaluationService evalService)
        {
            this.core = core;
            this.evalService = evalService;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // If this call throws, Uri keeps its previous value, which is null before the
                // first success.
                Uri = await evalService.GetTimelineWebUri();
            }
            catch (Exception ex)
            {
                await core.AlertLog(ex).ToTask();
            }
        }

        public ILocalize Localize => core.Localize;
        [Reactive]
        public string Uri { get; private set; }
    }
}

using System;
using System.Reactive.Linq;
using BELBEVIO.Data;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BELBEVIO.Timeline
{
    /// <summary>
    /// One pending or completed step of an evaluation; its documents (ItemDetails, null when it has
    /// none) show while it is expanded.
    /// </summary>
    public class EvaluationItemViewModel : ReactiveObject
    {
        readonly ObservableAsPropertyHelper<string> buttonText;

        public EvaluationItemViewModel(EvaluationItem item)
        {
            Id = item.Id;
            Title = item.Title;
            Description = item.Description;
            ItemType = item.ItemType;
            Status = item.Status;
            ItemDetails = item.ItemDetails;

            // The expand button reads "+" while collapsed and "-" while expanded.
            buttonText = this
                .WhenAnyValue(x => x.IsExpanded)
                .Select(expanded => expanded ? "-" : "+")
                .ToProperty(this, x => x.ButtonText);
        }

        public Guid Id { get; }
        public string Title { get; }
        public string Description { get; }
        public string ItemType { get; }
        public string Status { get; }
        public EvaluationItemDetail[] ItemDetails { get; }
        public int Index { get; set; }
        public bool IsLastItem { get; set; }

        [Reactive]
        public bool IsExpanded { get; set; }

        public string ButtonText => buttonText.Value;
    }
}

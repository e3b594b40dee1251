/*
 * Builds a bindable timeline entry from an Evaluation by copying its text fields, formatting its
 * update date and splitting its items into pending and completed item view models. Each group gets
 * its own index range, and the final item of each group is flagged as last. The Reactive
 * properties raise change notifications for bound views.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using BELBEVIO.Data;
using ReactiveUI;

namespace BELBEVIO.Timeline
{
	public class EvaluationViewModel : ReactiveObject
	{
		#region Fields

		[Reactive]
		public string Description { get; set; }

		[Reactive]
		public string Status { get; set; }

		[Reactive]
		public string ReferenceNumber { get; set; }

		[Reactive]
		public string EvalType { get; set; }

		[Reactive]
		public string DateUpdated { get; set; }

		[Reactive]
		public bool ShowCompletedButton { get; set; }

		public ICommand PendingAction { get; set; }
		public ICommand CompletedAction { get; set; }

		public EvaluationItemViewModel[] PendingItems { get; set; }
		public EvaluationItemViewModel[] CompletedItems { get; set; }
		public int Index { get; internal set; }

		#endregion

		#region Constructors

		public EvaluationViewModel(Evaluation eval)
		{
			Status = eval.Status;
			Description = eval.Description;
			ReferenceNumber = eval.ReferenceNumber;
			DateUpdated = eval.DateUpdated.ToShortDateString();
			EvalType = eval.EvalType;

			// Items whose status is neither "Pending" nor "Completed" go in neither array; if
			// Items is null, both arrays stay null.
			PendingItems = eval.Items?.Where(x => x.Status == "Pending").Select(x => new EvaluationItemViewModel(x)).ToArray();
			CompletedItems = eval.Items?.Where(x => x.Status == "Completed").Select(x => new EvaluationItemViewModel(x)).ToArray();
			// Pending items are numbered from 106 (106, 107, …) and completed items from 306, so
			// the two ranges overlap only if a group exceeds 200 items.
			var initialIndex = 6;
			for (var i = 0; i < (PendingItems?.Length ?? 0); i++)
			{
				PendingItems[i].Index = 100 + initialIndex + i;
			}

			for (var i = 0; i < (CompletedItems?.Length ?? 0); i++)
			{
				CompletedItems[i].Index = 300 + initialIndex + i;
			}

			// A null or empty group yields no last item, so nothing is flagged.
			var lastCompleted = CompletedItems?.LastOrDefault();
			if (lastCompleted != null)
			{
				lastCompleted.IsLastItem = true;
			}

			var lastPending = PendingItems?.LastOrDefault();
			if (lastPending != null)
			{
				lastPending.IsLastItem = true;
			}
		} 

		#endregion
	}
}

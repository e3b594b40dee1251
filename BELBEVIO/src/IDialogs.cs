/*
 * Dialogs exposed as observables: Alert yields Unit, Confirm a bool and ActionSheet a string
 * chosen from ActionItem entries. Button labels default to null, leaving their text to the
 * implementation.
 */
using System;
using System.Collections.Generic;
using BELBEVIO.Data;

namespace BELBEVIO
{
    public interface IDialogs
    {
        IObservable<System.Reactive.Unit> Alert(string message, string ok = null);
        IObservable<bool> Confirm(string message, string ok = null, string cancel = null);
        IObservable<string> ActionSheet(string title, List<ActionItem> actionItems);
    }
}

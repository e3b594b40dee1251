using System.Collections.Generic;
using System.Windows.Input;
using BELBEVIO.Data;

namespace BELBEVIO.Dialogs
{
    /// <summary>
    /// What ActionSheetPage shows: a title, one button for each item (its Text runs its Action) and
    /// a Cancel button.
    /// </summary>
    public class ActionSheetViewModel
    {
        public string Title { get; set; }

        public List<ActionItem> ItemList { get; set; }

        public string CancelText { get; set; }

        public ICommand Cancel { get; set; }
    }
}

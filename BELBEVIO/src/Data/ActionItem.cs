/*
 * Plain data for one selectable choice: label text, a URI, a command and an external flag; lists
 * of these feed IDialogs.ActionSheet.
 */
using System.Windows.Input;

namespace BELBEVIO.Data
{

    public class ActionItem
    {
        public string Text { get; set; }
        public string ActionUri { get; set; }
        public ICommand Action { get; set; }
        public bool IsExternal { get; set; }
    }
}

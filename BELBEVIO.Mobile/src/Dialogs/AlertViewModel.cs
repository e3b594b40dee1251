using System.Windows.Input;

namespace BELBEVIO.Dialogs
{
    /// <summary>
    /// What AlertPage shows: the message and its OK button, and a Cancel button only when a Cancel
    /// command is given.
    /// </summary>
    public class AlertViewModel
    {
        public string Message { get; set; }

        public string OkText { get; set; }

        public ICommand Ok { get; set; }

        public string CancelText { get; set; }

        public ICommand Cancel { get; set; }

        public bool IsCancelVisible => Cancel != null;
    }
}

// Stand-in for MahApps.Metro (not served here): only the dialog coordinator type that
// Scanner_OCR_ViewModel.MessageDialog holds. No member of it is called in this repository.
namespace MahApps.Metro.Controls.Dialogs
{
    public interface IDialogCoordinator
    {
    }
}

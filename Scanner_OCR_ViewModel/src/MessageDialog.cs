/*
 * Keeps one shared MahApps dialog coordinator in a static, settable property.
 */
using MahApps.Metro.Controls.Dialogs;


namespace Scanner_OCR_ViewModel
{
    public static class MessageDialog
    {
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public static IDialogCoordinator DialogCoordinator
        {
            get;
            set;
        }
    }
}

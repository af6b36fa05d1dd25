/*
 * Code-behind that builds the cancellation view and gives it a new AccountCancellationViewModel as
 * its data context.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// AccountCancellation.xaml 的交互逻辑
    /// </summary>
    public partial class AccountCancellation : UserControl
    {
        public AccountCancellation()
        {
            InitializeComponent();

            this.DataContext = new ViewModel.AccountCancellationViewModel();
        }
    }
}

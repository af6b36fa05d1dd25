using System.Windows;
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// UserLogin.xaml 的交互逻辑
    /// </summary>
    public partial class UserLogin : UserControl
    {
        public UserLogin()
        {
            InitializeComponent();

            // Each UserLogin instance gets its own fresh UserLoginViewModel.
            var viewModel = new ViewModel.UserLoginViewModel();
            this.DataContext = viewModel;

            // WebBrowser.Source can't be bound: the page follows LoginUrl, and each navigation is
            // offered to the view model, which takes the redirect with the authorization code.
            viewModel.PropertyChanged += (s, e) => Browser.Navigate(viewModel.LoginUrl);
            Browser.Navigating += (s, e) => e.Cancel = viewModel.Navigating(e.Uri);
        }
    }
}

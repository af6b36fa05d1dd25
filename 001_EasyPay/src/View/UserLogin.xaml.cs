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
            this.DataContext = new ViewModel.UserLoginViewModel();
        }
    }
}

/*
 * Code-behind for the VIP purchase view. It makes its own BuyVIPViewModel and runs the model's
 * LoadCommand each time the control is loaded.
 */
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// BuyVIP.xaml 的交互逻辑
    /// </summary>
    public partial class BuyVIP : UserControl
    {
        public BuyVIP()
        {
            InitializeComponent();

            var viewModel = new ViewModel.BuyVIPViewModel();
            this.DataContext = viewModel;
            Loaded += (s, e) => viewModel.LoadCommand.Execute(null);
        }
    }
}

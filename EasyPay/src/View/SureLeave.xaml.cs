using System.Windows;
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// SureLeave.xaml 的交互逻辑
    /// </summary>
    public partial class SureLeave : Border
    {
        /// <summary>
        /// Each SureLeave instance builds its own LeaveViewModel as DataContext.
        /// </summary>
        public SureLeave()
        {
            InitializeComponent();

            this.DataContext = new ViewModel.LeaveViewModel();
        }
    }
}

/*
 * Exposes the default account's user name, VIP flag and expiry date for binding, reading them live
 * from the account on each access.
 */
using EasyPay.Utils;
using GalaSoft.MvvmLight;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 当前用户信息，登录状态变化时刷新
    /// </summary>
    public class UserInfoViewModel : ViewModelBase
    {
        public string UserName => UserAccountHelper.DefaultAccount.User?.UserName;

        public bool IsVIP => UserAccountHelper.DefaultAccount.User?.IsVIP == true;

        public string ExpiredDate => UserAccountHelper.DefaultAccount.User?.ExpiredDate;

        public UserInfoViewModel()
        {
            // An empty property name tells WPF that all properties changed, so each login status
            // change re-reads all three values.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += status => RaisePropertyChanged(string.Empty);
        }
    }
}

/*
 * Backs the leave prompt with two change-notifying text properties for bindings, three discount
 * flags and stay/leave commands that set Result before invoking CloseAction. The flags are
 * recomputed on every read from the shared account's platform and its first privilege's currency
 * unit, and this class raises no change notification for them. Example: on UWP with a first
 * privilege in CNY, IsShowDiscountMicrosoft is true and IsShowDiscountNative is false.
 */
using HandyControl.Tools.Extension;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GoogleAnalysis.Shared;
using EasyPay.Utils;
using System.Linq;
using System;
using System.Security.Policy;
using System.Windows;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Promotion prompt shown when leaving. Result is true when the user chooses to leave and false
    /// when they stay.
    /// </summary>
    public class LeaveViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private string permanentMember;
        public string PermanentMember
        {
            get { return permanentMember; }
            // MvvmLight's Set raises PropertyChanged only when the new value differs from the
            // stored one.
            set { Set(ref permanentMember, value); }
        }

        private string discountPrice;

        public string DiscountPrice
        {
            get { return discountPrice; }
            set { Set(ref discountPrice, value); }
        }

        /// <summary>
        /// 是否展示优惠：win32应用下，或商品以人民币计价时展示
        /// </summary>
        public bool IsShowDiscount => UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.Win32 ||
                                        UserAccountHelper.DefaultAccount.Privileges != null &&
                                        UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && 
                                        UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY";

        /// <summary>
        /// win32应用下展示优惠
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.Win32;

        /// <summary>
        /// win10商城中展示优惠
        /// </summary>
        public bool IsShowDiscountMicrosoft => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.UWP;

        public RelayCommand StayCommand { get; set; }

        public RelayCommand LeaveCommand { get; set; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Neither command has a CanExecute check, so both stay enabled.
        /// </summary>
        public LeaveViewModel()
        {
            StayCommand = new RelayCommand(Stay);
            LeaveCommand = new RelayCommand(Leave);
        }

        private void Stay()
        {
            // Result is set before CloseAction, so the dialog host already sees the final choice
            // when it closes.
            Result = false;
            // With no CloseAction attached, the dialog stays open but Result still changes.
            CloseAction?.Invoke();
        }

        private void Leave()
        {
            // Only leaving is reported to analytics. Staying sends nothing.
            AnalysisServices.SendDataBuriedPoint("促销窗-关闭");

            Result = true;
            CloseAction?.Invoke();
        }
       
    }
}

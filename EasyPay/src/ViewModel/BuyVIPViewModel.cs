/*
 * Backs the VIP purchase dialog. It copies the shared account's login and privilege status into
 * its own properties, on the UI thread, whenever the account raises a status change, and it
 * rebuilds the purchase list from the account's privileges once they load. Purchase logs the user
 * in if needed, matches the selected entry back to a privilege item and buys it, directly on Win32
 * or through a QR code dialog elsewhere, then refreshes the account and sends analytics events.
 * The Is... flags are computed, so each setter that changes one of their inputs raises their names
 * by hand.
 */
using EasyPay.Model;
using EasyPay.Utils;
using EasyPay.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EasyPay.ViewModel
{
    public class BuyVIPViewModel : ViewModelBase, IDialogResultable<object>
    {
        private Platform currentPlatfrom;
        private LoginStatus loginStatus;

        public PrivilegeStatus getPrivilegeStatus;

        private double priceBeforeDiscount;
        /// <summary>
        /// True when the user is logged in and already VIP; Purchase only buys while this is false,
        /// so a VIP account can't buy again from here.
        /// </summary>
        public bool IsShowReadyBuy => UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;

        public Platform CurrentPlatfrom
        {
            get
            {
                return currentPlatfrom;
            }
            set
            {
                currentPlatfrom = value;
            }
        }


        /// <summary>
        /// A plain setter without Set: it raises only the two computed flags that read
        /// UserLoginStatus, not its own name.
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get
            {
                return loginStatus;
            }
            set
            {
                loginStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReadyBuy");
            }
        }

        /// <summary>
        /// Works the same way: a new status re-evaluates the progress, reload and privilege views.
        /// </summary>
        public PrivilegeStatus GetPrivilegeStatus
        {
            get
            {
                return getPrivilegeStatus;
            }
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }

        /// <summary>
        /// 优惠前的VIP价格
        /// </summary>
        public double PriceBeforeDiscount
        {
            get { return priceBeforeDiscount; }
            set { Set(ref priceBeforeDiscount, value); }
        }

        public RelayCommand LoadCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// Progress shows while either privileges or login are loading; a failed privilege load
        /// shows the reload view instead.
        /// </summary>
        public bool IsShowCircleProgress => GetPrivilegeStatus == PrivilegeStatus.Loading || UserLoginStatus == LoginStatus.Loading;
        public bool IsShowReloading => GetPrivilegeStatus == PrivilegeStatus.Fail;
        public bool IsShowVIPPrivilege => GetPrivilegeStatus == PrivilegeStatus.Suc;

        public bool IsShowSubcribe => CurrentPlatfrom == Platform.Win32;

        private bool purchaseDoubleClickPrevent;

        /// <summary>
        /// Setting it to true disables PurchaseCommand through CanPurchase until Purchase resets
        /// it, so a second click during an awaited purchase is ignored.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get { return purchaseDoubleClickPrevent; }
            set
            {
                purchaseDoubleClickPrevent = value;
                PurchaseCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand<string> PurchaseCommand { get; set; }

        public ObservableCollection<PurchaseItem> PurchaseItems { get; set; } = new ObservableCollection<PurchaseItem>();

        private PurchaseItem selectedPurchaseItem;

        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set
            {
                Set(ref selectedPurchaseItem, value);

                
                Console.WriteLine(value?.Price);
                // Re-evaluates CanPurchase so the buy button enables once an item is selected. The
                // null check is needed because the constructor can fill and select the list before
                // PurchaseCommand exists.
                PurchaseCommand?.RaiseCanExecuteChanged();
            }
        }

        public object Result { get; set; }

        public Action CloseAction { get; set; }

        public BuyVIPViewModel()
        {
            // The current status is read once before subscribing, so the dialog shows a login or
            // privilege load that finished before it opened; the handlers keep it updated
            // afterwards.
            CurrentPlatfrom = UserAccountHelper.DefaultAccount.CurrentPlatform;

            GetLoginMessage();
            GetPrivilegeMessage();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;

            PurchaseCommand = new RelayCommand<string>(Purchase, CanPurchase);
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
        }

        private async void OnLoaded()
        {
            AnalysisServices.SendDataBuriedPoint("VIP页面");

            // Privileges are fetched again only when the earlier load failed; on success or while
            // loading, nothing is requested from here.
            if (GetPrivilegeStatus == PrivilegeStatus.Fail)
            {
                // On Win32, IsShowDiscountNative comes down to the Win32 check, because
                // IsShowDiscount is already true there. The platform then picks which three item
                // codes are requested; Kingsoft and Qihu360 share one set, and any other platform
                // takes the default set.
                if (IsShowDiscountNative)
                {
                    switch (UserAccountHelper.CurrentPlatform)
                    {
                        case DataServicesPlatform.Huawei:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0054", "0055", "0056");
                            break;
                        case DataServicesPlatform.Tencent:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0058", "0059", "0060");
                            break;
                        case DataServicesPlatform.Lenovo:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0062", "0063", "0064");
                            break;
                        case DataServicesPlatform.Put:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0066", "0067", "0068");
                            break;
                        case DataServicesPlatform.Onlinedown:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0070", "0071", "0072");
                            break;
                        case DataServicesPlatform.Kingsoft:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0074", "0075", "0076");
                            break;
                        case DataServicesPlatform.Official:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0078", "0079", "0080");
                            break;
                        case DataServicesPlatform.Qihu360:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0074", "0075", "0076");
                            break;
                        default:
                            await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem("0082", "0083", "0084");
                            break;
                    }
                }
                else
                {
                    // Outside the discounted Win32 case the account loads its item list without
                    // codes.
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            GetPrivilegeMessage();
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        public void GetLoginMessage()
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so the raised
            // property changes reach the bindings there, whichever thread fired the status event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
            });
        }

        public void GetPrivilegeMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Purchase items are rebuilt only when the status is Suc; on Loading or Fail the
                // existing list stays as it is.
                GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentLPrivilegeStatus;
                if (GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    GeneratePrivilege();
                }
            });
        }

        /// <summary>
        /// 是否展示优惠：win32应用下，或商品以人民币计价时展示
        /// </summary>
        public bool IsShowDiscount => CurrentPlatfrom == Platform.Win32 || UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY";

        /// <summary>
        /// win32应用下展示优惠
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && CurrentPlatfrom == Platform.Win32;

        /// <summary>
        /// win10商城中展示优惠
        /// </summary>
        public bool IsShowDiscountMicrosoft => IsShowDiscount && CurrentPlatfrom == Platform.UWP;


        /// <summary>
        /// Does nothing while Privileges is null. Otherwise it raises the discount flags again,
        /// because they read Privileges, then clears the list and refills it in privilege order.
        /// </summary>
        public void GeneratePrivilege()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");

                PurchaseItems.Clear();
                foreach (var shopItem in UserAccountHelper.DefaultAccount.Privileges)
                {
                    // Win32 entries keep the server price and title unchanged; other platforms
                    // prefix the price with ￥ and localize the title by VIPType.
                    if (CurrentPlatfrom == Platform.Win32)
                    {
                        PurchaseItems.Add(new PurchaseItem()
                        {
                            Price = shopItem.Price,
                            Name = shopItem.Title,
                            StoreID = shopItem.Key,
                            VIPType = shopItem.VIPType,
                        });
                    }
                    else
                    {
                        var title = shopItem.Title;
                        //具体VIP等级，转为本地语言
                        if (shopItem.VIPType.HasValue)
                        {
                            // A VIPType other than 1, 7, 3, 12 or 13 keeps the server title.
                            switch (shopItem.VIPType.Value)
                            {
                                case 1:
                                    title = GetI18NString("VIP_Month");
                                    break;
     
                                case 7:
                                    title = GetI18NString("VIP_Week");
                                    break;
                                case 3:
                                    title = GetI18NString("VIP_Quarter");
                                    break;
                                case 12:
                                    title = GetI18NString("VIP_Year");
                                    break;
                                case 13:
                                    title = GetI18NString("VIP_Fever");
                                    break;
                            }
                        }

                        PurchaseItems.Add(new PurchaseItem()
                        {
                            Price = $"￥{shopItem.Price}",
                            Name = title,
                            StoreID = shopItem.Key,
                            VIPType = shopItem.VIPType,
                        });
                    }
                }

                // The first item becomes the recommended one and the selection; an empty list
                // leaves SelectedPurchaseItem null, which keeps PurchaseCommand disabled.
                var recommand = PurchaseItems.FirstOrDefault();
                if (recommand != null)
                {
                    recommand.IsRecommand = true;

                    //如果是win32下使用，展示的价格比真实价格多10元
                    if (IsShowDiscountNative)
                    {
                        // Example: a DisplayPrice of 18 or ￥18 parses to 18, is shown as ￥28 and
                        // sets PriceBeforeDiscount to 28. If parsing fails, the text becomes ￥28
                        // and PriceBeforeDiscount keeps its old value.
                        if (double.TryParse(recommand.DisplayPrice.Replace("￥", ""), out var result))
                        {
                            recommand.DisplayPrice = $"￥{result + 10}";
                            PriceBeforeDiscount = result + 10;
                        }
                        else
                        {
                            recommand.DisplayPrice = "￥28";
                        }
                    }
                }

                SelectedPurchaseItem = PurchaseItems.FirstOrDefault(v => v.IsRecommand);
            }
        }

        public async void Purchase(string arg)
        {
            // An empty arg marks a click from the VIP page and any other value a click from the
            // promotion window; arg only decides which analytics events are sent.
            if (string.IsNullOrEmpty(arg))
            {
                AnalysisServices.SendDataBuriedPoint("VIP页面-立即购买");
            }
            else
            {
                AnalysisServices.SendDataBuriedPoint("促销窗-立即购买");
            }

            PurchaseDoubleClickPrevent = true;

            // A logged-out user is asked to log in first: through a login dialog on Win32, or
            // through the account's own login flow elsewhere.
            if (UserLoginStatus == LoginStatus.Fail)
            {
                if (CurrentPlatfrom == Platform.Win32)
                {
                    await Dialog.Show<UserLogin>("BuyVIP")
                                    .Initialize<UserLoginViewModel>(v =>
                                    {
                                    })
                                    .GetResultAsync<bool>();
                }
                else
                {
                    await UserAccountHelper.DefaultAccount.UserLoginAsync();
                }
            }


            // The status is read again after the login step, so a login that has already updated
            // UserLoginStatus goes on to the purchase in the same click; otherwise the click ends
            // without buying.
            if (UserLoginStatus == LoginStatus.Suc && !IsShowReadyBuy)
            {
                // Win32 items hold the raw price and other items a ￥-prefixed one, so the prefix
                // is trimmed before comparing with the privilege price. Both the price and the key
                // must match, and no match gives null.
                var privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Price == SelectedPurchaseItem.Price.TrimStart('￥') && v.Key == SelectedPurchaseItem.StoreID);

                await DoPurchase(privilegeItem, arg);
            }

            // Reached on every completed path, including no login or no purchase, so the button is
            // enabled again.
            PurchaseDoubleClickPrevent = false;
        }

        private async Task DoPurchase(PrivilegeItem privilegeItem, string arg)
        {
            // Win32 buys directly and, on success, logs in again so the VIP state is refreshed.
            // Other platforms show a QR code dialog for the item and, whatever its result,
            // re-check the account, counting the sale only if the user is now VIP.
            if (UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.Win32)
            {
                var result = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                if (result.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(arg))
                    {
                        AnalysisServices.SendDataBuriedPoint("促销窗-购买成功");
                    }
                    //用户立即升级
                    await UserAccountHelper.DefaultAccount.UserLoginAsync();
                    SendDataBuiredPoint(privilegeItem);
                }
            }
            else
            {
                await Dialog.Show<QRCode>("BuyVIP").Initialize<QRCodeViewModel>(v =>
                {
                    v.Privilege = privilegeItem;
                }).GetResultAsync<object>();

                //获取结果后，再确权一次
                await UserAccountHelper.DefaultAccount.DefaultUserLoginAsync(false);
                if (UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    if (!string.IsNullOrEmpty(arg))
                    {
                        AnalysisServices.SendDataBuriedPoint("促销窗-购买成功");
                    }
                    SendDataBuiredPoint(privilegeItem);
                }
            }
        }

        /// <summary>
        /// arg is ignored; a purchase is allowed only with a selected item and no purchase in
        /// progress.
        /// </summary>
        public bool CanPurchase(string arg)
        {
            return SelectedPurchaseItem != null && !PurchaseDoubleClickPrevent;
        }

        public void SendDataBuiredPoint(PrivilegeItem item)
        {
            // Only VIPType 1, 7, 3, 12 and 13 send an event. Other values, or none, send nothing.
            switch (item.VIPType)
            {
                case 1:
                    AnalysisServices.SendDataBuriedPoint("购买月成功");
                    break;
     
                case 7:
                    AnalysisServices.SendDataBuriedPoint("购买周成功");
                    break;
                case 3:
                    AnalysisServices.SendDataBuriedPoint("购买季成功");
                    break;
                case 12:
                    AnalysisServices.SendDataBuriedPoint("购买年成功");
                    break;
                case 13:
                    AnalysisServices.SendDataBuriedPoint("购买永久成功");
                    break;
            }
        }


        /// <summary>
        /// 获取本地化字符串
        /// </summary>
        /// <param name="i18NKey"></param>
        /// <returns></returns>
        protected string GetI18NString(string i18NKey)
        {
            // Returns null for a blank key or one not in the application resources instead of
            // throwing, so a mapped VIP title can come out null.
            if (!string.IsNullOrWhiteSpace(i18NKey) && Application.Current.Resources.Contains(i18NKey))
            {
                return Application.Current.Resources[i18NKey].ToString();
            }
            return null;
        }

        public async void OnClose()
        {
            // The close event is sent before CloseAction is invoked, and invoking it does nothing
            // while the host has not set it.
            AnalysisServices.SendDataBuriedPoint("VIP页面-关闭");

            CloseAction?.Invoke();
        }
    }
}

/*
 * Implements the account with the Windows user and Microsoft Store APIs. GetUserLogin picks a
 * locally authenticated local user, builds a display name from that user's properties, and creates
 * a StoreContext for the user. It then treats the add-on licence with the latest expiry as the VIP
 * status. The product list and purchase both use that stored StoreContext, so login has to succeed
 * first. Purchase first binds the context to the process's main window and then requests the
 * purchase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Services.Store;
using Windows.System;

namespace EasyPay
{
    /// <summary>
    /// The constructor is internal, so code outside this assembly cannot create an instance
    /// directly.
    /// </summary>
    public class MicrosoftUserAccount : BaseUserAccount
    {
        internal MicrosoftUserAccount()
        {
        }

        private Windows.System.User microsoftUser { get; set; }

        /// <summary>
        /// Assigned only in GetUserLogin. Until then the product list and purchase have no context
        /// to call.
        /// </summary>
        private Windows.Services.Store.StoreContext microsoftStoreContext { get; set; }

        public override UserAccountType AccountType => UserAccountType.Mircosoft;

        // 获取所有权限道具
        private async Task<bool> DoGetAllPrivilegeItem()
        {
            try
            {
                // Status is set to Loading first. The catch below returns false without changing
                // it again.
                CurrentLPrivilegeStatus = PrivilegeStatus.Loading;


                List<PrivilegeItem> privilegeItems = new List<PrivilegeItem>();

                // 获取商品信息
                var result = await microsoftStoreContext.GetAssociatedStoreProductsAsync(new string[] { "Durable", "Consumable", "Subscription" });

                // Orders products by the first SKU's CustomDeveloperData, compared as text in
                // descending order. Each product is assumed to have at least one SKU.
                IOrderedEnumerable<KeyValuePair<string, Windows.Services.Store.StoreProduct>> orderedProducts = result.Products.OrderByDescending(x => x.Value.Skus[0].CustomDeveloperData);

                foreach (var item in orderedProducts)
                {
                    var product = item.Value;
                    privilegeItems.Add(new PrivilegeItem()
                    {
                        Key = product.StoreId,
                        Price = product.Price.FormattedRecurrencePrice,
                        Title = product.Title,
                        Unit = product.Price.CurrencyCode,
                    });

                }

                // Re-sorts by PrivilegeItem.CompareTo, which gives ascending parsed price. Because
                // OrderBy is stable, items with equal prices keep the CustomDeveloperData order
                // from above.
                Privileges = privilegeItems.OrderBy(v => v).ToArray();

                CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override Task<bool> GetAllPrivilegeItem(params string[] productCodes)
        {
            return DoGetAllPrivilegeItem();
        }

        // 购买权限
        private async Task<PayResult> DoPurchase(PrivilegeItem privilegeItem)
        {
            try
            {
                var result = await microsoftStoreContext.RequestPurchaseAsync(privilegeItem.Key);
                // A purchase counts as successful only when the status is Succeeded and no
                // extended error is present. Every other status, and any exception, yields
                // IsSuccess false, and SuccessMessage is never set.
                if (result.Status == StorePurchaseStatus.Succeeded && result.ExtendedError == null)
                {
                    return new PayResult
                    {
                        IsSuccess = true,
                        UserAccountType = UserAccountType.Mircosoft
                    };
                }

                return new PayResult
                {
                    IsSuccess = false,
                    UserAccountType = UserAccountType.Mircosoft
                };
            }
            catch (Exception)
            {
                return new PayResult
                {
                    IsSuccess = false,
                    UserAccountType = UserAccountType.Mircosoft
                };
            }
        }

        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // A desktop process has to give the StoreContext an owner window before the purchase
            // dialog can show. This call runs outside DoPurchase's try, so a failure here throws
            // from Purchase itself.
            AssociationWindow();
            return DoPurchase(privilegeItem);
        }

        // 微软账户登录
        private async Task<bool> GetUserLogin()
        {
            try
            {
                this.CurrentLoginStatus = LoginStatus.Loading;
                //绑定当前用户
                Windows.System.User[] users = (await Windows.System.User.FindAllAsync()).ToArray();

                // Takes the first user that is both locally authenticated and of type LocalUser.
                // If there is none, the login fails below.
                var user = users.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated && p.Type == UserType.LocalUser).FirstOrDefault();
                if (user != null)
                {
                    User = new UserInfo();
                    microsoftUser = user;
                    // 获取用户信息
                    var first = await microsoftUser.GetPropertyAsync("FirstName") as string;
                    var second = await microsoftUser.GetPropertyAsync("LastName") as string;
                    // A missing property becomes null through the "as string" cast and
                    // concatenates as empty, so the name can be just a space.
                    User.UserName = first + " " + second;
                    // 获取Store信息
                    microsoftStoreContext = StoreContext.GetForUser(microsoftUser);
                    var appLicense = await microsoftStoreContext.GetAppLicenseAsync();

                    // Null licences are skipped, and the one with the latest expiration comes
                    // first.
                    var orderedLicenses = appLicense.AddOnLicenses.Where(v => v.Value != null).OrderByDescending(x => x.Value.ExpirationDate.DateTime);
                    if (orderedLicenses != null && orderedLicenses.Count() > 0)
                    {
                        var product = orderedLicenses.First().Value;
                        // 获取订阅情况      
                        var isVIP = product.ExpirationDate.DateTime >= DateTime.Now.Date.AddDays(1);
                        if (isVIP)
                        {
                            User.IsVIP = true;
                            User.ExpiredDate = orderedLicenses.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd");                           
                        }
                    }
                    else
                    {
                        User.IsVIP = false;
                    }

                    this.CurrentLoginStatus = LoginStatus.Suc;
                    return true;
                }
                else
                {
                    this.CurrentLoginStatus = LoginStatus.Fail;
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override Task<bool> UserLoginAsync()
        {
            return GetUserLogin();
        }

        /// <summary>
        /// COM interop declaration of IInitializeWithWindow, which AssociationWindow uses to hand
        /// the window handle to the StoreContext.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }


        private void AssociationWindow()
        {
            var winrt = (IInitializeWithWindow)(object)microsoftStoreContext;
            IntPtr windowHandle = Process.GetCurrentProcess().MainWindowHandle;
            winrt.Initialize(windowHandle);
        }


        /// <summary>
        /// Logout changes no state and always reports false.
        /// </summary>
        public override bool UserLogoutAsync()
        {
            return false;
        }

        /// <summary>
        /// Runs the same login as UserLoginAsync.
        /// </summary>
        public override Task<bool> DefaultUserLoginAsync(bool isShowLoading = true)
        {
            return GetUserLogin();
        }
    }
}

/*
 * Drives EasyPay's account types and view models against a local pay service and a store whose
 * products and licences are set from each test. The static constructor fixes the package name,
 * channel and salt that every signed request uses. SignIn yields a fresh signed-in user for the
 * tests that need one. The tests share UserAccountHelper.DefaultAccount, AccountConfig and
 * StoreContext's static dictionaries, so a test that changes a shared value puts it back before it
 * returns. That covers the salt in a finally block and the store's dictionaries in another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyPay;
using EasyPay.JsonModel;
using EasyPay.Utils;
using EasyPay.ViewModel;
using RestSharp;
using Windows.Services.Store;
using Xunit;

namespace Tests
{
    public class EasyPayTests
    {
        /// <summary>
        /// A static constructor runs before any test of this class. Every request's sign is the MD5
        /// of package name, channel name, timestamp and salt, so these values must match what the
        /// pay server was started with, or each call is refused with 401.
        /// </summary>
        static EasyPayTests()
        {
            AccountConfig.Lantanex_AUTH_PackageName = "com.example.scanner";
            AccountConfig.Lantanex_ChannelName = "Huawei";
            AccountConfig.Lantanex_AUTH_Salt = Servers.Salt;
        }

        /// <summary>
        /// The cast throws if the default account is not a NationUserAccount. A new random
        /// authorization code makes the server create a new user and a new token, so no VIP time
        /// leaks in from another test.
        /// </summary>
        private static async Task<NationUserAccount> SignIn()
        {
            var account = (NationUserAccount)UserAccountHelper.DefaultAccount;
            account.SetWin32LoginType(() => LoginType.WeChat);
            account.AuthorizationCode = Guid.NewGuid().ToString("N");
            Assert.True(await account.UserLoginAsync());
            return account;
        }

        [Theory]
        [InlineData(LoginType.WeChat, "https://open.weixin.qq.com/", "https://www.appvendor.example/?code=wx1&state=STATE", "WeChat_wx1")]
        [InlineData(LoginType.Alipay, "https://openauth.alipay.com/", "https://pay.appvendor.example/appPay/api/authorize/callback/alipay?app_id=1&auth_code=ali1", "Alipay_ali1")]
        public async Task SignsInThroughTheLoginDialog(LoginType type, string page, string redirect, string userName)
        {
            var account = (NationUserAccount)UserAccountHelper.DefaultAccount;
            // Logging out first lets the status list start from a signed-out account; the returned
            // bool is not needed here.
            account.UserLogoutAsync();
            var statuses = new List<LoginStatus>();
            Action<LoginStatus> record = statuses.Add;
            account.CurrentLoginStatusChanged += record;
            var dialog = new UserLoginViewModel();
            // The dialog reports its outcome only through CloseAction, so the task completes with
            // dialog.Result when the dialog closes. SetResult would throw if CloseAction ran a
            // second time.
            var closed = new TaskCompletionSource<bool>();
            dialog.CloseAction = () => closed.SetResult(dialog.Result);

            dialog.SelectLoginTypeCommand.Execute(type);
            Assert.StartsWith(page, dialog.LoginUrl.AbsoluteUri);
            // The login page itself is expected to answer false. Only the redirect that carries
            // the code answers true and starts the sign-in.
            Assert.False(dialog.Navigating(dialog.LoginUrl));
            Assert.True(dialog.Navigating(new Uri(redirect)));

            Assert.True(await closed.Task);
            account.CurrentLoginStatusChanged -= record;
            // The server names a user loginType + "_" + code. The redirect "?code=wx1" therefore
            // gives "WeChat_wx1", and "auth_code=ali1" gives "Alipay_ali1".
            Assert.Equal(userName, account.User.UserName);
            // A new user's expiry is DateTime's default, which is never later than now, so IsVIP
            // is false.
            Assert.False(account.User.IsVIP);
            Assert.False(string.IsNullOrEmpty(account.accessToken));
            Assert.Equal(new[] { LoginStatus.Loading, LoginStatus.Suc }, statuses.ToArray());
        }

        [Fact]
        public async Task ListsTheChannelProductsInPriceOrder()
        {
            // Reading Servers.Pay is asserted non-null before anything else, so the server is up
            // before the first request.
            Assert.NotNull(Servers.Pay);
            var account = UserAccountHelper.DefaultAccount;
            var statuses = new List<PrivilegeStatus>();
            Action<PrivilegeStatus> record = statuses.Add;
            account.CurrentPrivilegeStatusChanged += record;

            // The price request needs no access token because the server answers getPrice before
            // it checks tokens, so no sign-in is needed.
            Assert.True(await account.GetAllPrivilegeItem("0054", "0055", "0056"));

            account.CurrentPrivilegeStatusChanged -= record;
            // The server returns the products in its own list order. The account reorders them by
            // price, and that puts the month (VIPType 1), quarter (3) and year (12) items first to
            // last.
            Assert.Equal(new[] { "0055", "0056", "0054" }, account.Privileges.Select(v => v.Key));
            Assert.Equal(new int?[] { 1, 3, 12 }, account.Privileges.Select(v => v.VIPType));
            Assert.All(account.Privileges, v => Assert.Equal("CNY", v.Unit));
            Assert.Equal(new[] { PrivilegeStatus.Loading, PrivilegeStatus.Suc }, statuses.ToArray());
        }

        [Theory]
        [InlineData(LoginType.WeChat, "weixin://")]
        [InlineData(LoginType.Alipay, "https://qr.alipay.example/")]
        public async Task TheRecheckAfterPayingFindsVIPOnceTheOrderIsPaid(LoginType payType, string linkStart)
        {
            var account = await SignIn();
            Assert.True(await account.GetAllPrivilegeItem("0054", "0055", "0056"));
            account.SetWin32PayType(() => payType);
            // After the price sort, Privileges[0] is "0055", the one-month product. Its pay link
            // starts with the weixin scheme or the Alipay host, depending on which path the pay
            // type selects.
            string link = await account.GetPayLinkAsync(account.Privileges[0]);
            Assert.StartsWith(linkStart, link);
            var statuses = new List<LoginStatus>();
            Action<LoginStatus> record = statuses.Add;
            account.CurrentLoginStatusChanged += record;

            Assert.True(await account.DefaultUserLoginAsync(false));
            // The order is still unpaid, so the re-check reports no VIP time.
            Assert.False(account.User.IsVIP);
            // The user's expiry is in the past, so MarkPaid counts from today. A VIPType of 1 adds
            // one month, which gives today plus one month as the expected ExpiredDate below.
            Servers.Pay.MarkPaid(link);
            Assert.True(await account.DefaultUserLoginAsync(false));

            account.CurrentLoginStatusChanged -= record;
            Assert.True(account.User.IsVIP);
            Assert.Equal(DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"), account.User.ExpiredDate);
            // Neither re-check passed through Loading, and Suc again raised nothing.
            Assert.Empty(statuses);
        }

        [Fact]
        public async Task ARefusedSignAnUnknownTokenAndLogoutEndInFail()
        {
            var account = await SignIn();
            var panel = new UserInfoViewModel();
            Assert.Equal(account.User.UserName, panel.UserName);

            // A wrong salt changes the computed sign, so the server answers 401 "sign error" to
            // every call. Both the privilege fetch and the token login must then end in Fail.
            AccountConfig.Lantanex_AUTH_Salt = "wrong salt";
            try
            {
                Assert.False(await account.GetAllPrivilegeItem("0054"));
                Assert.Equal(PrivilegeStatus.Fail, account.CurrentLPrivilegeStatus);
                Assert.False(await account.DefaultUserLoginAsync());
                Assert.Equal(LoginStatus.Fail, account.CurrentLoginStatus);
            }
            finally
            {
                // AccountConfig is static and shared, so the right salt is restored even when an
                // assertion above fails.
                AccountConfig.Lantanex_AUTH_Salt = Servers.Salt;
            }

            // The account deletion as AccountCancellationViewModel posts it leaves the token unknown.
            var request = new RestRequest("https://pay.paysvc.example/appPay/api/user/info/theCancellation", Method.POST, DataFormat.Json);
            request.AddJsonBody(new LantanexJsonModel { accessToken = account.accessToken });
            Assert.True(account.IsResultOK(new RestClient().Post<LantanexWrapPrivilegeJsonModel>(request)));
            // The server removed the token on cancellation, so it now answers 403 and the login
            // fails.
            Assert.True(await account.UserLoginAsync() == false && account.CurrentLoginStatus == LoginStatus.Fail);

            // Logout clears User and accessToken, and the info panel's UserName follows the
            // account to null. With no token left, the default login fails.
            Assert.True(account.UserLogoutAsync());
            Assert.Null(account.User);
            Assert.Null(account.accessToken);
            Assert.Null(panel.UserName);
            Assert.False(await account.DefaultUserLoginAsync());
        }

        [Fact]
        public async Task MicrosoftStoreSignsInTheLocalUserAndListsItsProducts()
        {
            var account = new MicrosoftUserAccount();
            try
            {
                // A licence that expires today does not make the user VIP, as the assertion below
                // shows.
                StoreContext.AddOnLicenses["9NTODAY"] = new StoreLicense { ExpirationDate = DateTime.Today };
                Assert.True(await account.UserLoginAsync());
                // The local user's name is FirstName + " " + LastName. The store user's LastName
                // is empty, so the expected name ends in a single space.
                Assert.Equal(Environment.UserName + " ", account.User.UserName);
                Assert.False(account.User.IsVIP);

                // A second licence two days out makes the user VIP, and ExpiredDate shows that
                // licence's date.
                StoreContext.AddOnLicenses["9NVIP"] = new StoreLicense { ExpirationDate = DateTime.Today.AddDays(2) };
                Assert.True(await account.DefaultUserLoginAsync());
                Assert.True(account.User.IsVIP);
                Assert.Equal(DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"), account.User.ExpiredDate);

                foreach (var product in new[] { "9NYEAR:$29.99 / year", "9NMONTH:$4.99 / month", "9NQUARTER:$10.5 / 3 months" })
                {
                    string[] parts = product.Split(':');
                    StoreContext.AssociatedProducts[parts[0]] = new StoreProduct
                    {
                        StoreId = parts[0],
                        Price = new StorePrice { FormattedRecurrencePrice = parts[1], CurrencyCode = "USD" },
                        Skus = new[] { new StoreSku { CustomDeveloperData = parts[0] } },
                    };
                }
                Assert.True(await account.GetAllPrivilegeItem());
                // The order is numeric, not by string: 4.99 < 10.5 < 29.99. A plain string
                // comparison would put "$10.5" before "$4.99".
                Assert.Equal(new[] { "9NMONTH", "9NQUARTER", "9NYEAR" }, account.Privileges.Select(v => v.Key));
                Assert.Equal("USD", account.Privileges[0].Unit);
            }
            finally
            {
                // The store dictionaries are static, so they are emptied even when an assertion
                // fails, and no later test sees these products or licences.
                StoreContext.AddOnLicenses.Clear();
                StoreContext.AssociatedProducts.Clear();
            }
        }

        [Fact]
        public void PrivilegeItemsOrderByTheirPriceWithUnpricedFirst()
        {
            var items = new[] { "10.5", "$4.99 / month", null, "9.99", "free" }.Select(v => new PrivilegeItem { Price = v });

            // A null price and the unparsable "free" sort before every number. The numbers then
            // sort by value, so "9.99" comes before "10.5" even with the currency text around
            // "$4.99".
            Assert.Equal(new[] { null, "free", "$4.99 / month", "9.99", "10.5" }, items.OrderBy(v => v).Select(v => v.Price));
            // Comparing an item with something that is not a PrivilegeItem gives a positive
            // result.
            Assert.True(new PrivilegeItem { Price = "1" }.CompareTo("not an item") > 0);
        }

        [Fact]
        public void TheLeavePromptStaysOrLeavesAndShowsTheNativeDiscount()
        {
            var prompt = new LeaveViewModel();
            int closed = 0;
            // Each command sets Result and closes the prompt once, which is why the count below is
            // 2.
            prompt.CloseAction = () => closed++;

            Assert.True(prompt.IsShowDiscountNative);
            Assert.False(prompt.IsShowDiscountMicrosoft);
            prompt.StayCommand.Execute(null);
            Assert.False(prompt.Result);
            prompt.LeaveCommand.Execute(null);
            Assert.True(prompt.Result);
            Assert.Equal(2, closed);
        }
    }
}

/*
 * Runs the third-party sign-in dialog. Choosing a type sets LoginUrl to that provider's web login
 * page, which the view shows. The view reports each navigation to Navigating. When the page
 * reaches the configured redirect address, the code in its query goes to SignIn, which passes it
 * to the account and then closes the dialog with Result set to the sign-in outcome. loginType is
 * kept between these calls, so the redirect address and query key that are checked belong to the
 * last chosen type.
 */
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using System.Linq;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 第三方登录对话框：选择微信或支付宝，显示其登录页，跳转到回调地址时取授权码登录。Result为登录是否成功
    /// </summary>
    public class UserLoginViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private LoginType loginType;

        private Uri loginUrl;

        /// <summary>
        /// 所选登录方式的登录页
        /// </summary>
        public Uri LoginUrl
        {
            get { return loginUrl; }
            set { Set(ref loginUrl, value); }
        }

        public RelayCommand<LoginType> SelectLoginTypeCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public UserLoginViewModel()
        {
            SelectLoginTypeCommand = new RelayCommand<LoginType>(SelectLoginType);
            CloseCommand = new RelayCommand(() => CloseAction?.Invoke());
        }

        private void SelectLoginType(LoginType type)
        {
            loginType = type;
            // Each login URL format is filled with the app id and then the escaped redirect
            // address, in that order.
            LoginUrl = type == LoginType.Alipay
                ? new Uri(string.Format(AccountConfig.ALILogin_WebURL, AccountConfig.ALILogin_WebURL_Arg_APPID, Uri.EscapeDataString(AccountConfig.ALILogin_WebURL_Arg_Redirect)))
                : new Uri(string.Format(AccountConfig.WeChatLogin_WebURL, AccountConfig.WeChatLogin_WebURL_Arg_APPID, Uri.EscapeDataString(AccountConfig.WeChatLogin_WebURL_Arg_Redirect)));
        }

        /// <summary>
        /// Called by the view when its page navigates. Returns true when the page went to the
        /// redirect address, which then carries the authorization code: the navigation is
        /// cancelled and the account signs in with that code.
        /// </summary>
        public bool Navigating(Uri uri)
        {
            string redirect = loginType == LoginType.Alipay ? AccountConfig.ALILogin_WebURL_Arg_Redirect : AccountConfig.WeChatLogin_WebURL_Arg_Redirect;
            // The prefix test ignores case, so the redirect's letters may differ in case from the
            // configured address.
            if (uri == null || !uri.AbsoluteUri.StartsWith(redirect, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string name = loginType == LoginType.Alipay ? "auth_code" : "code";
            // Take WeChat with the query "?code=ab%2Bc&state=1": the pairs are split on & and =,
            // "code" matches, and the value unescapes to "ab+c". A matching key with no "=" gives
            // an empty string, and no match gives null; SignIn ignores both.
            SignIn(uri.Query.TrimStart('?').Split('&').Select(v => v.Split('=')).Where(v => v[0] == name).Select(v => Uri.UnescapeDataString(v.ElementAtOrDefault(1) ?? "")).FirstOrDefault());
            // Returns true even when no code was found; SignIn still runs and closes the dialog.
            return true;
        }

        private async void SignIn(string code)
        {
            if (!string.IsNullOrEmpty(code) && UserAccountHelper.DefaultAccount is NationUserAccount account)
            {
                // Copied into a local, so the getter handed to the account keeps this value even
                // if loginType changes later.
                LoginType type = loginType;
                account.SetWin32LoginType(() => type);
                account.AuthorizationCode = code;
                Result = await account.UserLoginAsync();
            }
            // The dialog closes on every path; Result stays false when no code came or the account
            // isn't a NationUserAccount.
            CloseAction?.Invoke();
        }
    }
}

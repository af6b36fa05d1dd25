/*
 * Account that signs in, loads prices and pays through the payment server, using JSON POSTs made
 * with RestSharp. Every call goes through PostAsync and is judged by IsResultOK. Sign-in either
 * trades a one-shot authorization code or reuses the held access token, and SetUser turns a good
 * answer into User plus a token. Purchase opens the QR code dialog, which fetches the pay link
 * with GetPayLinkAsync, and afterwards re-reads the user by token to see whether VIP was granted.
 * accessToken is the shared state: SetUser sets it, UserLogoutAsync clears it, and token sign-in
 * and pay-link requests send it.
 */
using EasyPay.JsonModel;
using EasyPay.View;
using EasyPay.ViewModel;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using RestSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasyPay
{
    /// <summary>
    /// 国内账户：经由支付服务器，用微信或支付宝登录与支付
    /// </summary>
    public class NationUserAccount : BaseUserAccount
    {
        internal NationUserAccount()
        {
        }

        /// <summary>
        /// One client serves all requests; each call waits at most 30 seconds, since Timeout is in
        /// milliseconds.
        /// </summary>
        protected RestClient restClient = new RestClient() { Timeout = 30 * 1000 };

        /// <summary>
        /// 登录后服务器发放的令牌
        /// </summary>
        public string accessToken { get; private set; }

        /// <summary>
        /// UserLogin对话框交来的授权码，下一次登录用掉后清空
        /// </summary>
        public string AuthorizationCode { get; set; }

        public override UserAccountType AccountType => UserAccountType.Nation;

        /// <summary>
        /// True only when the call went through and the server's code says success.
        /// </summary>
        public bool IsResultOK(IRestResponse<LantanexWrapPrivilegeJsonModel> response)
        {
            // Fails on a transport error, a non-2xx status, a body that didn't deserialize, or any
            // server code other than 200.
            return response != null && response.IsSuccessful && response.Data != null && response.Data.code == LantanexWrapPrivilegeJsonModel.SuccessCode;
        }

        private Task<IRestResponse<LantanexWrapPrivilegeJsonModel>> PostAsync(string url, LantanexJsonModel body)
        {
            // sign is a getter, so its value is worked out from the model's fields when the body
            // is serialized here.
            var request = new RestRequest(url, Method.POST, DataFormat.Json);
            request.AddJsonBody(body);
            return restClient.ExecutePostAsync<LantanexWrapPrivilegeJsonModel>(request);
        }

        // 获取所有权限道具
        public override async Task<bool> GetAllPrivilegeItem(params string[] productCodes)
        {
            // Status goes to Loading before the request and ends at Fail or Suc on each path that
            // returns.
            CurrentLPrivilegeStatus = PrivilegeStatus.Loading;
            var response = await PostAsync(AccountConfig.Lantanex_GetPrice_URL, new LantanexJsonModel { productCodes = productCodes });
            if (!IsResultOK(response) || response.Data.prices == null)
            {
                CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                return false;
            }
            // Sorts with PrivilegeItem's default comparer, so the item type has to be comparable
            // once two or more prices come back.
            Privileges = response.Data.prices.OrderBy(v => v).ToArray();
            CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
            return true;
        }

        /// <summary>
        /// With a fresh authorization code, signs in with the type that SetWin32LoginType gave;
        /// without one, refreshes the signed-in user by token.
        /// </summary>
        public override async Task<bool> UserLoginAsync()
        {
            // The code is cleared before it is used, so it serves one attempt only; a later call
            // without a new code falls back to token sign-in.
            string code = AuthorizationCode;
            AuthorizationCode = null;
            if (string.IsNullOrEmpty(code))
            {
                return await DefaultUserLoginAsync();
            }
            CurrentLoginStatus = LoginStatus.Loading;
            // Sends the enum name, for example "Alipay"; if no login-type getter was set,
            // loginType is sent as null.
            return SetUser(await PostAsync(AccountConfig.Lantanex_GetUserInfo_URL, new LantanexJsonModel { loginType = GetLoginType?.Invoke().ToString(), code = code }));
        }

        /// <summary>
        /// Token sign-in with the held accessToken; isShowLoading false keeps the status from
        /// passing through Loading.
        /// </summary>
        public override async Task<bool> DefaultUserLoginAsync(bool isShowLoading = true)
        {
            // Without a token there is nothing to refresh, so the status becomes Fail and no
            // request is made.
            if (string.IsNullOrEmpty(accessToken))
            {
                CurrentLoginStatus = LoginStatus.Fail;
                return false;
            }
            // Purchase passes false, so the re-check after paying leaves the status as it was
            // until the answer arrives.
            if (isShowLoading)
            {
                CurrentLoginStatus = LoginStatus.Loading;
            }
            return SetUser(await PostAsync(AccountConfig.Lantanex_GetUserInfo_By_Token_URL, new LantanexJsonModel { accessToken = accessToken }));
        }

        private bool SetUser(IRestResponse<LantanexWrapPrivilegeJsonModel> response)
        {
            if (!IsResultOK(response))
            {
                CurrentLoginStatus = LoginStatus.Fail;
                return false;
            }
            // The token answer may omit accessToken, in which case the held one is kept.
            accessToken = response.Data.accessToken ?? accessToken;
            // ExpiredDate keeps only the day part, in yyyy-MM-dd form. A missing or unparsable
            // expireTime leaves it null, and TryParse uses the current culture.
            User = new UserInfo
            {
                UserName = response.Data.userName,
                IsVIP = response.Data.isVIP,
                ExpiredDate = DateTime.TryParse(response.Data.expireTime, out DateTime expiry) ? expiry.ToString("yyyy-MM-dd") : null,
            };
            CurrentLoginStatus = LoginStatus.Suc;
            return true;
        }

        /// <summary>
        /// 权限道具的支付链接，支付方式由SetWin32PayType给出；失败时为null
        /// </summary>
        public async Task<string> GetPayLinkAsync(PrivilegeItem privilegeItem)
        {
            // Any pay type other than Alipay, including when no getter is set, uses the WeChat
            // link.
            string url = GetPayType?.Invoke() == LoginType.Alipay ? AccountConfig.Lantanex_GetALIPayddLink_URL : AccountConfig.Lantanex_GetWeChatPayLink_URL;
            // A null item sends productKey as null rather than failing here.
            var response = await PostAsync(url, new LantanexJsonModel { accessToken = accessToken, productKey = privilegeItem?.Key });
            return IsResultOK(response) ? response.Data.payLink : null;
        }

        // 购买权限：扫码支付后再确权一次
        public override async Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // Waits until the QR dialog closes; the dialog's result object is ignored.
            await Dialog.Show<QRCode>("BuyVIP").Initialize<QRCodeViewModel>(v =>
            {
                v.Privilege = privilegeItem;
            }).GetResultAsync<object>();

            // If this refresh fails, User is left as it was, so IsSuccess reflects the earlier VIP
            // state.
            await DefaultUserLoginAsync(false);
            return new PayResult
            {
                IsSuccess = User != null && User.IsVIP,
                UserAccountType = AccountType
            };
        }

        public override bool UserLogoutAsync()
        {
            // Only local state is cleared; no request goes to the server.
            accessToken = null;
            User = null;
            CurrentLoginStatus = LoginStatus.Fail;
            return true;
        }
    }
}

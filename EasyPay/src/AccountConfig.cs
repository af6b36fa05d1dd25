/*
 * Holds the fixed endpoint addresses and the runtime-settable credentials that the account classes
 * use for third-party login, payment links and the backend price and user-info calls. The const
 * members are compiled in, while the static string fields start empty and are meant to be assigned
 * before any request that needs them.
 */
namespace EasyPay
{
    class AccountConfig
    {
        /// <summary>
        /// The two format slots take the app id and then the redirect address, so string.Format
        /// fills them in that order.
        /// </summary>
        public const string WeChatLogin_WebURL = "https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect";
        public const string WeChatLogin_WebURL_Arg_Redirect = "https://www.appvendor.example";
        public const string WeChatLogin_AUTHURL = "https://api.weixin.qq.com/sns/oauth2/access_token?grant_type=authorization_code";

        /// <summary>
        /// These are static rather than const so they can be assigned at runtime; each one starts
        /// empty.
        /// </summary>
        public static string WeChatLogin_WebURL_Arg_APPID = "";
        public static string WeChatLogin_AUTHURL_Arg_Secret = "";

        public const string WeChatPay_APPID_Pay = "YOUR_WECHAT_PAY_APPID";

        public const string ALILogin_WebURL = "https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_user&redirect_uri={1}";
        public const string ALILogin_WebURL_Arg_Redirect = "https://pay.appvendor.example/appPay/api/authorize/callback/alipay";

        public static string ALILogin_WebURL_Arg_APPID = "";

        /// <summary>
        /// Backend endpoints for price lookup, login, payment-code requests and token login, all
        /// under one base path.
        /// </summary>
        public const string Lantanex_GetPrice_URL = "https://pay.appvendor.example/appPay/api/pay/price/getPrice";
        public const string Lantanex_GetUserInfo_URL = "https://pay.appvendor.example/appPay/api/user/info/threePartiesLogin";
        public const string Lantanex_GetWeChatPayLink_URL = "https://pay.appvendor.example/appPay/api/weixin/order/getQrCode";
        public const string Lantanex_GetALIPayddLink_URL = "https://pay.appvendor.example/appPay/api/alipay/order/getQrCode";
        public const string Lantanex_GetUserInfo_By_Token_URL = "https://pay.appvendor.example/appPay/api/user/info/tokenLogin";

        public static string Lantanex_AUTH_PackageName = "";
        public static string Lantanex_AUTH_Salt = "";
        public static string Lantanex_ChannelName = "";
    }
}

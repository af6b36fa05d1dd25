/*
 * Request and response bodies for the payment server. Package, channel and the current Unix time
 * in seconds are filled from defaults when a request object is built, and sign is derived from
 * them. Each caller then sets only the fields its endpoint needs. NationUserAccount reads every
 * answer into the one response shape, which holds status code, message, token, user details, pay
 * link and price list.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// 支付服务器的请求体。包名、渠道与时间戳默认取自AccountConfig，sign由它们与盐值计算
    /// </summary>
    public class LantanexJsonModel
    {
        public string packageName { get; set; } = AccountConfig.Lantanex_AUTH_PackageName;

        public string channelName { get; set; } = AccountConfig.Lantanex_ChannelName;

        /// <summary>
        /// Taken when the object is constructed, not when it is sent; sign reads this same value on
        /// every access.
        /// </summary>
        public long timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public string accessToken { get; set; }

        /// <summary>
        /// 登录方式（WeChat、Alipay）与其授权码
        /// </summary>
        public string loginType { get; set; }

        public string code { get; set; }

        /// <summary>
        /// 查询价格的商品编号
        /// </summary>
        public string[] productCodes { get; set; }

        /// <summary>
        /// 下单的商品
        /// </summary>
        public string productKey { get; set; }

        /// <summary>
        /// MD5(packageName + channelName + timestamp + salt)，小写十六进制
        /// </summary>
        public string sign
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    // The timestamp is concatenated as decimal digits with no separators. For
                    // example, package "a", channel "b", time 123 and salt "s" hash the string
                    // "ab123s".
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(packageName + channelName + timestamp + AccountConfig.Lantanex_AUTH_Salt));
                    // BitConverter gives dash-separated upper-case pairs like "0A-FF"; dropping
                    // the dashes and lowering the case leaves 32 hex characters, such as "0aff…".
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }

    /// <summary>
    /// 支付服务器的应答；code为200时成功
    /// </summary>
    public class LantanexWrapPrivilegeJsonModel
    {
        public const int SuccessCode = 200;

        public int code { get; set; }

        public string msg { get; set; }

        public string accessToken { get; set; }

        public string userName { get; set; }

        public bool isVIP { get; set; }

        /// <summary>
        /// 会员到期时间，如 "2027-01-14 00:00:00"
        /// </summary>
        public string expireTime { get; set; }

        public string payLink { get; set; }

        public List<PrivilegeItem> prices { get; set; }
    }
}

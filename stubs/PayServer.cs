// Stand-in for the vendor's pay server (pay.appvendor.example, pay.paysvc.example), which can't
// be had here: a loopback service answering the calls that EasyPay's NationUserAccount and
// AccountCancellationViewModel make. It is started with the salt of the signs and the products it
// sells; it signs in any authorization code as a new user with a new token, refuses a request
// whose sign doesn't match the salt and an unknown token, and answers every order as unpaid until
// a test's own call to MarkPaid pays it. theCancellation deletes the user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class PayServer : LoopbackServer
    {
        public const int SuccessCode = 200;

        public class Product
        {
            public string Key { get; set; }

            public string Title { get; set; }

            public string Price { get; set; }

            public string Unit { get; set; }

            /// <summary>
            /// 1 month, 3 quarter, 7 week, 12 year, 13 for ever.
            /// </summary>
            public int VIPType { get; set; }
        }

        private class PayUser
        {
            public string Name;

            public DateTime Expire;
        }

        private readonly string salt;

        private readonly List<Product> products;

        private readonly Dictionary<string, PayUser> usersByToken = new Dictionary<string, PayUser>();

        private readonly Dictionary<string, KeyValuePair<PayUser, Product>> ordersByLink = new Dictionary<string, KeyValuePair<PayUser, Product>>();

        public PayServer(string salt, params Product[] products)
        {
            this.salt = salt;
            this.products = products.ToList();
        }

        /// <summary>
        /// Pays the order behind a pay link, as the user's scan and payment would.
        /// </summary>
        public void MarkPaid(string payLink)
        {
            lock (this)
            {
                var order = ordersByLink[payLink];
                PayUser user = order.Key;
                DateTime from = user.Expire > DateTime.Now ? user.Expire : DateTime.Today;
                int type = order.Value.VIPType;
                user.Expire = type == 7 ? from.AddDays(7) : type == 13 ? from.AddYears(100) : from.AddMonths(type);
            }
        }

        protected override object Answer(Uri url, string body)
        {
            JObject request = JObject.Parse(body);
            string sign;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes((string)request["packageName"] + (string)request["channelName"] + (string)request["timestamp"] + salt));
                sign = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
            if (sign != (string)request["sign"])
            {
                return Result(401, "sign error");
            }
            string path = url.AbsolutePath;
            if (path.EndsWith("/pay/price/getPrice"))
            {
                var codes = request["productCodes"]?.ToObject<string[]>() ?? new string[0];
                var answer = Result(SuccessCode, "success");
                answer["prices"] = JArray.FromObject(products.Where(v => codes.Contains(v.Key)));
                return answer;
            }
            if (path.EndsWith("/user/info/threePartiesLogin"))
            {
                string loginType = (string)request["loginType"], code = (string)request["code"];
                if ((loginType != "WeChat" && loginType != "Alipay") || string.IsNullOrEmpty(code))
                {
                    return Result(400, "authorization failed");
                }
                string token = Guid.NewGuid().ToString("N");
                usersByToken[token] = new PayUser { Name = loginType + "_" + code };
                return UserResult(token);
            }
            string accessToken = (string)request["accessToken"] ?? "";
            if (!usersByToken.ContainsKey(accessToken))
            {
                return Result(403, "token invalid");
            }
            if (path.EndsWith("/user/info/tokenLogin"))
            {
                return UserResult(accessToken);
            }
            if (path.EndsWith("/user/info/theCancellation"))
            {
                usersByToken.Remove(accessToken);
                return Result(SuccessCode, "success");
            }
            Product product = products.FirstOrDefault(v => v.Key == (string)request["productKey"]);
            if (product == null || !(path.EndsWith("/weixin/order/getQrCode") || path.EndsWith("/alipay/order/getQrCode")))
            {
                return Result(404, "not found");
            }
            string payLink = (path.Contains("/weixin/") ? "weixin://wxpay/bizpayurl?pr=" : "https://qr.alipay.example/") + Guid.NewGuid().ToString("N");
            ordersByLink[payLink] = new KeyValuePair<PayUser, Product>(usersByToken[accessToken], product);
            var result = Result(SuccessCode, "success");
            result["payLink"] = payLink;
            return result;
        }

        private static JObject Result(int code, string msg)
        {
            return new JObject { ["code"] = code, ["msg"] = msg };
        }

        private JObject UserResult(string token)
        {
            PayUser user = usersByToken[token];
            var result = Result(SuccessCode, "success");
            result["accessToken"] = token;
            result["userName"] = user.Name;
            result["isVIP"] = user.Expire > DateTime.Now;
            result["expireTime"] = user.Expire > DateTime.Now ? user.Expire.ToString("yyyy-MM-dd HH:mm:ss") : null;
            return result;
        }
    }
}

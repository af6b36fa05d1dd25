/*
 * Sends image bytes to Baidu's general text recognition through the Baidu AIP SDK and joins the
 * recognized words into one CRLF-separated string. The SDK client is built once in the static
 * constructor from APIKey and SecretKey, and every call shares it. A second, older path does the
 * HTTP work by hand. It fetches an OAuth access token with a client-credentials GET and pulls the
 * token out with a regular expression. It then posts a URL-encoded form body, built from the
 * request info's Args, to that info's URL with the token in the query string.
 */
using Baidu.Aip.Ocr;
using Newtonsoft.Json;
using Scanner_OCR_Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Scanner_OCR_Tool
{
    /// <summary>
    /// 百度OCR接口工具方法
    /// </summary>
    public static class BaiduOCRInterfaceTool
    {
        /// <summary>
        /// 百度申请的应用ID
        /// </summary>
        public static readonly string APPID = "YOUR_APP_ID";

        /// <summary>
        /// 百度申请的API Key
        /// </summary>
        public static readonly string APIKey = "YOUR_API_KEY";

        /// <summary>
        /// 百度申请的SecretKey
        /// </summary>
        public static readonly string SecretKey = "YOUR_SECRET_KEY";

        /// <summary>
        /// 百度OCR客户端
        /// </summary>
        private static Ocr BaiduOCR { get; set; }

        /// <summary>
        /// 获取access_token的Uri
        /// </summary>
        private static readonly string AccessTokenUri = @"https://aip.baidubce.com/oauth/2.0/token";

        /// <summary>
        /// 获取access_token的返回值的正则表达式
        /// </summary>
        private static readonly string AccessTokenRegex = @"(?<=access_token.:.)[^""]+";

        /// <summary>
        /// 构造方法
        /// </summary>
        static BaiduOCRInterfaceTool()
        {
            // The static constructor runs once, before the first use of any member. If the Ocr
            // constructor throws, every later use of this class fails with a
            // TypeInitializationException.
            BaiduOCR = new Ocr(APIKey, SecretKey);
        }

        /// <summary>
        /// 请求OCR接口(推荐使用)
        /// </summary>
        /// <param name="imageByte">图片的字节数据</param>
        /// <param name="arg">传给OCR接口的参数</param>
        public static bool RequestToOCRInterface(byte[] imageByte, Dictionary<string, object> arg, out string result, out int errorCode)
        {
            // Every path that returns sets errorCode from the response. True means error code 0,
            // even when result is null because no words array came back. False means a nonzero
            // code, and result is then null. SDK failures leave through the catch below.
            try
            {
                //通用文字识别
                JsonTools.JsonObject_ConvertResult convertResult = BaiduOCR.GeneralBasic(imageByte, arg).ToObject<JsonTools.JsonObject_ConvertResult>();
                // Newtonsoft matches JSON keys to these properties ignoring case, so error_code
                // fills Error_Code. A response with no error_code field leaves it at 0 and counts
                // as success.
                errorCode = convertResult.Error_Code;
                if (convertResult.Error_Code == 0)
                {
                    if (convertResult.Words_Result != null)
                    {
                        // Blank and whitespace-only entries are dropped, so the words "abc", " "
                        // and "def" give "abc\r\ndef".
                        result = String.Join("\r\n", convertResult.Words_Result.Where(v => !String.IsNullOrWhiteSpace(v.Words)). Select(v => v.Words));
                        return true;
                    }
                    else
                    {
                        // Success with no words array still returns true, so callers must handle a
                        // null result on the true path.
                        result = null;
                        return true;
                    }
                }
                else
                {
                    result = null;
                    return false;
                }
            }
            catch (Baidu.Aip.AipException)
            {
                // Any AipException from the SDK reaches callers as a WebException that carries
                // neither the original exception nor its message.
                throw new WebException();
            }
        }

        /// <summary>
        /// 获取Access_Token
        /// </summary>
        [Obsolete("不在使用自己的方式调用API,改为Baidu现成的SDK")]
        private static String GetAccessToken()
        {
            // The API key and secret go in the query string as client_id and client_secret under
            // the client_credentials grant.
            String authHost = AccessTokenUri + $@"?grant_type=client_credentials&client_id={APIKey}&client_secret={SecretKey}";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(authHost);
            request.Method = "get";
            //获取响应
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
            {
                string result = reader.ReadToEnd();
                // The lookbehind needs access_token, then any character, a colon and any
                // character, which covers the quotes in "access_token":". The match then runs up
                // to the next double quote, so a body containing "access_token":"abc123" yields
                // abc123.
                Regex regex = new Regex(AccessTokenRegex);
                // The token is taken as the characters after the access_token key up to its closing
                // quote, rather than by parsing the JSON.
                Match match = regex.Match(result);
                if (!match.Success)
                {
                    throw new Exception("读取网络数据异常");
                }
                return match.Value;
            }
        }

        /// <summary>
        /// 请求OCR接口(不推荐,已不再使用)
        /// </summary>
        /// <param name="baiduOCRInterfaceInfo">OCR接口的请求信息</param>
        [Obsolete("不在使用自己的方式调用API,改为Baidu现成的SDK")]
        public static String RequestToOCRInterface(BaiDuOCRInterfaceInfo baiduOCRInterfaceInfo)
        {
            // A fresh token is fetched on every call, which adds one more HTTP request before the
            // OCR request.
            String access_token = GetAccessToken();
            //Create Request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baiduOCRInterfaceInfo.RequestURL + $"?access_token={access_token}");
            request.Method = baiduOCRInterfaceInfo.RequestMethod;
            request.ContentType = baiduOCRInterfaceInfo.Content_Type;
            String bodyData = GetBaiDuOCRInterfaceInfoContent(baiduOCRInterfaceInfo);
            //request写入字节缓冲
            byte[] content = Encoding.UTF8.GetBytes(bodyData);
            // ContentLength is the UTF-8 byte count of the body and must be set before
            // GetRequestStream opens the request stream.
            request.ContentLength = content.Length;
            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(content, 0, content.Length);
            }
            //Get HttpResponse
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 获取body内容
        /// </summary>
        [Obsolete("不在使用自己的方式调用API,改为Baidu现成的SDK")]
        private static String GetBaiDuOCRInterfaceInfoContent(BaiDuOCRInterfaceInfo baiduOCRInterfaceInfo)
        {
            StringBuilder sb = new StringBuilder();
            // Example: Args image = a+b and language_type = CHN_ENG give
            // image=a%2Bb&language_type=CHN_ENG. Keys are written unencoded, and empty Args give
            // an empty body.
            foreach (KeyValuePair<String, String> t in baiduOCRInterfaceInfo.Args)
            {
                // Pairs are joined with '&' and each value is URL-encoded.
                if (sb.Length > 0)
                    sb.Append("&");
                sb.Append(t.Key + "=" + WebUtility.UrlEncode(t.Value));
            }
            return sb.ToString();
        }
    }
}

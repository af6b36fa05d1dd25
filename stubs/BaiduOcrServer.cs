// Stand-in for the Baidu OCR cloud (aip.baidubce.com), which can't be reached here: a loopback
// service speaking the part of its protocol that the Baidu.AI SDK and the request-info overload
// of BaiduOCRInterfaceTool use. The token call issues tokens of the service's dotted form;
// general_basic hands the image to Debian's tesseract and answers its lines as words_result, or
// error_code and error_msg for a bad token or an image it can't read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Stubs
{
    public class BaiduOcrServer : LoopbackServer
    {
        private readonly HashSet<string> tokens = new HashSet<string>();

        private readonly Random random = new Random();

        protected override object Answer(Uri url, string body)
        {
            if (url.AbsolutePath == "/oauth/2.0/token")
            {
                string token = $"24.{Guid.NewGuid():N}.2592000.{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.282335-{random.Next(1000000000, int.MaxValue)}";
                tokens.Add(token);
                return new Dictionary<string, object>
                {
                    { "access_token", token },
                    { "expires_in", 2592000 },
                    { "scope", "public brain_all_scope brain_ocr_general_basic" },
                    { "session_key", Guid.NewGuid().ToString("N") },
                    { "session_secret", Guid.NewGuid().ToString("N") },
                    { "refresh_token", "25" + token.Substring(2) },
                };
            }
            if (url.AbsolutePath != "/rest/2.0/ocr/v1/general_basic")
            {
                return Error(3, "Unsupported openapi method");
            }
            if (!tokens.Contains(Field(url.Query, "access_token") ?? ""))
            {
                return Error(110, "Access token invalid or no longer valid");
            }
            List<string> lines = Recognise(Field(body, "image"));
            if (lines == null)
            {
                return Error(216201, "image format error");
            }
            return new Dictionary<string, object>
            {
                { "log_id", random.Next() },
                { "words_result_num", lines.Count },
                { "words_result", lines.Select(v => new Dictionary<string, string> { { "words", v } }) },
            };
        }

        private static Dictionary<string, object> Error(int code, string message)
        {
            return new Dictionary<string, object> { { "error_code", code }, { "error_msg", message }, { "log_id", 0 } };
        }

        /// <summary>
        /// The lines that tesseract reads from the base64 image, or null when it can't read it.
        /// </summary>
        private static List<string> Recognise(string base64)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Convert.FromBase64String(base64 ?? ""));
                var start = new ProcessStartInfo("tesseract", $"\"{file}\" stdout")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (Process process = Process.Start(start))
                {
                    process.StandardError.ReadToEndAsync();
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 ? text.Split('\n').Select(v => v.TrimEnd('\r')).ToList() : null;
                }
            }
            catch (FormatException)
            {
                return null;
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

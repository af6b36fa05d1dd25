/*
 * Runs the OCR tool's helpers: recognition through the SDK against a local OCR service, JSON
 * binding, app settings, export to text, Word and PDF, image checks, the platform check and badge
 * overlay. TextImage draws text into a PNG that the recognition tests send. The settings test and
 * the PDF test change shared state on disk, namely the config file and a font file. The settings
 * test writes its value back at the end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Emgu.CV;
using Emgu.CV.Structure;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Scanner_OCR_Model;
using Scanner_OCR_Tool;
using Xunit;

namespace Tests
{
    public class ScannerOCRToolTests
    {
        /// <summary>
        /// Draws black text on a white 600×200 canvas and returns its PNG bytes. Lines start 70
        /// pixels apart from y = 30, so two lines at y = 30 and 100 fit well inside the canvas.
        /// </summary>
        private static byte[] TextImage(params string[] lines)
        {
            using (var bitmap = new Bitmap(600, 200))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 28))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    graphics.DrawString(lines[i], font, Brushes.Black, 20, 30 + i * 70);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void RecognisesTheLinesOfAnImageThroughTheSdk()
        {
            Assert.NotNull(Servers.Ocr);
            // The recognised lines come back joined with CRLF, and error code 0 signals success.
            bool ok = BaiduOCRInterfaceTool.RequestToOCRInterface(TextImage("HELLO WORLD", "SECOND LINE"), new Dictionary<string, object>(), out string result, out int errorCode);

            Assert.True(ok);
            Assert.Equal(0, errorCode);
            Assert.Equal("HELLO WORLD\r\nSECOND LINE", result);
        }

        [Fact]
        public void AServiceErrorGivesFalseAndItsCode()
        {
            Assert.NotNull(Servers.Ocr);
            // Four bytes that form no image make the service answer with an error. The method
            // returns false, leaves result null and passes on the service's error code.
            bool ok = BaiduOCRInterfaceTool.RequestToOCRInterface(new byte[] { 1, 2, 3, 4 }, new Dictionary<string, object>(), out string result, out int errorCode);

            Assert.False(ok);
            Assert.Equal(216201, errorCode);
            Assert.Null(result);
        }

#pragma warning disable CS0618
        /// <summary>
        /// The request-info overload is marked obsolete, so CS0618 is suppressed around this test
        /// only. This overload returns the service's raw JSON, which JsonTools then parses.
        /// </summary>
        [Fact]
        public void TheRequestInfoOverloadAnswersTheServiceJson()
        {
            Assert.NotNull(Servers.Ocr);
            var info = new BaiDuOCRInterfaceInfo
            {
                RequestURL = "https://aip.baidubce.com/rest/2.0/ocr/v1/general_basic",
                RequestMethod = "POST",
                Content_Type = "application/x-www-form-urlencoded",
                Args = new Dictionary<string, string>
                {
                    { "image", Convert.ToBase64String(TextImage("OVERLOAD TEXT")) },
                    { "language_type", "ENG" },
                },
            };

            var answer = JsonTools.StringToImageConvertResultJsonObject(BaiduOCRInterfaceTool.RequestToOCRInterface(info));

            Assert.Equal(0, answer.Error_Code);
            Assert.Contains("OVERLOAD TEXT", answer.Words_Result.Select(v => v.Words));
        }
#pragma warning restore CS0618

        [Fact]
        public void JsonToolsBindTheSnakeCaseFields()
        {
            // The snake_case keys bind to the underscored properties: log_id goes to Log_ID and
            // error_msg to Error_Msg.
            var result = JsonTools.StringToImageConvertResultJsonObject("{\"log_id\":42,\"words_result_num\":1,\"words_result\":[{\"words\":\"abc\"}],\"error_code\":17,\"error_msg\":\"Open api daily request limit reached\"}");
            var token = JsonTools.StringToAccessTokenJsonObject("{\"access_token\":\"24.x\",\"expires_in\":2592000,\"refresh_token\":\"25.y\",\"session_key\":\"k\",\"error_description\":\"none\"}");

            Assert.Equal(42, result.Log_ID);
            Assert.Equal(1, result.Words_Result_Num);
            Assert.Equal("abc", result.Words_Result.Single().Words);
            Assert.Equal(17, result.Error_Code);
            Assert.Equal("Open api daily request limit reached", result.Error_Msg);
            Assert.Equal("24.x", token.Access_Token);
            Assert.Equal(2592000, token.Expires_In);
            Assert.Equal("25.y", token.Refresh_Token);
            Assert.Equal("none", token.Error_Description);
        }

        [Fact]
        public void ConfigurationHelperChangesOnlyExistingKeys()
        {
            // RecognizeCount is 3 in the config file. A missing key and a blank key both give
            // int's default, 0.
            Assert.Equal(3, ConfigurationHelper.GetAppSetting("RecognizeCount", int.Parse));
            Assert.Equal(0, ConfigurationHelper.GetAppSetting("UnknownKey", int.Parse));
            Assert.Equal(0, ConfigurationHelper.GetAppSetting(" ", int.Parse));

            ConfigurationHelper.SetAppSetting("RecognizeCount", "7");
            // Setting a key that is not in the file adds nothing, so UnknownKey is still absent
            // when the file is read back.
            ConfigurationHelper.SetAppSetting("UnknownKey", "8");

            // Mono's RefreshSection keeps AppSettings cached, so the saved file is read back.
            var settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("7", settings["RecognizeCount"].Value);
            Assert.Null(settings["UnknownKey"]);
            // Writes the original value back, so the saved config file is left as the other tests
            // expect.
            ConfigurationHelper.SetAppSetting("RecognizeCount", "3");
        }

        [Fact]
        public void ExportsTextWordAndPdf()
        {
            string content = "第一行 first\r\nsecond";
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);

            SaveFileTool.SaveAsText(Path.Combine(dir, "a.txt"), content);
            // SaveAsText adds one line ending after the content.
            Assert.Equal(content + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "a.txt")));

            SaveFileTool.SaveAsWord(Path.Combine(dir, "a.docx"), content);
            using (var word = WordprocessingDocument.Open(Path.Combine(dir, "a.docx"), false))
            {
                // The Word file holds a single paragraph. The CRLF splits the content into two
                // Text elements inside it.
                var paragraph = word.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Single();
                Assert.Equal(new[] { "第一行 first", "second" }, paragraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().Select(v => v.Text));
            }

            // SaveAsPDF opens C:\Windows\Fonts\SIMSUN.TTC, an ordinary relative file name here.
            File.Copy("/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc", @"C:\Windows\Fonts\SIMSUN.TTC", true);
            SaveFileTool.SaveAsPDF(Path.Combine(dir, "a.pdf"), content);
            var pdf = new PdfReader(Path.Combine(dir, "a.pdf"));
            Assert.Equal(1, pdf.NumberOfPages);
            var fonts = pdf.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
            var font = fonts.GetAsDict(fonts.Keys.Cast<PdfName>().Single());
            // A Type0 font with Identity-H encoding shows that the copied font was embedded for
            // the Chinese text. That is why its BaseFont name contains WenQuanYi.
            Assert.Equal(PdfName.Type0, font.GetAsName(PdfName.Subtype));
            Assert.Equal("/Identity-H", font.GetAsName(PdfName.Encoding).ToString());
            Assert.Contains("WenQuanYi", font.GetAsName(PdfName.Basefont).ToString());
            pdf.Close();
            // The temp folder is deleted at the end, and the copied font file stays in place.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TellsADamagedImage()
        {
            // A PNG from TextImage passes. The byte arrays and headers that follow fix which
            // leading bytes count as an image.
            Assert.False(BitmapTool.IsImageDamage(TextImage("PNG")));
            Assert.False(BitmapTool.IsImageDamage(new byte[] { 255, 216, 255, 224, 0, 16 }));
            Assert.False(BitmapTool.IsImageDamage(new byte[] { 255, 216, 255, 225 }));
            Assert.False(BitmapTool.IsImageDamage(new byte[] { 73, 73, 42, 0 }));
            Assert.False(BitmapTool.IsImageDamage(System.Text.Encoding.ASCII.GetBytes("GIF89a")));
            Assert.False(BitmapTool.IsImageDamage(System.Text.Encoding.ASCII.GetBytes("BM")));
            // A PDF header, a three-byte array and an empty array all count as damaged.
            Assert.True(BitmapTool.IsImageDamage(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4")));
            Assert.True(BitmapTool.IsImageDamage(new byte[] { 137, 80, 78 }));
            Assert.True(BitmapTool.IsImageDamage(new byte[0]));
        }

        [Fact]
        public void PlatformHelperAnswersWin32OnTheFramework()
        {
            // In this test process the helper reports a Win32 program and not a UWP one.
            Assert.True(new PlatformHelper().IsWin32Program());
            Assert.False(new PlatformHelper().IsUWPProgram());
        }

        [Fact]
        public void ImageOverlayCopiesTheNonBlackBadgePixels()
        {
            // Data is indexed [row, column, channel]. Badge pixel (0,0) is set to 200, 10, 20,
            // 255, and the others start all zero, which counts as black.
            var badge = new Image<Rgba, byte>(new Size(2, 2));
            badge.Data[0, 0, 0] = 200;
            badge.Data[0, 0, 1] = 10;
            badge.Data[0, 0, 2] = 20;
            badge.Data[0, 0, 3] = 255;
            // Lands past the right edge of the background.
            badge.Data[1, 1, 0] = 50;
            var background = new Image<Rgba, byte>(new Size(3, 3));
            // Under the black badge pixel, which is skipped.
            background.Data[2, 2, 1] = 99;

            // The overlay maps badge [r, c] to background [r + 1, c + 2]. Badge (0,0) lands on
            // [1,2], (1,1) would land on column 3, which is outside the 3-wide background, and
            // (1,0) is black and skipped.
            BitmapTool.ImageOverlay(badge, background, 1, 2);

            Assert.Equal(new byte[] { 200, 10, 20, 255 }, Enumerable.Range(0, 4).Select(c => background.Data[1, 2, c]));
            Assert.Equal(99, background.Data[2, 2, 1]);
        }
    }
}

using System.IO;
using Xceed.Document.NET;
using Xceed.Words.NET;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Font = iTextSharp.text.Font;

namespace Scanner_OCR_Tool
{
    /// <summary>
    /// 保存文件工具类
    /// </summary>
    public class SaveFileTool
    {
        /// <summary>
        /// 文本文件
        /// </summary>
        public static void SaveAsText(string path, string content)
        {
            using (FileStream fs = File.Create(path))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // WriteLine adds a trailing newline after the content; StreamWriter writes
                    // UTF-8 without a byte order mark.
                    sw.WriteLine(content);
                    sw.Flush( );
                }
            }
        }

        /// <summary>
        /// Word文件
        /// </summary>
        public static void SaveAsWord(string path, string content)
        {
            using (DocX doc = DocX.Create(path, DocumentTypes.Document))
            {
                // All content, line breaks included, goes into one paragraph.
                doc.InsertParagraph( ).Append(content);
                doc.Save( );
            }
        }

        /// <summary>
        /// PDF文件
        /// </summary>
        public static void SaveAsPDF(string path, string content)
        {
            using (iTextSharp.text.Document doc = new iTextSharp.text.Document( ))
            {
                // Index 1 selects the second face inside the TrueType collection; Identity-H
                // encoding lets Chinese characters be written. This path exists only on Windows
                // with that font installed. The font is loaded first, so a missing font throws
                // before the output file is opened.
                BaseFont baseFont = BaseFont.CreateFont(@"C:\Windows\Fonts\SIMSUN.TTC,1", BaseFont.IDENTITY_H, false);
                Font font = new Font(baseFont, 12);
                // The FileStream is handed to the PdfWriter, which closes it when the document
                // closes.
                PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));
                doc.Open( );
                doc.Add(new iTextSharp.text.Paragraph(content, font));
                doc.Close( );
            }
        }
    }
}

// Stand-in for DocX (Xceed.Words.NET / Xceed.Document.NET, not served here): the members that
// SaveFileTool.SaveAsWord calls. It hands on to DocumentFormat.OpenXml, which writes a real .docx.
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Document.NET
{
    public enum DocumentTypes
    {
        Document,
        Template
    }

    public class Paragraph
    {
        internal readonly W.Paragraph Element = new W.Paragraph();

        /// <summary>
        /// Appends text to the paragraph; each line break becomes a break inside the same paragraph.
        /// </summary>
        public Paragraph Append(string text)
        {
            var run = new W.Run();
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.Append(new W.Break());
                }
                run.Append(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            Element.Append(run);
            return this;
        }
    }
}

namespace Xceed.Words.NET
{
    using Xceed.Document.NET;

    public class DocX : IDisposable
    {
        private readonly string path;
        private readonly DocumentTypes type;
        private readonly List<Paragraph> paragraphs = new List<Paragraph>();

        private DocX(string path, DocumentTypes type)
        {
            this.path = path;
            this.type = type;
        }

        public static DocX Create(string filename, DocumentTypes documentType = DocumentTypes.Document)
        {
            return new DocX(filename, documentType);
        }

        public Paragraph InsertParagraph()
        {
            var paragraph = new Paragraph();
            paragraphs.Add(paragraph);
            return paragraph;
        }

        public void Save()
        {
            var kind = type == DocumentTypes.Template ? WordprocessingDocumentType.Template : WordprocessingDocumentType.Document;
            using (WordprocessingDocument document = WordprocessingDocument.Create(path, kind))
            {
                var body = new W.Body();
                foreach (var paragraph in paragraphs)
                {
                    body.Append(paragraph.Element.CloneNode(true));
                }
                document.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike DocX, which releases the document it holds;
        /// the file is written only by Save.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

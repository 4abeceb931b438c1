// Stands in for the HtmlToOpenXml library (namespace NotesFor.HtmlToOpenXml), which no registry serves: the HtmlConverter members that the e-mail Word export calls.
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace NotesFor.HtmlToOpenXml
{
    /// <summary>
    /// Writes an HTML fragment into a Word document's body as paragraphs: block elements (p, div,
    /// br, li, tr, table, lists, headings) start a new paragraph, b/strong, i/em and u format the
    /// text inside them, and head, style, script and comments are left out.
    /// </summary>
    public class HtmlConverter
    {
        private static readonly Regex Hidden = new Regex(@"<(head|style|script)\b.*?</\1\s*>|<!--.*?-->", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Token = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+");
        private static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "br", "li", "tr", "table", "ul", "ol", "h1", "h2", "h3", "h4", "h5", "h6" };
        private readonly MainDocumentPart mainPart;

        public HtmlConverter(MainDocumentPart mainPart)
        {
            this.mainPart = mainPart;
        }

        public void ParseHtml(string html)
        {
            var body = mainPart.Document.Body;
            var paragraph = new Paragraph();
            int bold = 0, italic = 0, underline = 0;
            foreach (Match token in Token.Matches(Hidden.Replace(html ?? "", "")))
            {
                var tag = token.Groups[2].Value.ToLowerInvariant();
                var step = token.Groups[1].Value == "/" ? -1 : 1;
                if (tag.Length == 0)
                {
                    var text = WebUtility.HtmlDecode(Regex.Replace(token.Value, @"\s+", " "));
                    if (!paragraph.HasChildren && text.Trim().Length == 0)
                        continue;
                    var format = new RunProperties();
                    if (bold > 0) format.Append(new Bold());
                    if (italic > 0) format.Append(new Italic());
                    if (underline > 0) format.Append(new Underline { Val = UnderlineValues.Single });
                    paragraph.Append(new Run(format, new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
                }
                else if (Blocks.Contains(tag))
                {
                    if (paragraph.HasChildren)
                    {
                        body.Append(paragraph);
                        paragraph = new Paragraph();
                    }
                }
                else if (tag == "b" || tag == "strong") bold += step;
                else if (tag == "i" || tag == "em") italic += step;
                else if (tag == "u") underline += step;
            }
            if (paragraph.HasChildren)
                body.Append(paragraph);
        }
    }
}

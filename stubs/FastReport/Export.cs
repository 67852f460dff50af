// Stand-in for the FastReport .NET library's exports (not served by any registry here): each writes
// the prepared pages as a plain file of its format.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;

namespace FastReport.Export
{
    internal static class ExportUtils
    {
        internal static IEnumerable<string[]> Lines(Report report)
        {
            return report.PreparedPages.SelectMany(page => page);
        }

        internal static string Xml(IEnumerable<string[]> lines, string row, string cell)
        {
            return string.Concat(lines.Select(line => "<" + row + ">" + string.Concat(line.Select(text => string.Format(cell, SecurityElement.Escape(text)))) + "</" + row + ">\n"));
        }

        /// <summary>
        /// Office Open XML package from pairs of part name and text
        /// </summary>
        internal static void Zip(string fileName, params string[] parts)
        {
            using (ZipArchive zip = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
                for (int i = 0; i < parts.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(parts[i]).Open()))
                        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + parts[i + 1]);
        }

        internal static string Relationships(string type, IEnumerable<string> targets)
        {
            return "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                + string.Concat(targets.Select((target, i) => "<Relationship Id=\"rId" + (i + 1) + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/" + type + "\" Target=\"" + target + "\"/>"))
                + "</Relationships>";
        }

        internal static string ContentTypes(string overrides)
        {
            return "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" + overrides + "</Types>";
        }

        internal static string Override(string partName, string contentType)
        {
            return "<Override PartName=\"/" + partName + "\" ContentType=\"application/vnd.openxmlformats-officedocument." + contentType + "+xml\"/>";
        }
    }
}

namespace FastReport.Export.Pdf
{
    /// <summary>
    /// This stub draws each page as a 1654 by 2338 JPEG stretched over a 595 by 842 point page, so
    /// the PDF holds no text of its own. FastReport's PDF export, by contrast, writes text and
    /// shapes as PDF content.
    /// </summary>
    public class PDFExport
    {
        /// <summary>
        /// Each page drawn as a JPEG image on an A4 page
        /// </summary>
        public void Export(Report report, string fileName)
        {
            int pageCount = report.PreparedPages.Count;
            List<long> offsets = new List<long>();
            using (FileStream pdf = File.Create(fileName))
            {
                Action<string> write = text => pdf.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                Action<string> obj = text => { offsets.Add(pdf.Position); write(offsets.Count + " 0 obj\n" + text); };
                write("%PDF-1.4\n");
                obj("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                obj("<< /Type /Pages /Count " + pageCount + " /Kids [" + string.Concat(Enumerable.Range(0, pageCount).Select(i => (3 + 3 * i) + " 0 R ")) + "] >>\nendobj\n");
                for (int i = 0; i < pageCount; i++)
                {
                    byte[] jpeg;
                    using (Bitmap image = report.DrawPages(i, 1))
                    using (MemoryStream stream = new MemoryStream())
                    {
                        image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        jpeg = stream.ToArray();
                    }
                    string content = "q 595 0 0 842 0 0 cm /Im0 Do Q";
                    obj("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /XObject << /Im0 " + (5 + 3 * i) + " 0 R >> >> /Contents " + (4 + 3 * i) + " 0 R >>\nendobj\n");
                    obj("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream\nendobj\n");
                    obj("<< /Type /XObject /Subtype /Image /Width 1654 /Height 2338 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n");
                    pdf.Write(jpeg, 0, jpeg.Length);
                    write("\nendstream\nendobj\n");
                }
                long xref = pdf.Position;
                write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(offset => offset.ToString("D10") + " 00000 n \n")));
                write("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }
    }
}

namespace FastReport.Export.Html
{
    public class HTMLExport
    {
        public void Export(Report report, string fileName)
        {
            File.WriteAllText(fileName, "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n"
                + string.Join("<hr>\n", report.PreparedPages.Select(page => "<table>\n" + ExportUtils.Xml(page, "tr", "<td>{0}</td>") + "</table>\n"))
                + "</body></html>\n");
        }
    }
}

namespace FastReport.Export.RichText
{
    public class RTFExport
    {
        public void Export(Report report, string fileName)
        {
            Func<string, string> escape = text => string.Concat(text.Select(c => c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString()));
            File.WriteAllText(fileName, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\n"
                + string.Join("\\page\n", report.PreparedPages.Select(page => string.Concat(page.Select(line => string.Join("\\tab ", line.Select(escape)) + "\\par\n"))))
                + "}\n", Encoding.ASCII);
        }
    }
}

namespace FastReport.Export.Xml
{
    /// <summary>
    /// Excel 2003 XML workbook
    /// </summary>
    public class XMLExport
    {
        public void Export(Report report, string fileName)
        {
            File.WriteAllText(fileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n"
                + "<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n<Worksheet ss:Name=\"Report\"><Table>\n"
                + ExportUtils.Xml(ExportUtils.Lines(report), "Row", "<Cell><Data ss:Type=\"String\">{0}</Data></Cell>")
                + "</Table></Worksheet></Workbook>\n");
        }
    }
}

namespace FastReport.Export.OoXML
{
    public class Excel2007Export
    {
        public void Export(Report report, string fileName)
        {
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            ExportUtils.Zip(fileName,
                "[Content_Types].xml", ExportUtils.ContentTypes(ExportUtils.Override("xl/workbook.xml", "spreadsheetml.sheet.main") + ExportUtils.Override("xl/worksheets/sheet1.xml", "spreadsheetml.worksheet")),
                "_rels/.rels", ExportUtils.Relationships("officeDocument", new[] { "xl/workbook.xml" }),
                "xl/workbook.xml", "<workbook xmlns=\"" + main + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Report\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
                "xl/_rels/workbook.xml.rels", ExportUtils.Relationships("worksheet", new[] { "worksheets/sheet1.xml" }),
                "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + main + "\"><sheetData>\n" + ExportUtils.Xml(ExportUtils.Lines(report), "row", "<c t=\"inlineStr\"><is><t>{0}</t></is></c>") + "</sheetData></worksheet>");
        }
    }

    /// <summary>
    /// A slide of text a page
    /// </summary>
    public class PowerPoint2007Export
    {
        public void Export(Report report, string fileName)
        {
            const string namespaces = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
            List<string> slides = Enumerable.Range(1, report.PreparedPages.Count).Select(i => "slides/slide" + i + ".xml").ToList();
            List<string> parts = new List<string>
            {
                "[Content_Types].xml", ExportUtils.ContentTypes(ExportUtils.Override("ppt/presentation.xml", "presentationml.presentation.main") + string.Concat(slides.Select(slide => ExportUtils.Override("ppt/" + slide, "presentationml.slide")))),
                "_rels/.rels", ExportUtils.Relationships("officeDocument", new[] { "ppt/presentation.xml" }),
                "ppt/presentation.xml", "<p:presentation " + namespaces + "><p:sldIdLst>" + string.Concat(slides.Select((slide, i) => "<p:sldId id=\"" + (256 + i) + "\" r:id=\"rId" + (i + 1) + "\"/>"))
                    + "</p:sldIdLst><p:sldSz cx=\"7560000\" cy=\"10692000\"/><p:notesSz cx=\"7560000\" cy=\"10692000\"/></p:presentation>",
                "ppt/_rels/presentation.xml.rels", ExportUtils.Relationships("slide", slides)
            };
            for (int i = 0; i < slides.Count; i++)
            {
                parts.Add("ppt/" + slides[i]);
                parts.Add("<p:sld " + namespaces + "><p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>"
                    + "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Page\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr><p:spPr><a:xfrm><a:off x=\"360000\" y=\"360000\"/><a:ext cx=\"6840000\" cy=\"9972000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>"
                    + "<p:txBody><a:bodyPr/>" + ExportUtils.Xml(report.PreparedPages[i], "a:p", "<a:r><a:rPr sz=\"1000\"/><a:t>{0}\t</a:t></a:r>") + "</p:txBody></p:sp></p:spTree></p:cSld></p:sld>");
            }
            ExportUtils.Zip(fileName, parts.ToArray());
        }
    }
}

namespace FastReport.Export.Csv
{
    public class CSVExport
    {
        public void Export(Report report, string fileName)
        {
            // The separator is fixed at a semicolon and every cell is quoted. FastReport's
            // CSVExport takes its separator from its Separator property.
            File.WriteAllLines(fileName, ExportUtils.Lines(report).Select(line => string.Join(";", line.Select(text => "\"" + text.Replace("\"", "\"\"") + "\""))), Encoding.UTF8);
        }
    }
}

namespace FastReport.Export.Text
{
    public class TextExport
    {
        public void Export(Report report, string fileName)
        {
            File.WriteAllText(fileName, report.ToText(), Encoding.UTF8);
        }
    }
}

namespace FastReport.Export.Image
{
    /// <summary>
    /// Only Png and Jpeg exist in this stub, while FastReport's ImageExportFormat also offers Bmp,
    /// Gif, Tiff and Metafile.
    /// </summary>
    public enum ImageExportFormat
    {
        Png,
        Jpeg
    }

    /// <summary>
    /// All pages in one image, one below the other
    /// </summary>
    public class ImageExport
    {
        public ImageExportFormat ImageFormat { get; set; }

        /// <summary>
        /// Every page always goes into one tall image. FastReport's ImageExport can instead write a
        /// file per page through its SeparateFiles setting.
        /// </summary>
        public void Export(Report report, string fileName)
        {
            using (Bitmap image = report.DrawPages(0, report.PreparedPages.Count))
                image.Save(fileName, ImageFormat == ImageExportFormat.Jpeg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
        }
    }
}

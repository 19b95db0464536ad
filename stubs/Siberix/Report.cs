// Plain stand-in for the Siberix report writer. Load reads the report document that the viewer's PDF.xslt
// writes (<Report><Table><Row><Cell>text</Cell>...</Row>...</Table></Report>); Publish writes a PDF that
// holds the table's texts row by row, in a standard font, uncompressed.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Siberix.Report
{
	public enum FileFormat
	{
		PDF
	}

	public class Report
	{
		private const int RowsPerPage = 50;
		private readonly List<string[]> _rows = new List<string[]>();

		public void Load(TextReader reader)
		{
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(reader);
			_rows.Clear();
			foreach (XmlNode row in doc.SelectNodes("/Report/Table/Row"))
				_rows.Add(row.SelectNodes("Cell").Cast<XmlNode>().Select(c => c.InnerText.Trim()).ToArray());
		}

		public void Publish(Stream stream, FileFormat format)
		{
			var pages = new List<string>();
			for (int first = 0; first < _rows.Count || first == 0; first += RowsPerPage)
			{
				var text = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td\n");
				foreach (string[] row in _rows.Skip(first).Take(RowsPerPage))
					text.Append('(').Append(Escape(string.Join("   ", row))).Append(") Tj T*\n");
				pages.Add(text.Append("ET").ToString());
			}

			// Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
			var objects = new List<string>
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
			};
			for (int i = 0; i < pages.Count; i++)
			{
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
				objects.Add("<< /Length " + Latin1.GetByteCount(pages[i]) + " >>\nstream\n" + pages[i] + "\nendstream");
			}

			var output = new MemoryStream();
			var offsets = new List<long>();
			Write(output, "%PDF-1.4\n");
			for (int i = 0; i < objects.Count; i++)
			{
				offsets.Add(output.Length);
				Write(output, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
			}
			long xref = output.Length;
			var trailer = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
			foreach (long offset in offsets)
				trailer.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
			trailer.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
			Write(output, trailer.ToString());
			output.WriteTo(stream);
		}

		private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Latin1.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}

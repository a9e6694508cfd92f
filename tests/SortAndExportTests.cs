/*
 * Drives the served example the way a browser would: each test GETs Default.aspx, then posts back
 * with a header link, a submit button or an export type, and reads the grid's ids, its sort mark
 * or the exported file out of the returned HTML. Every post carries the hidden fields of the page
 * before it, so each step continues from the state the last response left. Export follows the
 * window.open script to fetch the written file, then deletes it, so repeated runs leave the
 * example folder as it was.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CaltaDor.Web.UI.Tests
{
	/// <summary>
	/// Header sorting, DefaultSortColumn, Save and Print on the served example.
	/// </summary>
	public class SortAndExportTests
	{
		/// <summary>
		/// The same header is posted twice, the second time from the page the first click returned:
		/// the first click sorts ascending and the second flips it to descending, and the ids are
		/// the five rows of the first page.
		/// </summary>
		[Theory]
		[InlineData("xmlGrid", "name", new[] { 2, 8, 4, 6, 16 }, new[] { 1, 21, 22, 18, 14 })]
		[InlineData("pagedGrid", "price", new[] { 11, 5, 21, 15, 8 }, new[] { 12, 6, 18, 7, 16 })]
		public void HeaderClickSortsAscendingThenDescending(string grid, string column, int[] ascending, int[] descending)
		{
			string page = Http.Get();
			page = Http.Post(page, "__EVENTTARGET", Header(page, grid, column));
			Assert.Equal(ascending, Http.Ids(page, grid));
			Assert.Equal(column + " 5", Mark(page, grid));

			page = Http.Post(page, "__EVENTTARGET", Header(page, grid, column));
			Assert.Equal(descending, Http.Ids(page, grid));
			Assert.Equal(column + " 6", Mark(page, grid));
		}

		/// <summary>
		/// sqlGrid is sorted by name without any click, so its first page equals xmlGrid's
		/// ascending name order in the first InlineData: 2, 8, 4, 6, 16.
		/// </summary>
		[Fact]
		public void DefaultSortColumnGivesTheFirstOrder()
		{
			string page = Http.Get();
			Assert.Equal(new[] { 2, 8, 4, 6, 16 }, Http.Ids(page, "sqlGrid"));
			Assert.Equal("name 5", Mark(page, "sqlGrid"));
		}

		[Theory]
		[InlineData("html", ".html", "<tr><td>2</td><td>Apple</td><td>1.2</td></tr>")]
		[InlineData("txt", ".txt", "id name price \n2 Apple 1.2 \n8 Banana 0.95 ")]
		[InlineData("xls", ".xls", "<tr><td>2</td><td>Apple</td><td>1.2</td></tr>")]
		[InlineData("xml", ".xml", "<Record>\n <id>2</id>\n <name>Apple</name>\n <price>1.2</price>\n </Record>")]
		[InlineData("xmlAttribut", ".xml", "<Record id='2'\n name='Apple'\n price='1.2'\n />")]
		public void SaveWritesTheRowsBesideThePage(string type, string extension, string firstRow)
		{
			string file = Export(Http.Get(), "sqlGrid", "保存", type);

			// The name is 36 hex digits and dashes plus the type's extension, followed by the
			// newline that Export puts between the name and the text.
			Assert.Matches("^[-0-9a-f]{36}\\" + extension + "\n", file);
			Assert.Contains(firstRow, file);
			// Watermelon is id 1, the last row in name order, so finding it shows the export holds
			// more than the first page.
			Assert.Contains("Watermelon", file);
		}

		[Fact]
		public void PrintAndSaveExportTheXmlGridsRows()
		{
			string page = Http.Get();
			string print = Export(page, "xmlGrid", "打印", "html");
			Assert.Contains("<BODY onload = 'window.print()'>", print);
			Assert.Contains("<tr><td>1</td><td>Watermelon</td><td>3.5</td></tr>", print);

			// Id 22 lies past the five rows shown, so the xmlGrid export also covers pages that
			// are not displayed.
			Assert.Contains("<tr><td>22</td><td>Strawberry</td><td>4.4</td></tr>", Export(page, "xmlGrid", "保存", "html"));
		}

		private static string Header(string page, string grid, string column)
		{
			// The quotes around the postback target are matched as rendered (&#39;). If the column
			// has no link, the failed match yields an empty string.
			return Regex.Match(page, "__doPostBack\\(&#39;(" + grid + "\\$ctl01\\$ctl\\d+)&#39;,&#39;&#39;\\)\">" + column + "</a>").Groups[1].Value;
		}

		// The sorted column's header and its mark: " 5" ascending, " 6" descending.
		private static string Mark(string page, string grid)
		{
			Match mark = Regex.Match(Http.Table(page, grid), ">(\\w+)</a><span style=\"font-family:webdings;[^\"]*\">([^<]*)</span>");
			return mark.Groups[1].Value + mark.Groups[2].Value;
		}

		// Clicks the grid's Save or Print button; returns the opened file's name and text, and deletes the file.
		private static string Export(string page, string grid, string button, string type)
		{
			string name = Regex.Match(page, "<input type=\"submit\" name=\"(" + grid + "\\$[^\"]+)\" value=\"" + button + "\"").Groups[1].Value;
			// Posting the button's own name with its caption marks that button as clicked. The
			// export type goes in ddlExportFileType, whose name is the button's name up to its
			// last $ plus that control name.
			page = Http.Post(page, name, button, name.Substring(0, name.LastIndexOf('$') + 1) + "ddlExportFileType", type);
			string url = Regex.Match(page, "<script language='javascript'>window.open\\('/([^']+)'\\)</script>").Groups[1].Value;
			Assert.NotEqual("", url);
			string text = Http.Get(url);
			File.Delete(Path.Combine(Http.Folder, url));
			return url + "\n" + text;
		}
	}
}

/*
 * Checks xmlGrid on Default.aspx against the Products.xml file it shows: the first page and pager,
 * the check-all box, truncated cells and row highlighting.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace CaltaDor.Web.UI.Tests
{
	/// <summary>
	/// The example's XML grid (Products.xml, five rows a page), served by Mono behind nginx.
	/// </summary>
	public class XmlGridTests
	{
		[Fact]
		public void ShowsFirstPageWithCheckAllAndPagesForward()
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(Path.Combine(Http.Folder, "Products.xml"));
			int rows = xml.SelectNodes("/Products/Product").Count;
			string page = Http.Get();

			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Http.Ids(page, "xmlGrid"));
			// The page count rounds up: 22 rows, for example, give (22 + 4) / 5 = 5 pages.
			Assert.Equal("第1页，共" + (rows + 4) / 5 + "页，共" + rows + "条", Http.PagerText(page, "xmlGrid"));
			Assert.Contains("id=\"xmlGrid_ctl01_chkAll\"", page);
			Assert.Contains("function SelectAll(", page);

			page = Http.Post(page, "__EVENTTARGET", Http.Pager(page, "xmlGrid", "Next"));
			Assert.Equal(new[] { 6, 7, 8, 9, 10 }, Http.Ids(page, "xmlGrid"));
			Assert.StartsWith("第2页", Http.PagerText(page, "xmlGrid"));
		}

		[Fact]
		public void TruncatesLongCellsAndHighlightsRows()
		{
			string grid = Http.Table(Http.Get(), "xmlGrid");

			Assert.Contains("<td title=\"Blackcurrant jelly\">Blackcurrant...</td>", grid);
			Assert.Contains("<td>Watermelon</td>", grid);
			// Splitting on the onmouseover attribute gives one more piece than there are matches,
			// so 5 means each of the five rows shown carries it.
			Assert.Equal(5, grid.Split(new[] { "onmouseover=\"this.bgColor=&#39;#F8F8F8&#39;\"" }, StringSplitOptions.None).Length - 1);
			Assert.Contains("onmouseout=\"this.bgColor=document.getElementById(&#39;xmlGrid&#39;).getAttribute(&#39;singleValue&#39;)\"", grid);
		}
	}
}

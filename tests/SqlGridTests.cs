/*
 * Checks the example's SQL grids against the TDS server on port 14330, which runs each statement
 * on SQLite, by paging Default.aspx through postbacks and reading the rendered ids and pager text.
 * The last two tests call PowerDataGrid and CreateFactory directly instead of going through a
 * page.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace CaltaDor.Web.UI.Tests
{
	/// <summary>
	/// The example's SQL grids on the SQL Server stand-in (example/sample.sql: 22 products), and the control's public calls.
	/// </summary>
	public class SqlGridTests
	{
		/// <summary>
		/// The server accepts any user and password, because its login reply is built without
		/// reading the login message.
		/// </summary>
		private const string StandIn = "Data Source=127.0.0.1,14330;User ID=sa;Password=standin";

		[Fact]
		public void CachedGridPagesByPostback()
		{
			// The grid is sorted by name (its DefaultSortColumn).
			string page = Http.Get();
			Assert.Equal("第1页，共5页，共22条", Http.PagerText(page, "sqlGrid"));

			page = Http.Post(page, "__EVENTTARGET", Http.Pager(page, "sqlGrid", "Next"));
			Assert.Equal(new[] { 7, 12, 10, 13, 19 }, Http.Ids(page, "sqlGrid"));
			page = Http.Post(page, "__EVENTTARGET", Http.Pager(page, "sqlGrid", "Last"));
			Assert.Equal(new[] { 21, 1 }, Http.Ids(page, "sqlGrid"));
			string list = Http.Pager(page, "sqlGrid", "WJPageList");
			// Choosing "2" in the page list lands on page 3, as the next assert shows, so the
			// list's values count pages from zero.
			page = Http.Post(page, "__EVENTTARGET", list, list, "2");
			Assert.Equal(new[] { 5, 11, 3, 17, 15 }, Http.Ids(page, "sqlGrid"));
			Assert.Equal("第3页，共5页，共22条", Http.PagerText(page, "sqlGrid"));
			// xmlGrid is still on its first page, so paging sqlGrid leaves the other grid's state
			// alone.
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Http.Ids(page, "xmlGrid"));
		}

		[Fact]
		public void CustomPagingFetchesOneWindowInIdOrder()
		{
			string page = Http.Get();
			page = Http.Post(page, "__EVENTTARGET", Http.Pager(page, "pagedGrid", "Next"));
			// pagedGrid pages in id order whatever sqlGrid's name sort is, so its second page is
			// ids 6 to 10.
			Assert.Equal(new[] { 6, 7, 8, 9, 10 }, Http.Ids(page, "pagedGrid"));
			Assert.Equal("第2页，共5页，共22条", Http.PagerText(page, "pagedGrid"));
			page = Http.Post(page, "__EVENTTARGET", Http.Pager(page, "pagedGrid", "Last"));
			// 22 rows at five a page leave 22 - 4 × 5 = 2 rows for page 5: ids 21 and 22.
			Assert.Equal(new[] { 21, 22 }, Http.Ids(page, "pagedGrid"));
		}

		[Fact]
		public void ScrollableGridRendersHeadBodyAndFoot()
		{
			string page = Http.Get();
			string grid = Http.Table(page, "pagedGrid");

			Assert.Contains("<thead>", grid);
			Assert.Contains("</thead><tbody>", grid);
			Assert.Contains("</tr></tbody><tfoot><tr", page);
			Assert.Contains("function makeScrollableTable(", page);
			Assert.Contains("<script>makeScrollableTable('pagedGrid',true,'150');</script>", page);
		}

		[Fact]
		public void EmptyQueryShowsNoPageAndWrongTableReachesThePage()
		{
			// When there are no rows, the grid shows the red font message instead of the page
			// counts, and PagerText matches either form.
			Assert.Equal("没有符合条件的信息", Http.PagerText(Http.Get("Empty.aspx"), "grid"));

			WebException error = Assert.Throws<WebException>(() => Http.Get("Missing.aspx"));
			string body = new StreamReader(error.Response.GetResponseStream()).ReadToEnd();
			// The SQLite error text travels back in the server's TDS error token and reaches the
			// page as a SqlException in the error response.
			Assert.Contains("SqlException", body);
			Assert.Contains("no such table: nosuch", body);
		}

		[Fact]
		public void PublicCallsCountAndDescribeTheQuery()
		{
			PowerDataGrid grid = new PowerDataGrid { TypeOfConnection = "SQL", QueryCommand = "SELECT * FROM products", ConnectionString = StandIn };
			Assert.Equal(22, grid.GetQueryVirtualCount());

			DataTable schema = grid.CreateDataTableByType("SELECT * FROM products", StandIn);
			Assert.Equal(new[] { "id", "name", "price" }, schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			Assert.Empty(schema.Rows);
		}

		[Theory]
		[InlineData("SQL", typeof(SQLDBFactory))]
		[InlineData("sql", typeof(SQLDBFactory))]
		[InlineData("OLEDB", typeof(OLEDBFactory))]
		[InlineData("Access", typeof(OLEDBFactory))]
		public void FactoryFollowsTheConnectionType(string connectionType, System.Type factory)
		{
			// "SQL" and "sql" give the same factory, and "Access" gets the same OLE DB factory as
			// "OLEDB".
			Assert.IsType(factory, new CreateFactory(connectionType).factory);
		}
	}
}

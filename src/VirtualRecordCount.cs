/*
 * Holds page and record totals plus the last page's record count.
 */
namespace CaltaDor.Web.UI
{
	public struct VirtualRecordCount
	{
		public int PageCount;
		public int RecordCount;
		public int RecordsInLastPage;
	}

}

namespace CaltaDor.Web.UI
{
	/// <summary>
	/// Two paging modes, Cached and NonCached, with fixed values 0 and 1.
	/// </summary>
	public enum PagingMode
	{
		Cached=0,
		NonCached=1
	}
}

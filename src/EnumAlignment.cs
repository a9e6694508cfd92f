namespace CaltaDor.Web.UI
{
	/// <summary>
	/// Left, center and right alignment choices, with values 0, 1 and 2.
	/// </summary>
	public enum EnumAlignment
	{
		Left=0,
		Center=1,
		Right=2
	}
}

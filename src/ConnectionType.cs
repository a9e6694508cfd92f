/*
 * Two database connection kinds, with fixed underlying values 0 and 1.
 */
namespace CaltaDor.Web.UI
{
	public enum ConnectionType
	{
		SqlConnectionType=0,
		OLEDBConnectionType=1
	}
}

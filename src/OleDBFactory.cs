/*
 * Implements DBFactory with OLE DB provider classes, so the returned objects are OleDbConnection,
 * OleDbCommand and OleDbDataAdapter instances.
 */
using System.Data;
using System.Data.OleDb;

namespace CaltaDor.Web.UI
{
	/// <summary>
	/// OLEDBFactory 的摘要说明。
	/// </summary>
	public class OLEDBFactory:DBFactory
	{
		public OLEDBFactory()
		{
		}
		#region overrrides

		public override IDbDataAdapter CreateDataAdapter(string cmdText,string connString)
		{
			return new OleDbDataAdapter(cmdText,connString);
		}
		/// <summary>
		/// The command must be an OleDbCommand, because any other IDbCommand makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public override IDbDataAdapter CreateDataAdapter(IDbCommand cmd)
		{
			return new OleDbDataAdapter((OleDbCommand)cmd) ;
		}
		public override IDbCommand CreateCommand(string cmdText,IDbConnection conn)
		{
			return new OleDbCommand(cmdText,(OleDbConnection) conn);
		}
		public override IDbConnection CreateConnection(string connString)
		{
			return new OleDbConnection(connString);
		}
		#endregion
	}
}

/*
 * Creates SqlClient connections, commands and data adapters, returned through the System.Data
 * interfaces that the DBFactory overrides declare.
 */
using System.Data;
using System.Data.SqlClient;

namespace CaltaDor.Web.UI
{
	public class SQLDBFactory:DBFactory
	{

		public SQLDBFactory()
		{

		}

		public override IDbDataAdapter CreateDataAdapter(string cmdText,string connString)
		{
			return new SqlDataAdapter(cmdText,connString);
		}

		public override IDbDataAdapter CreateDataAdapter(IDbCommand cmd)
		{
			// The cast throws InvalidCastException unless cmd is a SqlCommand.
			return new SqlDataAdapter((SqlCommand)cmd);
		}

		public override IDbCommand CreateCommand(string cmdText, IDbConnection conn)
		{
			// The cast needs conn to be a SqlConnection.
			return new SqlCommand(cmdText,(SqlConnection)conn);
		}

		public override IDbConnection CreateConnection(string connString)
		{
			return new SqlConnection(connString);
		}
	}
}

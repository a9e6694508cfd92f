/*
 * Abstract factory that lets callers create connections, commands and data adapters without naming
 * a specific ADO.NET provider.
 */
using System.Data;
namespace CaltaDor.Web.UI
{
	public abstract class DBFactory  
	{
		public DBFactory() 
		{
			
		}
		public abstract IDbDataAdapter CreateDataAdapter(string cmdText,string connString);
		public abstract IDbDataAdapter CreateDataAdapter(IDbCommand cmd);
		public abstract IDbCommand CreateCommand(string cmdText ,IDbConnection conn);
		public abstract IDbConnection CreateConnection(string connString);
	}
}

/*
 * Picks a concrete DBFactory from a connection-type name and stores it in the public factory
 * field.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
namespace CaltaDor.Web.UI
{
	public class CreateFactory 
	{
		public DBFactory factory; 
        
		public CreateFactory(string connectionType) 
		{
			switch(connectionType.ToUpper())
			{
				case "SQL":
					factory=new SQLDBFactory(); 
                   break;
				case "OLEDB":
					factory=new OLEDBFactory();
                  break;
				// Any unrecognized name falls back to OLE DB.
				default:   
					factory=new OLEDBFactory();
                break;
			}	     
		}
    }
}

/*
 * Builds a checkbox column for a DataGrid: the header gets a select-all checkbox and each data row
 * gets a selection checkbox, all wired to a client-side SelectAll script.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
namespace CaltaDor.Web.UI
{
    public class DataGridTemplate : ITemplate
    {
        private ListItemType templateType;

        private string columnName;

        public DataGridTemplate(ListItemType type ,string colname)
        {
            templateType=type;
            columnName=colname;
        }

        /// <summary>
        /// Called once per templated row. Every row type receives a checkbox, including footer and
        /// edit rows, but only header, item and alternating rows get an ID and click handler.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            CheckBox chk=new CheckBox();
            switch(templateType)
            {				
                case ListItemType.Header:	
					chk.ID="chkAll";
					chk.Text="全选";
                    chk.Attributes.Add("onclick","javascript:return SelectAll(this.checked,this.id)"); 
                    break;
                case ListItemType.Item:	
					// All rows share the ID chkOne, and each grid row's naming container keeps the
					// rendered IDs distinct.
					chk.ID  = "chkOne";
					chk.Attributes.Add("onclick","javascript:return SelectAll(this.checked,this.id)"); 				
                    break;
                case ListItemType.AlternatingItem:					
                    chk.ID  = "chkOne";
					chk.Attributes.Add("onclick","javascript:return SelectAll(this.checked,this.id)");							
                    break;
                case ListItemType.Footer:
                    break;
                case ListItemType.EditItem:							
                    break;
                default :							
                    break;
            }
            container.Controls.Add(chk);
        }     
    }
}

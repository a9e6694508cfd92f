/*
 * Extends the ASP.NET DataGrid so it loads its rows itself, either from a SQL query run through
 * the connection factory or from an XML file with a matching .xsd schema. In cached mode the whole
 * result table goes into the application cache and the grid pages a sorted DataView over it. In
 * custom-paging mode each request runs nested TOP queries that fetch only the current page, with
 * the total taken from a COUNT query. The standard pager is replaced by a custom one with page
 * text, navigation links, a page drop-down and export/print buttons. Exports write the full result
 * to a uniquely named file beside the page, and the script that opens it is emitted on the next
 * Render. State is shared through ViewState-backed properties, the cached record count, the export
 * writer and the pending script text, and DataBind must run before any count or page data is read.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;
using System.Globalization;

namespace CaltaDor.Web.UI
{
	/// <summary>
	/// PowerDataGrid 的摘要说明。
	/// </summary>
	/// 
	[ToolboxData("<{0}:PowerDataGrid runat=server></{0}:PowerDataGrid>")]
    public class PowerDataGrid : System.Web.UI.WebControls.DataGrid
    {
        /// <summary>
        /// 修改显示数据的样式
	
        /// </summary>
        private const string gridStyle = @"<STYLE TYPE=""text/css""> TD {FONT-SIZE: 12px; COLOR: #000000; LINE-HEIGHT: 140%; FONT-FAMILY: Tohama}</STYLE>";
        /// <summary>
        /// 创建工厂类的对象
        /// </summary>
        private CreateFactory createFactory;
        /// <summary>
        /// Pager text for valid pages: {0} is the one-based current page, {1} the page count and
        /// {2} the total record count, all filled by BuildCurrentPage.
        /// </summary>
        private string CurrentPageText = "第&nbsp;<font color = '#ff0000'>{0}</font>&nbsp;页，共&nbsp;<font color = '#0000ff'>{1}</font>&nbsp;页，共&nbsp;<font color = '#0000ff'>{2}</font>&nbsp;条";
        /// <summary>
        /// Shown by BuildCurrentPage in place of the page text when CurrentPageIndex lies outside
        /// 0..PageCount-1, which includes the zero-record case.
        /// </summary>
        private string NoPageSelectedText = "<font color = '#ff0000'>没有符合条件的信息</font>";
        /// <summary>
        /// Page query built by PrepareCommand: {1} rows are taken in sort order {3}, then the last
        /// {0} of them by taking TOP {0} in reverse order {4}, and the outer select restores order
        /// {3}. For PageSize 10 and page index 1 this takes TOP 20, then its last 10 rows (rows 11
        /// to 20), in ascending order.
        /// </summary>
        private string QueryCommandText = "SELECT * FROM (SELECT TOP {0} * FROM (SELECT TOP {1} * FROM ({2}) AS table0 ORDER BY {3}) AS table1 ORDER BY {4}) AS table2 ORDER BY {3}";
        /// <summary>
        /// Same placeholders as QueryCommandText, but rows are limited with rownum filters instead
        /// of TOP and no table aliases are used. PrepareCommand and GetQueryVirtualCount choose
        /// this form from a substring test on the ConnectionString property.
        /// </summary>
        private string OracleQueryCommandText = "SELECT * FROM (SELECT * FROM (SELECT  * FROM ({2}) where rownum<={1} ORDER BY {3}) where rownum<={0} ORDER BY {4})  ORDER BY {3}";
        /// <summary>
        /// Wraps the query in a COUNT(*) derived table. GetQueryVirtualCount strips any ORDER BY
        /// before formatting, and in the rownum branch it also drops the alias text.
        /// </summary>
        private string PagingCommandText = "SELECT COUNT(*) FROM ({0}) as table1";
        /// <summary>
        /// 对内容长度进行截取。来输出。
        /// </summary>
        private int m_ItemShowLength = 0;


        /// <summary>
        /// Paging的类型（真PAGE 或者 Custom）
        /// </summary>
        private PagingMode PagingMode;

        // System.Drawing.Color
        private System.Drawing.Color m_DataBorderColor;

        /// <summary>
        /// Written as the charset of the META tag in HTML and Excel exports. An empty value leaves
        /// the META tag out.
        /// </summary>
        private string m_ContentType = "GB2312";
        /// <summary>
        /// Written as the border attribute of the exported HTML table.
        /// </summary>
        private int m_DataBorderSize = 1;

        // String
        private string m_Delimeter = " ";

        // String
        private string m_ExportFileName = "";

        // IO.StreamWriter
        private StreamWriter m_ExportWriter;

        // Boolean
        private bool m_ShowBorder = true;

        // String
        private string m_PopupURL = "";

        /// <summary>
        /// Neither read nor written by the code shown here.
        /// </summary>
        private string _ExportString = string.Empty;

        /// <summary>
        /// Guard for the check-all column: OnInit adds that column only while this is 1 and then
        /// raises it to 2, so one instance never adds the column twice.
        /// </summary>
        private int checkAllColumnState = 1;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public PowerDataGrid()
        {
        }

        /// <summary>
        /// 显示透明以及颜色改变
        /// </summary>
        private string _text = string.Empty;

        /// <summary>
        /// Background colour written into each data row's onmouseover handler while IsHighLight is
        /// true.
        /// </summary>
        private string m_FlashColor = "#F8F8F8";

        /// <summary>
        /// When true, OnInit puts the oldValue and singleValue attributes on the grid and
        /// OnItemDataBound wires per-row hover handlers that read those attributes back.
        /// </summary>
        private bool m_IsHighLight = true;
        /// <summary>
        /// 得到或设置当鼠标移动到datagrid中的一行时，高亮闪烁的颜色。
        /// </summary>
        /// 

        [Description("获得或者设置是否当鼠标移动到行上高量显示"), Category("自定义类别"), DefaultValue(true), Bindable(true)]
        public bool IsHighLight
        {
            get
            {
                return m_IsHighLight;
            }
            set
            {
                m_IsHighLight = value;
            }
        }

        public string FlashColor
        {
            get
            {
                return m_FlashColor;
            }
            set
            {
                m_FlashColor = value;
            }
        }

        /// <summary>
        /// 获得或者设置是否显示的DataGrid为透明的。
        /// </summary>
        private bool m_IsTransparent = false;

        /// <summary>
        /// Private, so it cannot be set from markup or page code. Render and OnPreRender still test
        /// it to add the overlay table and its style.
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否显示的DataGrid为透明的。"), DefaultValue(false), Bindable(true)]
        private bool IsTransparent
        {
            get
            {
                return m_IsTransparent;
            }
            set
            {
                m_IsTransparent = value;
            }
        }

        /// <summary>
        /// 是否显示打印按钮
        /// </summary>
        private bool m_IsShowPrint = true;

        /// <summary>
        /// Controls whether BuildExportDataUI adds the print button. The type drop-down is shown if
        /// either this or IsShowSave is true.
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否显示打印按钮"), DefaultValue(true), Bindable(true)]
        public bool IsShowPrint
        {
            get
            {
                return m_IsShowPrint;
            }
            set
            {
                m_IsShowPrint = value;
            }
        }

        /// <summary>
        /// 是否显示保存按钮
        /// </summary>
        private bool m_IsShowSave = true;

        /// <summary>
        /// Controls whether BuildExportDataUI adds the save button, whose click runs Save with the
        /// type chosen in the drop-down.
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否显示保存按钮"), DefaultValue(true), Bindable(true)]
        public bool IsShowSave
        {
            get
            {
                return m_IsShowSave;
            }
            set
            {
                m_IsShowSave = value;
            }
        }

        /// <summary>
        /// 获得或者设置是否显示纵向滚动条
        /// </summary>
        private bool m_IsShowScorll = false;

        /// <summary>
        /// When true, Render outputs the thead/tbody/tfoot-split markup from parseMarkup(true), and
        /// OnPreRender registers the scroll script and its init call using the grid's Height.
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否显示纵向滚动条"), DefaultValue(false), Bindable(true)]
        public bool IsShowScorll
        {
            get
            {
                return m_IsShowScorll;
            }
            set
            {
                m_IsShowScorll = value;
            }
        }

        /// <summary>
        /// 获得或者设置是否显示全选框
        /// </summary>
        private bool m_IsShowCheckAll = false;

        /// <summary>
        /// Read in OnInit to add a template column, and in OnPreRender to register the CheckScript
        /// resource. Set it before OnInit runs or the column is not added.
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否显示全选框！"), DefaultValue(false), Bindable(true)]
        public bool IsShowCheckAll
        {
            get
            {
                return m_IsShowCheckAll;
            }
            set
            {
                m_IsShowCheckAll = value;
            }
        }

        /// <summary>
        /// Seconds of absolute expiry for the table GetAllData stores in Page.Cache. There is no
        /// sliding renewal.
        /// </summary>
        private int m_CacheDuration = 180;

        /// <summary>
        /// 或者设置Cache的有效时间， (second)
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置Cache的有效时间，默认为180"), Bindable(true), DefaultValue(180)]
        public int CacheDuration
        {
            get { return m_CacheDuration; }
            set { m_CacheDuration = value; }
        }

        /// <summary>
        /// 得到或者设置一个值用来指示该DataGrid需要显示的字数，该属性用来截取无法显示的字符用...来代替。
        /// </summary>
        [Category("自定义类别"), Description("得到或者设置一个值用来指示该DataGrid需要显示的字数，该属性用来截取无法显示的字符用...来代替。"), DefaultValue(0), Bindable(true)]
        public int ItemShowLength
        {
            get { return (m_ItemShowLength); }
            set { m_ItemShowLength = value; }
        }

        /// <summary>
        /// 缓存数据键。
        /// </summary>
        private string CacheKeyName
        {
            // Built from the request's file path plus the control's UniqueID. Page.Cache is
            // application-wide, so every request to the same page shares one cached table per
            // grid.
            get { return Page.Request.FilePath + "_" + this.UniqueID + "m_Data"; }
        }

        /// <summary>
        /// 获得或者设置连接数据库的连接类型
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置连接数据库的连接类型，可以输入SQL或者OLEDB或者不添默认是OLEDB"), DefaultValue(""), Bindable(true)]
        public string TypeOfConnection
        {
            // Kept in ViewState so it survives postbacks. It is passed unchanged to every
            // CreateFactory construction.
            get { return System.Convert.ToString(ViewState["m_TypeOfConnection"]); }
            set { ViewState["m_TypeOfConnection"] = value; }
        }

        /// <summary>
        /// 获得或者设置连接数据库的字符
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置连接数据库的字符，现在只支持SqlServer数据库。稍后将退出支持OLEDB的版本。"), DefaultValue(""), Bindable(true)]
        public string ConnectionString
        {
            // Kept in ViewState. GetConnectionString uses this only when appSettings has no
            // ConnectionString entry, but the Oracle-template substring test reads this property
            // directly.
            get { return System.Convert.ToString(ViewState["m_ConnectionString"]); }
            set { ViewState["m_ConnectionString"] = value; }
        }

        /// <summary>
        /// 获得或者设置默认的排序列。
        /// </summary>
        private string m_DefaultSortColumn = string.Empty;

        [Category("自定义类别"), Description("获得或者设置默认的排序列。"), DefaultValue(""), Bindable(true)]
        public string DefaultSortColumn
        {
            get { return m_DefaultSortColumn; }
            set { m_DefaultSortColumn = value; }
        }

        /// <summary>
        /// 获得或者设置是否已升序显示。
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置是否已升序显示。"), DefaultValue(true), Bindable(true)]
        public bool IsSortAscending
        {
            get
            {
                // Absent from ViewState means ascending, so a fresh grid sorts ascending until
                // OnSortCommand toggles it.
                if (ViewState["IsSortAscending"] != null)
                    return ((bool)ViewState["IsSortAscending"]);
                return true;
            }
            set { ViewState["IsSortAscending"] = value; }
        }

        /// <summary>
        /// 获得当前是不是已XML为数据源。
        /// </summary>
        [Category("自定义类别"), Description("获得当前是不是已XML为数据源。"), DefaultValue(false), Bindable(true)]
        public bool IsXml
        {
            // XML mode is decided only by XmlFile being non-empty. XmlFile is a plain field, not
            // ViewState, so it must be set again on every request.
            get { return (XmlFile != string.Empty); }
        }

        /// <summary>
        /// 获得或者设置查询语句。
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置查询语句。"), DefaultValue(""), Bindable(true)]
        public string QueryCommand
        {
            // The base SELECT. PrepareCommand embeds it as a derived table and
            // GetQueryVirtualCount wraps it in COUNT(*). It is kept in ViewState.
            get { return Convert.ToString(ViewState["QueryCommand"]); }
            set { ViewState["QueryCommand"] = value; }
        }

        /// <summary>
        /// 获得或者设置排序字段。
        /// </summary>
        [Category("自定义类别"), Description("获得或者设置排序字段。"), DefaultValue(""), Bindable(true)]
        public string SortField
        {
            // Holds a lowercased sort expression, optionally with a direction such as "name asc".
            // OnSortCommand compares against it to toggle direction, and OnItemCreated compares
            // header link text against it.
            get { return Convert.ToString(ViewState["SortKeyField"]); }
            set { ViewState["SortKeyField"] = value; }
        }

        /// <summary>
        /// 获得与当前排序字段方向相反的排序字符串。
        /// </summary>
        private string SortFieldDESC
        {
            // Produces the reverse of SortField for the inner query of the page SQL and for
            // descending DataView sorts. The result is always lowercased.
            get
            {
                string sortFiled = string.Empty;
                // Direction words are swapped through a temporary marker so each changes only
                // once. For example "a asc, b desc" becomes "a ### , b desc", then "a ###, b asc",
                // then "a desc, b asc".
                if (this.SortField.ToLower().IndexOf("asc") >= 1)
                {
                    sortFiled = this.SortField.ToLower().Replace(" asc", "###");
                    sortFiled = sortFiled.Replace(" desc", " asc");
                    sortFiled = sortFiled.Replace("###", " desc");
                }
                else
                {
                    // With no "asc" after the first character, " desc" is appended. For example
                    // "price" becomes "price desc".
                    sortFiled = this.SortField.ToLower() + " desc";
                }
                return sortFiled;
            }
        }

        /// <summary>
        /// Default export and print title. DataView2Xml and DataView2XmlWithAttributes rewrite
        /// Title in place when they build the root element name.
        /// </summary>
        private string m_Title = "PowerDataGrid's data by sample_user";
        /// <summary>
        /// 获得或者设置XML文件的路径。
        /// </summary>
        private string m_XmlFile = string.Empty;
        /// <summary>
        /// 获得或者设置XML文件的路径。
        /// </summary>
        [Description("获得或者设置XML文件的路径。"), DefaultValue(""), Bindable(true), Category("自定义类别"), Editor(typeof(System.Web.UI.Design.XmlUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string XmlFile
        {
            // Plain field, not ViewState. Setting it disables custom paging in OnInit and switches
            // loading to ReadXmlSchema/ReadXml.
            get { return m_XmlFile; }
            set { m_XmlFile = value; }
        }
        /// <summary>
        /// 获得或者设置打印或者保存时的标题。
        /// </summary>
        /// 
        [Description("获得或者设置打印或者保存时的标题。"), DefaultValue(""), Bindable(true), Category("自定义类别")]
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }
        /// <summary>
        /// 获得或者设置输出HTML格式文件的编码形式。
        /// </summary>
        [Description("获得或者设置输出HTML格式文件的编码形式。"), DefaultValue("GB2312"), Bindable(true), Category("自定义类别")]
        public string ContentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }
        /// <summary>
        /// 获得或者设置数据表格的边框颜色！
        /// </summary>
        [Description("获得或者设置数据表格的边框颜色！"), DefaultValue("#FFFFFF"), Bindable(true), Category("自定义类别")]
        public System.Drawing.Color DataBorderColor
        {
            get { return m_DataBorderColor; }
            set { m_DataBorderColor = value; }
        }
        /// <summary>
        /// 获得或者设置数据表格的边框宽度！
        /// </summary>
        [Description("获得或者设置数据表格的边框宽度！"), DefaultValue("1"), Bindable(true), Category("自定义类别")]
        public int DataBorderSize
        {
            get { return m_DataBorderSize; }
            set { m_DataBorderSize = value; }
        }
        /// <summary>
        /// 获得或者设置导出的表格是否显示边框！
        /// </summary>
        [Description("获得或者设置导出的表格是否显示边框！"), DefaultValue(false), Bindable(true), Category("自定义类别")]
        public bool ShowBorder
        {
            get { return m_ShowBorder; }
            set { m_ShowBorder = value; }
        }
        /// <summary>
        /// 获得或者设置导出的为文本文件的时候文本之间的分割符！
        /// </summary>
        [Description("获得或者设置导出的为文本文件的时候文本之间的分割符！"), DefaultValue(" "), Bindable(true), Category("自定义类别")]
        public string Delimeter
        {
            get { return m_Delimeter; }
            set { m_Delimeter = value; }
        }



        /// <summary>
        /// 真正显示的函数。
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The empty overlay table gets the class name that OnPreRender's per-ID style rule
            // targets.
            string tableString = string.Empty;
            if (IsTransparent)
            {
                tableString = @"<table id='" + this.ID + "Transparent' class='Transparent" + this.ID + @"'> <tr> <td></td> </tr> </table>";
            }
            // _text holds the popup script set by Finish during this request's button event, so it
            // is written ahead of the grid markup in every branch.
            if (IsShowScorll)
            {
                output.Write(_text + tableString + parseMarkup(true));
                return;
            }
            output.Write(_text + tableString + OriginMarkup());
        }

        /// <summary>
        /// Paging mode is fixed here, before any DataBind. With an XML file custom paging is forced
        /// off, so only the SQL case with AllowCustomPaging uses NonCached, per-page queries.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            //当传入的为XML文件的时候将AllowCustomPaging设置为false。
            if (XmlFile != string.Empty)
            {
                this.AllowCustomPaging = false;
            }
            this.PagingMode = this.AllowCustomPaging && XmlFile == string.Empty ? PagingMode.NonCached : PagingMode.Cached;

            //当显示全选框的时候增加一个样式代码
            if (IsShowCheckAll && checkAllColumnState == 1)
            {
                // The guard value is bumped before the column is added, so a second OnInit on the
                // same instance skips this block.
                checkAllColumnState = checkAllColumnState + 1;
                TemplateColumn tcolumn = new TemplateColumn();
                tcolumn.HeaderTemplate = new DataGridTemplate(ListItemType.Header, "选择");

                tcolumn.ItemTemplate = new DataGridTemplate(ListItemType.Item, "选择");
                this.Columns.Add(tcolumn);
            }

            if (IsHighLight)
            {
                // Both attributes start as white. Row onmouseout handlers read them back through
                // getElementById on ClientID to restore the row colour.
                this.Attributes.Add("oldValue", "#FFFFFF");
                this.Attributes.Add("singleValue", "#FFFFFF");
            }
            // The selected-row style is applied unconditionally on every init and overrides any
            // SelectedItemStyle set in markup.
            this.SelectedItemStyle.BackColor = Color.FromName("CornflowerBlue");
            this.SelectedItemStyle.Font.Bold = true;
        }

        /// <summary>
        /// 替换关键词并改变每行的显示效果
        /// </summary>
        /// <param name="e"></param>

        protected override void OnItemDataBound(DataGridItemEventArgs e)
        {
            // Only data rows are touched. Header, footer, pager and edit or selected rows keep
            // their default rendering.
            base.OnItemDataBound (e);
            int i = 0;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                if (IsHighLight)
                {
                     
                    // Whichever branch runs, the row's onmouseover writes FlashColor straight into
                    // bgColor.
                    if ((m_FlashColor.Length == 7 && m_FlashColor.IndexOf("#") > 0))
                    {
                        e.Item.Attributes.Add("onmouseover", "this.bgColor='" + m_FlashColor + "'");
                    }
                    else
                    {
                        e.Item.Attributes.Add("onmouseover", "this.bgColor='" + m_FlashColor + "'");
                    }
                    
                    // Alternating rows restore from oldValue and plain rows from singleValue. Both
                    // start as white, so the grid attributes decide the colours after mouseout.
                    if (e.Item.ItemType == ListItemType.AlternatingItem)
                    {
                        e.Item.Attributes.Add("onmouseout", "this.bgColor=document.getElementById('" + this.ClientID + "').getAttribute('oldValue')");
                        e.Item.Attributes.Add("bgColor", "#FFFFFF");
                    }
                    else
                    {
                        e.Item.Attributes.Add("onmouseout", "this.bgColor=document.getElementById('" + this.ClientID + "').getAttribute('singleValue')");
                        e.Item.Attributes.Add("bgColor", "#FFFFFF");
                    }
                }

                // A value of 0 or less turns truncation off. Only a cell's Text is checked, so
                // cells whose content is controls, such as template columns, are left as they are.
                if (m_ItemShowLength > 0)
                {
                    for (i = 0; i <= e.Item.Cells.Count - 1; i++)
                    {
                        if (e.Item.Cells[i].Text.Length > m_ItemShowLength)
                        {
                            string strTemp = e.Item.Cells[i].Text;
                            // Keeps the first ItemShowLength characters and adds "...", with the
                            // full text in the tooltip. For length 5 and "abcdefgh" the cell shows
                            // "abcde..." with title "abcdefgh". Text is measured as rendered, so
                            // HTML entities count as several characters.
                            e.Item.Cells[i].Text = strTemp.Remove(m_ItemShowLength, strTemp.Length - m_ItemShowLength) + "...";
                            e.Item.Cells[i].Attributes.Add("title", strTemp);
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// The commands here come from the LinkButtons that BuildNextPrevUI adds to the custom
        /// pager. Each one clamps the target page and goes through GoToPage, which rebinds.
        /// </summary>
        protected override void OnItemCommand(DataGridCommandEventArgs e)
        {
            if (e.CommandName == null)
                return;

            switch (e.CommandName)
            {
                case "FirstPAGE": GoToPage(0); break;
                case "PrevPAGE": GoToPage(Math.Max(this.CurrentPageIndex - 1, 0)); break;
                // Next is capped at the last page. With 3 pages, index 2 stays at 2.
                case "NextPAGE": GoToPage(Math.Min(this.CurrentPageIndex + 1, this.CalculateVirtualRecordCount().PageCount - 1)); break;
                case "LastPAGE": GoToPage(this.CalculateVirtualRecordCount().PageCount - 1); break;
            }
           
            // The base handler still runs after paging, so ItemCommand subscribers also see these
            // pager commands.
            base.OnItemCommand(e);
        }

        protected override void OnItemCreated(DataGridItemEventArgs e)
        {
            // The built-in pager content is thrown away and rebuilt through CreatePager. This
            // happens on every item creation, so the custom pager controls exist again on each
            // postback for their events to fire.
            if (e.Item.ItemType == ListItemType.Pager)
            {
                e.Item.Cells[0].Controls.Clear();
                CreatePager(e.Item.Cells[0]);
            }

            //增加自动为排序的那一列标识^或者v
            if (e.Item.ItemType == ListItemType.Header)
            {
                for (int i = 0; i < e.Item.Cells.Count; i++)
                {
                    TableCell cell = e.Item.Cells[i];
                    if (e.Item.Cells[i].HasControls() && e.Item.Cells[i].Controls[0] is LinkButton)
                    {
                        if (((LinkButton)e.Item.Cells[i].Controls[0]).Text != string.Empty)
                            cell.ToolTip = "排序字段为：" + ((LinkButton)e.Item.Cells[i].Controls[0]).Text;
                        // Matches only when the header link text, lowercased, equals the stored
                        // SortField. A SortField carrying " asc" or a sort expression that differs
                        // from the header text gets no marker.
                        if (SortField == ((LinkButton)e.Item.Cells[i].Controls[0]).Text.ToLower())
                        {
                            //在标题中添加一个符号
                            cell.ToolTip = "排序字段为：" + ((LinkButton)e.Item.Cells[i].Controls[0]).Text;
                            Label labelFlag = new Label();
                            labelFlag.Font.Size = FontUnit.XSmall;
                            labelFlag.Font.Name = "webdings";
                            // The Webdings glyph is chosen by IsSortAscending.
                            labelFlag.Text = (IsSortAscending) ? " 5" : " 6";
                            cell.Controls.Add(labelFlag);
                        }
                    }
                }
            }

            base.OnItemCreated(e);
        }

        /// <summary>
        /// Rebinds through GoToPage, which raises the base PageIndexChanged itself, before the base
        /// handler runs with the original arguments.
        /// </summary>
        protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e)
        {
           GoToPage(e.NewPageIndex);
            
            base.OnPageIndexChanged(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Client scripts are read from the resources compiled for this type under the current
            // UI culture, using the keys CheckScript, ScrollTable and Tansparent.
            ResourceManager rm = new ResourceManager(GetType());
            ResourceSet rsCurrent = rm.GetResourceSet(CultureInfo.CurrentCulture, true, true);

            //如果没有注册Style的话将进行注册
            if (!Page.IsStartupScriptRegistered("CaltaDor.WebControls.PowerDataGrid Style"))
            {
                // The key check keeps the shared TD style registered once per page, even with
                // several grids on it.
                Page.RegisterStartupScript("CaltaDor.WebControls.PowerDataGrid Style", gridStyle);
            }

            //如果是显示全选框的话
            if (IsShowCheckAll && !Page.IsStartupScriptRegistered("CaltaDor.WebControls.PowerDataGrid Check"))
            {
                string clientScript = rsCurrent.GetString("CheckScript");
                Page.RegisterClientScriptBlock("CaltaDor.WebControls.PowerDataGrid Check", clientScript);
            }

            //下面这块是显示可滚动表格的设置
            if (IsShowScorll && !Page.IsStartupScriptRegistered("CaltaDor.WebControls.PowerDataGrid Scroll"))
            {
                string clientScript = rsCurrent.GetString("ScrollTable");
                Page.RegisterClientScriptBlock("CaltaDor.WebControls.PowerDataGrid Scroll", clientScript);

                // The init call passes the server ID and the numeric Height value, so a grid
                // without a set Height passes 0.
                Page.RegisterStartupScript
                ("CaltaDor.WebControls.PowerDataGrid Init", @"<script>makeScrollableTable('" + this.ID + "',true,'" + this.Height.Value.ToString() + @"');</script>");
            }

            if (IsTransparent)
            {
                //下面这块是设置Datagrid透明的    
                if (!Page.IsStartupScriptRegistered("CaltaDor.WebControls.PowerDataGrid Transparent"))
                {
                    string clientScript = rsCurrent.GetString("Tansparent");
                    Page.RegisterClientScriptBlock("CaltaDor.WebControls.PowerDataGrid Transparent", clientScript);
                }

                string StyleScript;
                StyleScript =
                            @"
				<style type=""text/css"">
					TABLE.Transparent" + this.ID + @" {position:absolute;filter:Alpha(opacity=60);z-index: -1;background-color:#306090;font-weight:expression(handleItem(this," + this.ID + @"));}</style>	";

                // Registered under a key that includes the grid ID, so each transparent grid gets
                // its own style rule matching the overlay table Render writes.
                Page.RegisterClientScriptBlock
                ("Transparent" + this.ID, StyleScript);
            }
        }

        protected override void OnSortCommand(DataGridSortCommandEventArgs e)
        {
            // The same expression as last time flips the direction, and a new expression starts
            // ascending. SortField is stored lowercased, so the comparison uses lowercased text.
            if (e.SortExpression.ToLower() == SortField)
                IsSortAscending = !IsSortAscending;
            else
                IsSortAscending = true;
            SortField = e.SortExpression.ToLower();

            // DataBind runs before the base handler. It revalidates SortField and may replace it
            // with DefaultSortColumn.
            this.DataBind();
            base.OnSortCommand(e);
        }

        /// <summary>
        /// 得到原来表格的输出
        /// </summary>    
        /// <returns></returns>
        private string OriginMarkup()
        {
            // Renders the base DataGrid into a string so Render can prefix it with _text and the
            // overlay table.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            base.Render(htmlWriter);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Splits the rendered grid into thead (header row), tbody (the rows of the current page)
        /// and tfoot (the rest, such as the pager), for the scrolling script.
        /// </summary>
        private string parseMarkup()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            base.Render(htmlWriter);
            string html = stringWriter.ToString();

            // The first ">" closes the opening table tag, and the first "</tr>" ends the header
            // row, so the header alone is placed in thead.
            html = html.Insert(html.IndexOf(">") + ">".Length, "<thead>");
            html = html.Insert(html.IndexOf("</tr>") + "</tr>".Length, "</thead><tbody>");

            int lastPage = 0;
            // Rows on this page: RecordsInLastPage on the last page, otherwise PageSize. For 25
            // records at 10 per page the last page has 5.
            if (this.CurrentPageIndex == this.PageCount - 1)
                lastPage = this.CalculateVirtualRecordCount().RecordsInLastPage;
            else
                lastPage = this.PageSize;

            int maxLength = html.Length;
            int findReult = 0;
            int subLength = 0;
            int nextResult = 0;
            int count = 1;

            while (findReult <= maxLength && nextResult > -1)
            {
                subLength = maxLength - findReult;
                // Searches for the exact adjacent sequence "</tr><tr". Because the header's
                // "</tr>" is now followed by "</thead><tbody>", the first match is the end of data
                // row 1, so count equals the number of data rows already closed.
                nextResult = html.IndexOf("</tr><tr", findReult, subLength);
                if (nextResult == -1)
                {
                    break;
                }
                else
                {
                    if (count == lastPage)
                    {
                        // After the last data row of the page, tbody is closed and tfoot opened,
                        // so the remaining rows, such as the pager, land in tfoot.
                        html = html.Remove(nextResult, "</tr><tr".Length);
                        html = html.Insert(nextResult, "</tr></tbody><tfoot><tr");
                        break;
                    }
                    findReult = nextResult + 1;
                    count++;
                }
            }
            int LastTablePos = html.LastIndexOf("</table>");
            // The last closing table tag becomes "</tfoot></table>". If no boundary was matched,
            // tfoot is closed without having been opened.
            html = html.Remove(LastTablePos, "</table>".Length);
            html = html.Insert(LastTablePos, "</tfoot></table>");
            return html;
        }

        /// <summary>
        /// With showPage false, only thead and tbody are added and no tfoot. Render passes true, so
        /// it always takes the tfoot path.
        /// </summary>
        private string parseMarkup(bool showPage)
        {
            if (!showPage)
            {
                StringWriter stringWriter = new StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                base.Render(htmlWriter);
                string html = stringWriter.ToString();

                html = html.Insert(html.IndexOf(">") + ">".Length, "<thead>");
                html = html.Insert(html.IndexOf("</tr>") + "</tr>".Length, "</thead><tbody>");

                int LastTablePos = html.LastIndexOf("</table>");
                html = html.Remove(LastTablePos, "</table>".Length);
                html = html.Insert(LastTablePos, "</tbody></table>");

                return html;
            }
            else
                return parseMarkup();
        }


        /// <summary>
        /// 调整SQL语句
        /// </summary>
        /// <param name="addCustomSortInfo"></param>
        private void AdjustSelectCommand(bool addCustomSortInfo)
        {
        }

        /// <summary>
        /// 转换颜色
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private string ColorToHtml(System.Drawing.Color color)
        {
            // Rebuilding the colour from its ARGB value drops any known-colour name, so ToHtml
            // returns a "#RRGGBB" string rather than a name.
            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.ToArgb()));
        }

        /// <summary>
        /// 创建当前页面的相关的信息
        /// </summary>
        /// <param name="cell"></param>
        private void BuildCurrentPage(TableCell cell)
        {
            // With zero records PageCount is 0, so index 0 fails this test and the no-data message
            // is shown. For index 2 of 3 pages with 25 records the text reads page 3 of 3, 25
            // records.
            if (this.CurrentPageIndex < 0 || this.CurrentPageIndex >= this.CalculateVirtualRecordCount().PageCount)
            {
                cell.Text = NoPageSelectedText;
                return;
            }
            cell.Text = String.Format(CurrentPageText,
                this.CurrentPageIndex + 1,
                this.CalculateVirtualRecordCount().PageCount,
                this.CalculateVirtualRecordCount().RecordCount);
        }

        /// <summary>
        /// First and previous links are enabled only when the current page is past the first; next
        /// and last only when it is before the last. With a single page all four are disabled.
        /// </summary>
        private void BuildNextPrevUI(TableCell cell)
        {
            bool enabled = this.CurrentPageIndex >= 0 && this.CurrentPageIndex <= this.CalculateVirtualRecordCount().PageCount - 1;
            bool prevEnabled = this.CurrentPageIndex > 0;
            bool nextEnabled = this.CurrentPageIndex < this.CalculateVirtualRecordCount().PageCount - 1;

            LinkButton addBtn = new LinkButton();
            addBtn.ID = "First";
            addBtn.CommandName = "FirstPAGE";
            addBtn.Font.Name = "宋体";
            addBtn.Font.Size = 9;
            addBtn.ForeColor = this.ForeColor;
            addBtn.ToolTip = "转到第一页";
            addBtn.Text = "首页";
            if (prevEnabled && enabled)
                addBtn.Enabled = true;
            else
                addBtn.Enabled = false;

            cell.Controls.Add(addBtn);
            cell.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

            LinkButton prevBtn = new LinkButton();
            prevBtn.ID = "Prev";
            prevBtn.CommandName = "PrevPAGE";
            prevBtn.Font.Name = "宋体";
            prevBtn.Font.Size = 9;
            prevBtn.ForeColor = this.ForeColor;
            prevBtn.ToolTip = "转到前一页";
            prevBtn.Text = "上页";
            if (prevEnabled && enabled)
                prevBtn.Enabled = true;
            else
                prevBtn.Enabled = false;

            cell.Controls.Add(prevBtn);
            cell.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

            LinkButton nextBtn = new LinkButton();
            nextBtn.ID = "Next";
            nextBtn.CommandName = "NextPAGE";
            nextBtn.Font.Name = "宋体";
            nextBtn.Font.Size = 9;
            nextBtn.ForeColor = this.ForeColor;
            nextBtn.ToolTip = "转到下一页";
            nextBtn.Text = "下页";
            if (nextEnabled && enabled)
                nextBtn.Enabled = true;
            else
                nextBtn.Enabled = false;
            cell.Controls.Add(nextBtn);
            cell.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));


            LinkButton lastBtn = new LinkButton();
            lastBtn.ID = "Last";
            lastBtn.CommandName = "LastPAGE";
            lastBtn.Font.Name = "宋体";
            lastBtn.Font.Size = 9;
            lastBtn.ForeColor = this.ForeColor;
            lastBtn.ToolTip = "转到最后一页";
            lastBtn.Text = "末页";
            if (nextEnabled && enabled)
                lastBtn.Enabled = true;
            else
                lastBtn.Enabled = false;
            cell.Controls.Add(lastBtn);
            cell.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
        }

        /// <summary>
        /// Page numbers are shown one-based but stored zero-based in each item's value. Page 3 has
        /// value "2", which WJPageList_SelectedIndexChanged passes to GoToPage.
        /// </summary>
        private void BuildNumericPagesUI(TableCell cell)
        {
            DropDownList goToPageText = new DropDownList();

            Literal lableGoPage = new Literal();
            lableGoPage.Text = "  转到：";

            Literal labelShowPage = new Literal();
            labelShowPage.Text = " 页";

            goToPageText.ID = "WJPageList";
            goToPageText.AutoPostBack = true;
            goToPageText.EnableViewState = true;
            // The fixed ID, together with the pager being rebuilt in OnItemCreated on every
            // request, lets the posted selection be matched and this handler fire.
            goToPageText.SelectedIndexChanged += new EventHandler(WJPageList_SelectedIndexChanged);
            goToPageText.Font.Name = this.Font.Name;
            goToPageText.ForeColor = this.ForeColor;
            goToPageText.Font.Size = 8;

            int count = 0;
            // With no pages, or an index of -1, a single blank item is shown disabled.
            if (this.CalculateVirtualRecordCount().PageCount <= 0 || this.CurrentPageIndex == -1)
            {
                goToPageText.Items.Add(" ");
                goToPageText.Enabled = false;
                goToPageText.SelectedIndex = 0;
            }
            else
            {
                for (int i = 1; i <= this.CalculateVirtualRecordCount().PageCount; i++)
                {
                    count = i - 1;
                    ListItem pageItem = new ListItem(i.ToString(), count.ToString());
                    goToPageText.Items.Add(pageItem);
                }
                // Setting the index directly assumes CurrentPageIndex is below PageCount.
                // DataBind's ValidatePageIndex resets out-of-range indexes to 0.
                goToPageText.SelectedIndex = this.CurrentPageIndex;
            }
            cell.Controls.Add(lableGoPage);
            cell.Controls.Add(goToPageText);
            cell.Controls.Add(labelShowPage);
        }

        /// <summary>
        /// 得到当前的记录数
        /// </summary>
        /// <returns></returns>
        private VirtualRecordCount pri_virtualRecordCount = new VirtualRecordCount();
        /// <summary>
        /// The result is cached while RecordCount is positive, and DataBind sets RecordCount to 0
        /// to force a recount. Zero records are never cached, so an empty source is queried again
        /// on each call.
        /// </summary>
        private VirtualRecordCount CalculateVirtualRecordCount()
        {

            if (pri_virtualRecordCount.RecordCount <= 0)
            {
                pri_virtualRecordCount = new VirtualRecordCount();
                // In XML mode the count is the number of rows in the loaded file. Otherwise a
                // COUNT(*) query runs against the database.
                pri_virtualRecordCount.RecordCount = IsXml ? GetMetaData(QueryCommand, GetConnectionString()).Rows.Count : this.GetQueryVirtualCount();
                pri_virtualRecordCount.RecordsInLastPage = PageSize;

                // Page count is a ceiling division. With 25 records and PageSize 10: 25/10 = 2,
                // remainder 5, so 3 pages with 5 in the last. With 20 records: 2 pages and
                // RecordsInLastPage stays 10.
                int pageCount = pri_virtualRecordCount.RecordCount / PageSize;
                int remainRecord = pri_virtualRecordCount.RecordCount % PageSize;

                if (remainRecord > 0)
                    pageCount++;

                pri_virtualRecordCount.PageCount = pageCount;

                if (remainRecord > 0)
                    pri_virtualRecordCount.RecordsInLastPage = remainRecord;
            }
            return pri_virtualRecordCount;
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void ClearCache()
        {
            // Only cached mode keeps a table in Page.Cache, so in non-cached mode this does
            // nothing.
            if (this.PagingMode == PagingMode.Cached)
            {
                Page.Cache.Remove(CacheKeyName);
            }
        }

        /// <summary>
        /// 增加Pager   
        /// </summary>
        /// <param name="cell"></param>
        private void CreatePager(TableCell cell)
        {

            // Builds a one-row, three-cell table: page text on the left, navigation links and page
            // drop-down on the right, then the export controls. It replaces the pager cell's
            // content.
            Table pagerTable = new Table();
            pagerTable.Font.Name = this.Font.Name;
            pagerTable.Font.Size = this.Font.Size;
            pagerTable.BorderStyle = this.BorderStyle;
            pagerTable.BorderWidth = Unit.Parse("0");
            pagerTable.BorderColor = this.BorderColor;
            pagerTable.Width = Unit.Parse("100%");
            pagerTable.BackColor = PagerStyle.BackColor;
            pagerTable.ForeColor = this.ForeColor;

            TableRow pagerRow = new TableRow();
            pagerTable.Rows.Add(pagerRow);

            TableCell currentPageCell = new TableCell();
            currentPageCell.HorizontalAlign = HorizontalAlign.Left;
            BuildCurrentPage(currentPageCell);
            pagerRow.Cells.Add(currentPageCell);

            TableCell nextPrevUICell = new TableCell();
            nextPrevUICell.HorizontalAlign = HorizontalAlign.Right;
            BuildNextPrevUI(nextPrevUICell);
            BuildNumericPagesUI(nextPrevUICell);

            pagerRow.Cells.Add(nextPrevUICell);

            TableCell exportDataCell = new TableCell();
            BuildExportDataUI(exportDataCell);
            pagerRow.Cells.Add(exportDataCell);
            cell.Controls.Add(pagerTable);
        }

        /// <summary>
        /// 创建行数统计的相关信息
        /// </summary>
        /// <param name="cell"></param>
        private void BuildRowCountInfo(TableCell cell)
        {

            // Builds a record-total literal from CalculateVirtualRecordCount. The "{2}" in the
            // text is not passed through String.Format, so it is written as it stands.
            Literal goToPageText = new Literal();
            goToPageText.Text = "<b>共</b>：<font color = '#ff0000'>" + this.CalculateVirtualRecordCount().RecordCount.ToString() + "</font> <b>条</b>，共</b><font color = '#0000ff'>{2}</font><b>条</b>";

            cell.Controls.Add(goToPageText);
        }

        /// <summary>
        /// 创建当前的导出记录
        /// </summary>
        /// <param name="cell"></param>
        private void BuildExportDataUI(TableCell cell)
        {

            // The drop-down values html, txt, xls, xml and xmlAttribut are the exact strings Save
            // compares against. The ID ddlExportFileType is how Save finds this list.
            Literal ControlText = new Literal();
            ControlText.Text = "导出文件为：";

            DropDownList ddlExportFileType = new DropDownList();
            ddlExportFileType.ID = "ddlExportFileType";

            ListItem htmlItem = new ListItem("Html文件", "html");
            ListItem txtItem = new ListItem("Txt文件", "txt");
            ListItem excelItem = new ListItem("Excel文件", "xls");
            ListItem xmlItem = new ListItem("XML文件", "xml");
            ListItem xmlAttributItem = new ListItem("带属性的XML文件", "xmlAttribut");

            ddlExportFileType.Items.Add(htmlItem);
            ddlExportFileType.Items.Add(txtItem);
            ddlExportFileType.Items.Add(excelItem);
            ddlExportFileType.Items.Add(xmlItem);
            ddlExportFileType.Items.Add(xmlAttributItem);

            Button btnSave = new Button();
            btnSave.Text = "保存";
            // Button clicks reach btn_Click and btnPrint_Click only because CreatePager rebuilds
            // these buttons on every request.
            btnSave.Click += new System.EventHandler(btn_Click);

            Button btnPrint = new Button();
            btnPrint.Text = "打印";
            btnPrint.Click += new System.EventHandler(btnPrint_Click);

            cell.VerticalAlign = VerticalAlign.Top;
            if (IsShowPrint || IsShowSave)
            {
                cell.Controls.Add(ControlText);
                cell.Controls.Add(ddlExportFileType);
            }
            if (IsShowSave)
                cell.Controls.Add(btnSave);
            if (IsShowPrint)
                cell.Controls.Add(btnPrint);
        }

        /// <summary>
        /// 删除更新新加记录的相关操作。
        /// </summary>
        /// <param name="cell"></param>
        private void BuildDeleteUpdateNew(TableCell cell)
        {
            // Adds a delete button with no click handler attached.
            Button btnDelete = new Button();
            btnDelete.Text = "删除记录";
            btnDelete.ToolTip = "必须指定关键字！";
            cell.Controls.Add(btnDelete);
        }

        /// <summary>
        ///  Where条件中有没有指定的属性
        /// </summary>
        /// <param name="select"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool InWhereNotInSelect(string select, string field)
        {
            // Upper-cases only the select text; field is searched as given. It returns true only
            // when a WHERE appears after position 0 and field is not found after it, false when
            // there is no WHERE or field does occur after it.
            string tempStr = select.ToUpper();

            int whereIndex = tempStr.IndexOf("WHERE");

            if (whereIndex > 0)
            {
                int fieldIndex = tempStr.IndexOf(field, whereIndex, tempStr.Length - whereIndex);
                if (fieldIndex <= 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public override void DataBind()
        {

            // Without an XML file, a missing connection string or query returns before
            // base.DataBind, so the grid keeps its previous items.
            if (XmlFile == string.Empty)
                if (GetConnectionString() == string.Empty || QueryCommand == string.Empty)
                    return;

            if (!IsXml && SortField != null && SortField != string.Empty)
            {
                // A SortField with a direction, such as "name asc", is split on its first space.
                // It is kept only if the name occurs in QueryCommand past position 0 and
                // InWhereNotInSelect returns true for it; otherwise it is cleared.
                int pos = SortField.IndexOf(" ");
                string field = string.Empty;
                if (pos >= 0)
                {
                    field = SortField.Remove(pos, SortField.Length - pos).Trim();
                    //如果指定的sql字段为空或者该字符串无法找到Sql字符串中或者是在Where中找到的话那么将排序字符串设置为空。
                    if (QueryCommand.IndexOf(field) <= 0 || !InWhereNotInSelect(QueryCommand, field))
                        SortField = string.Empty;
                }
                else
                {
                    // A bare field name is cleared only when neither it nor "*" appears in
                    // QueryCommand past position 0. With "SELECT * FROM t", "*" is at 7, so any
                    // bare name is kept.
                    int pos1 = QueryCommand.IndexOf(SortField);
                    int pos2 = QueryCommand.IndexOf("*");
                    if (pos1 <= 0 && pos2 <= 0)
                        SortField = string.Empty;
                }
            }

            // An empty sort falls back to DefaultSortColumn, lowercased. If that is also empty,
            // PrepareCommand later picks a key or first column.
            if (SortField == string.Empty)
                SortField = GetSortFieldFromDefaultSortColumn();
            // Resetting the count makes the next CalculateVirtualRecordCount requery, so inserts
            // and deletes since the last bind are reflected.
            pri_virtualRecordCount.RecordCount = 0;
            if (this.PagingMode == PagingMode.Cached)
            {
                // The cache entry is removed before loading, so in cached mode GetAllData reloads
                // the source on each DataBind and stores it again for GetDataTable.
                ClearCache();
                GetAllData();
            }
            else
                GetPageData();

            base.DataBind();
        }

        private string GetConnectionString()
        {
            // An appSettings entry named ConnectionString takes precedence over the
            // ViewState-backed ConnectionString property.
            if (System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"] != null)
            {
                return System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"].ToString();
            }
            else
            {
                return ConnectionString;
            }
        }

        /// <summary>
        /// 得到当前的所有的数据
        /// </summary>
        private void GetAllData()
        {
            DataTable tableDataView = (DataTable)Page.Cache[CacheKeyName];
            DataSet dataGridDataSet = new DataSet();
            if (tableDataView == null)
            {
                if (XmlFile != string.Empty)
                {
                    try
                    {
                        // The schema is loaded from the same path with an .xsd extension before
                        // the data, so column types come from the schema. A missing schema file
                        // throws out of DataBind.
                        dataGridDataSet.ReadXmlSchema(this.Context.Server.MapPath(System.IO.Path.ChangeExtension(XmlFile, "xsd")));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    dataGridDataSet.ReadXml(this.Context.Server.MapPath(XmlFile));
                    tableDataView = dataGridDataSet.Tables[0];
                }
                else
                {
                    // In the SQL case the whole unpaged result of QueryCommand is filled. Only the
                    // first table of the DataSet is used.
                    AdjustSelectCommand(true);
                    createFactory = new CreateFactory(TypeOfConnection);
                    IDbDataAdapter dataAdapter = createFactory.factory.CreateDataAdapter(
                        QueryCommand, GetConnectionString());
                    DataSet dataGridDataSetTem = new DataSet();
                    dataAdapter.Fill(dataGridDataSetTem);
                    tableDataView = dataGridDataSetTem.Tables[0];
                }
                // Stored with an absolute expiry of CacheDuration seconds from now. With the
                // default of 180 the entry lasts three minutes whether or not it is read.
                Page.Cache.Insert(CacheKeyName, tableDataView, null, DateTime.Now.AddSeconds(CacheDuration), System.Web.Caching.Cache.NoSlidingExpiration);
            }

            // Sorting is done by the DataView in memory, using SortField ascending or
            // SortFieldDESC. The DataGrid pages this view itself.
            this.DataSource = new DataView(tableDataView, null, (IsSortAscending ? SortField : SortFieldDESC), DataViewRowState.CurrentRows);
            ValidatePageIndex();
            if (this.CurrentPageIndex == -1)
                this.DataSource = null;
        }

        /// <summary>
        /// 得到当前页码的数据
        /// </summary>
        private void GetPageData()
        {
            // The count must be known before the page query, because VirtualItemCount drives the
            // grid's PageCount and PrepareCommand needs RecordsInLastPage for the last page.
            VirtualRecordCount countInfo = CalculateVirtualRecordCount();
            AdjustSelectCommand(false);

            // VirtualItemCount lets the base DataGrid compute PageCount from the total instead of
            // the page-sized data source.
            this.VirtualItemCount = countInfo.RecordCount;

            ValidatePageIndex();

            if (this.CurrentPageIndex == -1)
                return;

            IDbCommand selectCmd = PrepareCommand(countInfo);
            if (selectCmd == null)
                return;

            createFactory = new CreateFactory(TypeOfConnection);
            IDbDataAdapter dataAdapter = createFactory.factory.CreateDataAdapter(selectCmd);
            DataSet dataGridDataSet = new DataSet();
            dataAdapter.Fill(dataGridDataSet);
            // The DataSource holds only the current page's rows, already in the requested order.
            this.DataSource = dataGridDataSet.Tables[0].DefaultView;
        }

        /// <summary>
        /// Returns the table GetAllData cached for this page and control. It returns null in
        /// non-cached mode or once the entry has expired.
        /// </summary>
        public System.Data.DataTable GetDataTable()
        {
            return (System.Data.DataTable)Page.Cache[CacheKeyName];
        }

        /// <summary>
        /// In XML mode the SQL and connection arguments are ignored and the whole file is returned.
        /// Otherwise the query runs through CreateDataTableByType.
        /// </summary>
        public DataTable GetMetaData(string SQL, string ConnString)
        {
            DataTable dt;
            if (XmlFile != string.Empty)
            {
                DataSet ds = new DataSet();
                try
                {
                    ds.ReadXmlSchema(this.Context.Server.MapPath(System.IO.Path.ChangeExtension(XmlFile, "xsd")));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                ds.ReadXml(this.Context.Server.MapPath(XmlFile));

                dt = ds.Tables[0];
            }
            else
            {
                dt = CreateDataTableByType(SQL, ConnString);
            }
            return dt;
        }


        public DataTable CreateDataTableByType(string cmdText, string ConnString)
        {
            DataSet ds = new DataSet();

            createFactory = new CreateFactory(TypeOfConnection);
            // The factory is chosen by its runtime type name. For "SQLDBFactory" the query is
            // wrapped in SET FMTONLY ON/OFF, so SQL Server returns column metadata without rows;
            // other factories run the full query.
            if (createFactory.factory.GetType().Name == "SQLDBFactory")
            {
                IDbDataAdapter dataAdapter = createFactory.factory.CreateDataAdapter("SET FMTONLY ON;" + cmdText + ";SET FMTONLY OFF;", ConnString);
                dataAdapter.Fill(ds);
            }
            else
            {
                IDbDataAdapter dataAdapter = createFactory.factory.CreateDataAdapter(cmdText, ConnString);
                dataAdapter.Fill(ds);
            }
            return ds.Tables[0];
        }

        public int GetQueryVirtualCount()
        {
            string commandText = QueryCommand;
            // ORDER BY is cut off case-insensitively because SQL Server rejects ORDER BY inside a
            // derived table without TOP. For "SELECT a FROM t ORDER BY a" the count becomes
            // "SELECT COUNT(*) FROM (SELECT a FROM t ) as table1".
            int orderbyIndex = commandText.IndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            if (orderbyIndex > 0)
            {
                commandText = commandText.Substring(0, orderbyIndex);
            }

            // The ConnectionString property is tested, not GetConnectionString. A match at
            // position 0 does not count, since the test needs an index above 0.
            if (ConnectionString.ToLower().IndexOf("orcale") > 0)
                commandText = string.Format(PagingCommandText.Replace("as table1", ""), commandText);
            else
                commandText = string.Format(PagingCommandText, commandText);

            createFactory = new CreateFactory(TypeOfConnection);
            IDbConnection dbConn = createFactory.factory.CreateConnection(GetConnectionString());
            IDbCommand dbComm = createFactory.factory.CreateCommand(commandText, dbConn);

            // The connection is opened just for the scalar and closed in finally, even when the
            // query throws.
            dbComm.Connection.Open();
            try
            {
                return Convert.ToInt32(dbComm.ExecuteScalar());
            }
            finally
            {
                dbComm.Connection.Close();
            }
        }

        /// <summary>
        /// 得到排序的字段的通过缺省的方式
        /// </summary>
        /// <returns></returns>
        private string GetSortFieldFromDefaultSortColumn()
        {
            return DefaultSortColumn.ToLower();
        }

        /// <summary>
        /// 转到指定的页面。
        /// </summary>
        /// <param name="pageIndex"></param>
        private void GoToPage(int pageIndex)
        {
            // Sets the index, rebinds with that page, then raises the base PageIndexChanged so
            // page-level subscribers are told about the change.
            this.CurrentPageIndex = pageIndex;
            //重新设置PowerDataGrid的状态。
            this.DataBind();
            base.OnPageIndexChanged(new DataGridPageChangedEventArgs(this, pageIndex));
        }
        /// <summary>
        /// 设置操作语句
        /// </summary>
        /// <param name="countInfo"></param>
        /// <returns></returns>
        private IDbCommand PrepareCommand(VirtualRecordCount countInfo)
        {
            // With no sort, one is derived: the first primary key column if the schema reports
            // one, otherwise the first column, stored with " asc". The nested TOP queries need an
            // ORDER BY to page.
            if (SortField == string.Empty)
            {
                DataTable schemaTable = CreateDataTableByType(this.QueryCommand, GetConnectionString());
                DataColumn col = null;
                if (schemaTable.PrimaryKey.Length > 0)
                    col = schemaTable.PrimaryKey[0];
                else
                    col = schemaTable.Columns[0];
                this.SortField = col.ColumnName + " asc";
            }
            int selectSize = this.PageSize;
            // The last page narrows the outer TOP to the leftover rows. For 25 records at 10 per
            // page, page index 2 gives TOP 30 then the last 5, rows 21 to 25; with TOP 10 it would
            // return rows 16 to 25.
            if (this.CurrentPageIndex == countInfo.PageCount - 1)
                selectSize = countInfo.RecordsInLastPage;

            // Descending order swaps {3} and {4}, so the inner and outer ORDER BY clauses invert
            // together and the page stays in the requested direction.
            object[] args = new object[5] {
				selectSize,
				this.PageSize*(this.CurrentPageIndex + 1),
				this.QueryCommand,
				(IsSortAscending ? this.SortField :this.SortFieldDESC),
				(IsSortAscending ? this.SortFieldDESC :this.SortField)
			};

            string commandText = string.Empty;
            if (ConnectionString.ToLower().IndexOf("orcale") > 0)
                commandText = string.Format(OracleQueryCommandText, args);
            else
                commandText = string.Format(QueryCommandText, args);

            createFactory = new CreateFactory(TypeOfConnection);
            IDbConnection dbConn = createFactory.factory.CreateConnection(GetConnectionString());
            IDbCommand dbComm = createFactory.factory.CreateCommand(commandText, dbConn);
            // The command is returned unopened; the data adapter in GetPageData opens its
            // connection when filling.
            return dbComm;
        }

        /// <summary>
        /// 验证索引。
        /// </summary>
        private void ValidatePageIndex()
        {
            // Uses the PageCount the grid reports at this point. An index at or beyond it, such as
            // 5 when only 3 pages remain, is reset to 0.
            if (this.PageCount <= this.CurrentPageIndex)
                this.CurrentPageIndex = 0;
        }

        private void BuildSimpleQueryUI(TableCell cell)
        {
        }

        private void BuildCommonTypeUI(TableCell cell)
        {
        }

        /// <summary>
        /// 创建日期类的控件。
        /// </summary>
        /// <param name="cell"></param>
        private void BuildDateTypeUI(TableCell cell)
        {
        }

        /// <summary>
        /// 保存到文件中。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string DataTable2Html(DataTable dt)
        {
            // These wrappers export a table's default view without print mode. They pass the view
            // straight to the matching DataView writer.
            return DataView2Html(dt.DefaultView, false);
        }

        private string DataTable2Text(DataTable dt)
        {
            return DataView2Text(dt.DefaultView);
        }
        private string DataTable2Xml(DataTable dt)
        {
            return DataView2Xml(dt.DefaultView);
        }

        private string DataTable2XmlWithAttributes(DataTable dt)
        {
            return DataView2XmlWithAttributes(dt.DefaultView);
        }

        /// <summary>
        /// 将DataView转成一个适用HTML的table。
        /// </summary>
        /// <param name="dataView"></param>
        /// <returns></returns>
        private string DataView2Html(DataView dv, bool isPrint)
        {
            // Writes everything through m_ExportWriter, which Initialize must have opened, and
            // always returns an empty string. An empty view returns before any output, leaving the
            // file empty.
            string result = string.Empty;

            try
            {
                int iColumns = 0;

                if (dv.Count == 0)
                    return "";

                iColumns = dv.Table.Columns.Count;   // get number of columns

                m_ExportWriter.WriteLine("<HTML><HEAD>");
                if (m_ContentType != "")
                    m_ExportWriter.WriteLine("<META HTTP-EQUIV='content-type' CONTENT='text/html; charset=" + m_ContentType + "'> ");
                this.WriteStyle();

                m_ExportWriter.WriteLine("</HEAD>");

                if (!isPrint)
                    m_ExportWriter.WriteLine("<BODY>");
                else
                    m_ExportWriter.WriteLine("<BODY onload = 'window.print()'>");
                // Table width follows the grid's Width, and the border width comes from
                // DataBorderSize.
                m_ExportWriter.Write("<table cellSpacing='0' cellPadding='0' width ='" + this.Width.ToString() + "' border='" + m_DataBorderSize.ToString() + "'");

                // An unset DataBorderColor is Color.Empty, so no bordercolor attribute is written
                // unless a colour was assigned.
                if (!m_DataBorderColor.IsEmpty)
                {
                    System.Web.UI.WebControls.WebColorConverter wcr = new System.Web.UI.WebControls.WebColorConverter();
                    m_ExportWriter.Write(" bordercolor='" + wcr.ConvertToString(this.m_DataBorderColor) + "'");
                }
                m_ExportWriter.WriteLine(">");

                if (this.Title != "")
                {
                    // The title row spans every column so it sits centred across the whole table.
                    m_ExportWriter.Write("<tr class='title'><td  align='center' colspan='" + iColumns.ToString() + "' ");
                    m_ExportWriter.Write("><b>");
                    m_ExportWriter.Write(this.Title + "</b>");
                    m_ExportWriter.WriteLine("</td></tr>");
                }

                // write out table fields
                m_ExportWriter.Write("<tr valign='middle'>");
                foreach (DataColumn dc in dv.Table.Columns)
                {
                    // write column headers
                    m_ExportWriter.Write("<td>" + dc.ToString() + "</td>");
                }
                m_ExportWriter.WriteLine("</tr>");

                // write out data
                for (int iRows = 0; iRows <= dv.Count - 1; iRows++)
                {
                    m_ExportWriter.Write("<tr>");
                    for (int i = 0; i <= iColumns - 1; i++)
                    {
                        m_ExportWriter.Write("<td");

                        object o = dv[iRows][i];
                        // DBNull and empty values are written as &nbsp;, so no cell is written
                        // empty. Other values are written as their ToString text, without HTML
                        // encoding.
                        if (o == System.DBNull.Value)
                            o = "&nbsp;";

                        if (o.ToString() == "") o = "&nbsp;";

                        string text = o.ToString();
                        m_ExportWriter.Write(">");

                        m_ExportWriter.Write(text);
                        m_ExportWriter.Write("</td>");
                    }
                    m_ExportWriter.WriteLine("</tr>");
                }

                m_ExportWriter.WriteLine("</TABLE></BODY></HTML>");
            }
            catch (Exception e)
            {
                throw (e);
            }

            return result;
        }

        /// <summary>
        /// 将DataView转成一个适用txt文本格式的内容。
        /// </summary>
        /// <param name="dataView"></param>
        /// <returns></returns>
        private string DataView2Text(DataView dv)
        {
            // Writes every column header and value followed by the delimiter, including after the
            // last column. With "," and columns a and b the header line is "a,b,".
            string result = string.Empty;

            try
            {
                int iColumns = 0;
                // An empty delimiter becomes a single space here. Data2CSV sets "," first when it
                // is empty, so the space applies only to other callers.
                if (m_Delimeter == "")
                    m_Delimeter = " ";

                if (dv.Count == 0)
                    return "";

                iColumns = dv.Table.Columns.Count;

                foreach (DataColumn dc in dv.Table.Columns)
                {
                    m_ExportWriter.Write(dc.ToString());
                    m_ExportWriter.Write(this.Delimeter);
                }

                m_ExportWriter.WriteLine("");

                for (int iRows = 0; iRows <= dv.Count - 1; iRows++)
                {
                    for (int i = 0; i <= iColumns - 1; i++)
                    {
                        object o = dv[iRows][i];
                        if (o == System.DBNull.Value)
                            o = "";

                        string text = o.ToString();

                        m_ExportWriter.Write(text);
                        m_ExportWriter.Write(this.Delimeter);
                    }
                    m_ExportWriter.WriteLine("");
                }
            }
            catch (Exception e)
            {
                throw (e);
            }

            return result;
        }

        /// <summary>
        /// 将DataView转成一个适用的XML输出流，输出到文件中。
        /// </summary>
        /// <param name="dataView"></param>
        /// <returns></returns>
        /*
        <?xml version="1.0" encoding="utf-8" ?>
        <Title>
        <Record>
        <NVCFAMILY>34</NVCFAMILY>
        <NVCMODEL>HVC03-YYYY</NVCMODEL>
        </Record>
        </Title>
        */
        private string DataView2Xml(DataView dv)
        {
            string result = string.Empty;

            try
            {
                int iColumns = 0;

                if (dv.Count == 0) return "";
                iColumns = dv.Table.Columns.Count;

                // The title is the XML root element name: empty becomes "Data", and spaces and
                // apostrophes become underscores, so "My Data" gives root element My_Data. The
                // change is written back to Title and lasts for the rest of the request.
                if (this.Title == null || this.Title.Length == 0)
                    this.Title = "Data";
                this.Title = this.Title.Replace(" ", "_").Replace("'", "_");

                m_ExportWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                m_ExportWriter.WriteLine("<" + this.Title + ">");

                for (int iRows = 0; iRows <= dv.Count - 1; iRows++)
                {
                    m_ExportWriter.WriteLine(" <Record>");
                    for (int i = 0; i <= iColumns - 1; i++)
                    {
                        object o = dv[iRows][i];
                        if (o == System.DBNull.Value)
                            o = "";
                        // Null and empty values are written as self-closing elements named after
                        // the column.
                        if (o.ToString() == "")
                            m_ExportWriter.WriteLine(" <" + dv.Table.Columns[i].ToString() + " />");
                        else
                        {
                            m_ExportWriter.Write(" <" + dv.Table.Columns[i].ToString() + ">");
                            // "&" is escaped first so the entities added by the later replacements
                            // are not escaped again. Column names are used as element names as
                            // they are.
                            m_ExportWriter.Write(o.ToString().Replace("&", "&amp;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;"));
                            m_ExportWriter.WriteLine("</" + dv.Table.Columns[i].ToString() + ">");
                        }
                    }
                    m_ExportWriter.WriteLine(" </Record>");
                }

                m_ExportWriter.WriteLine("</" + this.Title + ">");
            }
            catch (Exception e)
            {
                throw (e);
            }

            return result;
        }

        /// <summary>
        /// 将DataView转成一个适用的XML输出流，输出到文件中。
        /// </summary>
        /// <param name="dataView"></param>
        /// <returns></returns>
        /*
        <?xml version="1.0" encoding="utf-8" ?>
        <Title>
        <Record NVCFAMILY='34' NVCMODEL='HVC03-YYYY' />
        </Title>
        */
        private string DataView2XmlWithAttributes(DataView dv)
        {
            // Writes one Record element per row, with each column as a single-quoted attribute on
            // its own line.
            string result = string.Empty;

            try
            {
                int iColumns = 0;

                if (dv.Count == 0) return "";
                iColumns = dv.Table.Columns.Count;

                if (this.Title == null || this.Title.Length == 0)
                    this.Title = "Data";
                this.Title = this.Title.Replace(" ", "_").Replace("'", "_");

                m_ExportWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                m_ExportWriter.WriteLine("<" + this.Title + ">");

                for (int iRows = 0; iRows <= dv.Count - 1; iRows++)
                {
                    m_ExportWriter.Write(" <Record");
                    for (int i = 0; i <= iColumns - 1; i++)
                    {
                        object o = dv[iRows][i];
                        if (o == System.DBNull.Value)
                            o = "";

                        m_ExportWriter.Write(" " + dv.Table.Columns[i].ToString() + "='");
                        // Apostrophes become &apos; because the attribute values are delimited
                        // with single quotes. Null values become empty attributes.
                        m_ExportWriter.Write(o.ToString().Replace("&", "&amp;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;"));
                        m_ExportWriter.WriteLine("'");
                    }
                    m_ExportWriter.WriteLine(" />");

                }

                m_ExportWriter.WriteLine("</" + this.Title + ">");
            }
            catch (Exception e)
            {
                throw (e);
            }

            return result;
        }

        /// <summary>
        /// 转成适用CSV格式的文本文件。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private bool Data2CSV(DataView dv)
        {
            // Checks that the file name ends in "txt", then runs Initialize, the text writer and
            // Finish in that order. Any other extension throws. Here an empty delimiter defaults
            // to a comma.
            try
            {
                if (m_ExportFileName.Substring(m_ExportFileName.Length - 3, 3).ToLower() == "txt")
                {
                    this.Initialize();
                    if (m_Delimeter == string.Empty)
                        m_Delimeter = ",";
                    this.DataView2Text(dv);
                    this.Finish();
                    return true;
                }
                else
                    throw (new Exception(m_ExportFileName + " 是无效的CSV文件！"));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 转成适用Excel格式的HTML文件。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private bool Data2Excel(DataView dv)
        {
            // Excel output is the same HTML table as the HTML export, written to a file ending in
            // "xls". Save also adds the content-disposition header.
            try
            {
                if (m_ExportFileName.Substring(m_ExportFileName.Length - 3, 3).ToLower() == "xls")
                {
                    this.Initialize();
                    this.DataView2Html(dv, false);
                    this.Finish();
                    return true;
                }
                else
                    throw (new Exception(m_ExportFileName + " 是无效的Excel文件！"));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 转成适用HTML格式的HTML文件。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private bool Data2Html(DataView dv, bool isPrint)
        {
            // The last four characters must be "html". With isPrint true the page calls
            // window.print on load, which Print relies on.
            try
            {
                if (m_ExportFileName.Substring(m_ExportFileName.Length - 4, 4).ToLower() == "html")
                {
                    this.Initialize();
                    this.DataView2Html(dv, isPrint);
                    this.Finish();
                    return true;
                }
                else
                    throw (new Exception(m_ExportFileName + " 是无效的HTML文件！"));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 转成适用XML格式的文件。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private bool Data2Xml(DataView dv)
        {
            // Data2Xml and Data2XmlWithAttributes both require an "xml" ending. They differ only
            // in which writer runs between Initialize and Finish.
            try
            {
                if (m_ExportFileName.Substring(m_ExportFileName.Length - 3, 3).ToLower() == "xml")
                {
                    this.Initialize();
                    this.DataView2Xml(dv);
                    this.Finish();
                    return true;
                }
                else
                    throw (new Exception(m_ExportFileName + " 是无效的XML文件！"));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 转成适用XML格式的文件，带有属性的XML文件。
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        private bool Data2XmlWithAttributes(DataView dv)
        {
            try
            {
                if (m_ExportFileName.Substring(m_ExportFileName.Length - 3, 3).ToLower() == "xml")
                {
                    this.Initialize();
                    this.DataView2XmlWithAttributes(dv);
                    this.Finish();
                    return true;
                }
                else
                    throw (new Exception(m_ExportFileName + " 是无效的XML文件！"));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 完成输出。
        /// </summary>
        /// <returns></returns>
        private void Finish()
        {
            // Closing the writer flushes the file before the popup script points a browser at it.
            // PopUpWindow only sets _text, which the next Render writes out.
            try
            {
                m_ExportWriter.Close();
                PopUpWindow();
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <returns></returns>
        private bool Initialize()
        {
            // The file goes beside the requested page on disk. FileMode.CreateNew throws if the
            // name exists, which the GUID names from Save and Print avoid. An empty name returns
            // false and leaves the writer unset.
            try
            {
                if (m_ExportFileName != "")
                {
                    FileStream fs = new FileStream(this.CurrentPath(Page.Request.PhysicalPath) + m_ExportFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    m_ExportWriter = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
                    // The popup URL is the page's virtual directory plus the same file name, so it
                    // points at the file just created.
                    m_PopupURL = this.CurrentVPath(Page.Request.Path) + m_ExportFileName;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 弹出窗口来查看输出文件。
        /// </summary>
        private void PopUpWindow()
        {
            // A non-empty URL becomes a window.open script in _text, which Render writes before
            // the grid.
            if (m_PopupURL.Length > 0)
                _text = "<script language='javascript'>window.open('" + m_PopupURL + "')</script>";
        }

        /// <summary>
        /// 执行SQL语句。
        /// </summary>
        /// <param name="strQuery"></param>
        /// <returns></returns>
        private DataView ExecutQuery(string strQuery)
        {
            // Exports cover the full result, not just the current page. The XML branch reloads the
            // file and the SQL branch fills QueryCommand, and both are sorted like the grid.
            DataView dvContent;
            if (IsXml)
                dvContent = GetMetaData(strQuery, GetConnectionString()).DefaultView;
            else
            {
                createFactory = new CreateFactory(TypeOfConnection);
                IDbDataAdapter dataAdapter = createFactory.factory.CreateDataAdapter(
                    QueryCommand, GetConnectionString());
                DataSet dataGridDataSetTem = new DataSet();
                dataAdapter.Fill(dataGridDataSetTem);
                dvContent = dataGridDataSetTem.Tables[0].DefaultView;
            }
            dvContent.Sort = (IsSortAscending ? SortField : SortFieldDESC);

            return dvContent;
        }

        /// <summary>
        /// Depth-first search by ID: a direct match returns at once. The first control that has
        /// children is searched, and its result is returned even when null, so later siblings are
        /// not checked after it.
        /// </summary>
        private System.Web.UI.Control GetControl(System.Web.UI.ControlCollection controls, string controlName)
        {
            // any controls ?
            foreach (System.Web.UI.Control c in controls)
            {
                // name match ?
                if (c.ID == controlName)
                    return c;

                // search in sub sontrol
                if (c.HasControls())
                    return GetControl(c.Controls, controlName);
            }
            return null;
        }

        /// <summary>
        /// 获得当前的文件所在的硬盘目录。
        /// </summary>
        /// <param name="physicalPath"></param>
        /// <returns></returns>
        private string CurrentPath(string physicalPath)
        {
            // Cuts the path at its last directory separator and keeps the separator, so
            // "C:\site\app\page.aspx" gives "C:\site\app\".
            int iLen = physicalPath.LastIndexOf(Path.DirectorySeparatorChar);
            int iLenFileName = physicalPath.Length - iLen;
            return physicalPath.Remove(iLen, iLenFileName) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 获得当前的文件所在的Web目录。
        /// </summary>
        /// <param name="physicalPath"></param>
        /// <returns></returns>
        private string CurrentVPath(string physicalPath)
        {
            // Same cut on "/" for virtual paths, so "/app/page.aspx" gives "/app/".
            int iLen = physicalPath.LastIndexOf("/");
            int iLenFileName = physicalPath.Length - iLen;
            return physicalPath.Remove(iLen, iLenFileName) + "/";
        }

        /// <summary>
        /// 获得文件名（不包括路径）。
        /// </summary>
        /// <param name="allpathFileName"></param>
        /// <returns></returns>
        private string CurrentFileName(string allpathFileName)
        {
            // Removes everything before the last backslash but keeps the backslash itself, so
            // "C:\a\b.txt" gives "\b.txt".
            int iLen = allpathFileName.LastIndexOf("\\");
            return allpathFileName.Remove(0, iLen);
        }

        private void Print(System.Web.UI.WebControls.Button btn)
        {
            // A GUID name ending in .html passes Data2Html's extension check and avoids the
            // CreateNew collision.
            m_ExportFileName = System.Guid.NewGuid().ToString() + ".html";
            Data2Html(this.ExecutQuery(QueryCommand), true);
            // The grid is rebound after exporting so it shows data again on this postback.
            this.DataBind();
        }
        /// <summary>
        /// 保存文件。
        /// </summary>
        /// <param name="btn"></param>
        private void Save(System.Web.UI.WebControls.Button btn)
        {
            string type = "html";
            // The drop-down is found among the clicked button's siblings in the export cell. If it
            // is not found, the type stays "html".
            Control ctrl = GetControl(btn.Parent.Controls, "ddlExportFileType");
            if (ctrl != null)
            {
                type = ((DropDownList)ctrl).SelectedValue;
            }
            if (type == "html")
            {
                m_ExportFileName = System.Guid.NewGuid().ToString() + ".html";
                Data2Html(this.ExecutQuery(QueryCommand), false);
            }
            if (type == "txt")
            {
                m_ExportFileName = System.Guid.NewGuid().ToString() + ".txt";
                Data2CSV(this.ExecutQuery(QueryCommand));
            }
            if (type == "xls")
            {
                m_ExportFileName = System.Guid.NewGuid().ToString() + ".xls";
                Data2Excel(this.ExecutQuery(QueryCommand));
                // The header sends the response as export.xls. The data itself is written to the
                // GUID-named file that the popup opens.
                this.Page.Response.AddHeader("content-disposition", "inline; filename=export.xls");
            }
            if (type == "xml")
            {
                m_ExportFileName = System.Guid.NewGuid().ToString() + ".xml";
                Data2Xml(this.ExecutQuery(QueryCommand));
            }
            if (type == "xmlAttribut")
            {
                m_ExportFileName = System.Guid.NewGuid().ToString() + ".xml";
                Data2XmlWithAttributes(this.ExecutQuery(QueryCommand));
            }
            this.DataBind();
        }

        private void WriteStyle()
        {
            // Writes an empty style block into the exported HTML head.
            m_ExportWriter.WriteLine("<style>");
            m_ExportWriter.WriteLine("</style>");
        }

        /// <summary>
        /// Casts the sender to Button and passes it on, so Save can find the type drop-down beside
        /// it.
        /// </summary>
        private void btn_Click(object sender, System.EventArgs e)
        {
            Save((System.Web.UI.WebControls.Button)sender);
        }

        private void btnPrint_Click(object sender, System.EventArgs e)
        {
            Print((System.Web.UI.WebControls.Button)sender);
        }

        /// <summary>
        ///  当查询框中的选择字段选择变化的后触发的方法。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WJPageList_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The selected value is the zero-based page index. If it is missing or not a number,
            // the conversion fails and page 0 is used.
            DropDownList txt = (DropDownList)sender;
            int pageIndex = 0;
            try
            {
                pageIndex = Convert.ToInt32(txt.SelectedItem.Value);
            }
            catch
            { pageIndex = 0; }
            GoToPage(pageIndex);
        }
    }
}

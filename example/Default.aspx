<%@ Page Language="C#" %>
<%@ Register TagPrefix="cd" Namespace="CaltaDor.Web.UI" Assembly="CaltaDor.Web.UI" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			xmlGrid.DataBind();
			sqlGrid.DataBind();
			pagedGrid.DataBind();
		}
	}
</script>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>PowerDataGrid example</title></head>
<body>
<form id="form1" runat="server">
	<h3>XML</h3>
	<cd:PowerDataGrid id="xmlGrid" runat="server" XmlFile="Products.xml" AllowPaging="true" PageSize="5"
		AllowSorting="true" IsShowCheckAll="true" ItemShowLength="12" Width="600" />
	<h3>SQL, all rows cached</h3>
	<cd:PowerDataGrid id="sqlGrid" runat="server" TypeOfConnection="SQL" QueryCommand="SELECT * FROM products"
		AllowPaging="true" PageSize="5" AllowSorting="true" DefaultSortColumn="Name" IsShowCheckAll="true" Width="600" />
	<h3>SQL, one window a page</h3>
	<cd:PowerDataGrid id="pagedGrid" runat="server" TypeOfConnection="SQL" QueryCommand="SELECT * FROM products"
		AllowPaging="true" AllowCustomPaging="true" PageSize="5" AllowSorting="true" IsShowScorll="true" Height="150" Width="600" />
</form>
</body>
</html>

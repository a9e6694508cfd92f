<%@ Page Language="C#" %>
<%@ Register TagPrefix="cd" Namespace="CaltaDor.Web.UI" Assembly="CaltaDor.Web.UI" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			xmlGrid.DataBind();
		}
	}
</script>
<html>
<head><title>PowerDataGrid example</title></head>
<body>
<form id="form1" runat="server">
	<h3>XML</h3>
	<cd:PowerDataGrid id="xmlGrid" runat="server" XmlFile="Products.xml" AllowPaging="true" PageSize="5"
		AllowSorting="true" IsShowCheckAll="true" ItemShowLength="12" Width="600" />
</form>
</body>
</html>

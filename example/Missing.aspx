<%@ Page Language="C#" %>
<%@ Register TagPrefix="cd" Namespace="CaltaDor.Web.UI" Assembly="CaltaDor.Web.UI" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			grid.DataBind();
	}
</script>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /></head>
<body>
<form id="form1" runat="server">
	<cd:PowerDataGrid id="grid" runat="server" TypeOfConnection="SQL" QueryCommand="SELECT * FROM nosuch" AllowPaging="true" PageSize="5" />
</form>
</body>
</html>

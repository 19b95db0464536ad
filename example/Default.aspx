<%@ Page Language="C#" %>
<%@ Register Assembly="Evnono.Web" Namespace="Evnono.Web" TagPrefix="bi" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>BI Viewer example</title>
</head>
<body>
    <form id="form1" runat="server">
        <bi:BIViewer ID="Viewer" runat="server" ConnectionStringName="Sales" AutorunQueryOnLoad="true" />
    </form>
</body>
</html>

<%@ Page Language="C#" Inherits="Day16___DataSet.Default" Trace="true" %>
<html>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>

<%@ Page Language="C#" Inherits="_Default" ValidateRequest="false" %>
<html>
<head><title>Files</title><link href="App_Themes/main/StyleSheet.css" type="text/css" rel="stylesheet" /></head>
<body>
<form runat="server">
<asp:Label ID="OriginalName" runat="server" />
<table>
<tr><th></th><th>Name</th><th>Type</th><th>Size</th><th>Modified</th></tr>
<asp:Repeater ID="FolderItems" runat="server"><ItemTemplate>
<tr><td><asp:Image runat="server" ImageUrl='<%# GetImageFromType(Eval("Type")) %>' /></td><td><%# Eval("Name") %></td><td><%# Eval("Type") %></td><td><%# Eval("Size") %></td><td><%# Eval("Modified") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</form>
</body>
</html>

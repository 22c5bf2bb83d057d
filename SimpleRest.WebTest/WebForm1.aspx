<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/WebForm1.aspx.cs" Inherits="SimpleRest.WebTest.Default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>SimpleRest services</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TreeView ID="TreeView1" runat="server" OnSelectedNodeChanged="TreeView1_SelectedNodeChanged" />
        <div id="ServiceDiv" runat="server" visible="false">
            <h2><asp:Label ID="ServiceNameLabel" runat="server" /></h2>
            <p><asp:Label ID="ServiceDescriptionLabel" runat="server" /></p>
            <h3>Status codes</h3>
            <p><asp:Label ID="ServiceStatusCodesLabel" runat="server" /></p>
            <h3>Links</h3>
            <p><asp:Label ID="ServiceHelpLinksLabel" runat="server" /></p>
            <div id="OperationDiv" runat="server" visible="false">
                <h2><asp:Label ID="OperationUriLabel" runat="server" /></h2>
                <p><asp:Label ID="OperationDescriptionLabel" runat="server" /></p>
                <h3>Parameters</h3>
                <p><asp:Label ID="OperationParametersLabel" runat="server" /></p>
                <h3>Status codes</h3>
                <p><asp:Label ID="OperationStatusCodesLAbel" runat="server" /></p>
                <h3>Links</h3>
                <p><asp:Label ID="OperationHelpLinksLabel" runat="server" /></p>
            </div>
        </div>
    </form>
</body>
</html>

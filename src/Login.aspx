<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="FormularioRegistro1.Login" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Login</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Usuario <asp:TextBox ID="TextBox1" runat="server" /></p>
        <p>Contraseña <asp:TextBox ID="TextBox2" runat="server" TextMode="Password" /></p>
        <asp:Button ID="Button1" runat="server" Text="Entrar" OnClick="Button1_Click" />
        <div id="mensajer" runat="server" style="display:none"></div>
    </form>
</body>
</html>

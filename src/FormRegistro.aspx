<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FormRegistro.aspx.cs" Inherits="FormularioRegistro1.FormRegistro" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Registro</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Nombre <asp:TextBox ID="TextBox1" runat="server" /></p>
        <p>Apellido <asp:TextBox ID="TextBox2" runat="server" /></p>
        <p>Ciudad <asp:DropDownList ID="DropDownList1" runat="server" /></p>
        <p>Género
            <asp:DropDownList ID="DropDownList2" runat="server">
                <asp:ListItem Text="Sin especificar" Value="" />
                <asp:ListItem Text="Hombre" Value="Hombre" />
                <asp:ListItem Text="Mujer" Value="Mujer" />
            </asp:DropDownList>
        </p>
        <p>Usuario <asp:TextBox ID="TextBox3" runat="server" /></p>
        <p>Contraseña <asp:TextBox ID="TextBox4" runat="server" /></p>
        <p>Correo <asp:TextBox ID="TextBox5" runat="server" /></p>
        <p>Teléfono <asp:TextBox ID="TextBox6" runat="server" /></p>
        <div id="mensajer" runat="server" style="display:none"></div>
        <asp:Button ID="Button1" runat="server" Text="Guardar" OnClick="Button_Click1" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancelar" OnClientClick="location.href = 'listado.aspx'; return false;" />
    </form>
</body>
</html>

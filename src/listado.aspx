<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="listado.aspx.cs" Inherits="FormularioRegistro1.listado" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Listado</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            Id <asp:TextBox ID="TextBox10" runat="server" />
            Ciudad <asp:DropDownList ID="DropDownList1" runat="server" />
            Género
            <asp:DropDownList ID="DropDownList2" runat="server">
                <asp:ListItem Text="Todos" Value="%" />
                <asp:ListItem Text="Sin especificar" Value="" />
                <asp:ListItem Text="Hombre" Value="Hombre" />
                <asp:ListItem Text="Mujer" Value="Mujer" />
            </asp:DropDownList>
            Texto <asp:TextBox ID="TextBox20" runat="server" />
            <asp:Button ID="Button2" runat="server" Text="Buscar" OnClick="listarbd" />
        </p>
        <div id="mensajev" runat="server" style="display:none"></div>
        <div id="mensajer" runat="server" style="display:none"></div>
        <asp:GridView ID="GridView1" runat="server" ShowFooter="true" AutoGenerateColumns="false">
            <Columns>
                <asp:HyperLinkField Text="Editar" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="FormRegistro1.aspx?id={0}" />
                <asp:BoundField DataField="Id" HeaderText="Id" />
                <asp:BoundField DataField="Nombre" HeaderText="Nombre" />
                <asp:BoundField DataField="Apellido" HeaderText="Apellido" />
                <asp:BoundField DataField="Ciudad" HeaderText="Ciudad" />
                <asp:BoundField DataField="Genero" HeaderText="Género" />
                <asp:BoundField DataField="Usuario" HeaderText="Usuario" />
                <asp:BoundField DataField="Contraseña" HeaderText="Contraseña" />
                <asp:BoundField DataField="Correo" HeaderText="Correo" />
                <asp:BoundField DataField="Telefono" HeaderText="Teléfono" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="Button3" runat="server" Text="Recargar" OnClick="RecargaTabla" />
        <asp:Button ID="Button4" runat="server" Text="Nuevo registro" OnClientClick="location.href = 'FormRegistro1.aspx'; return false;" />
    </form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FormRegistro1.aspx.cs" Inherits="FormularioRegistro1.FormRegistro1" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Registro con fotos</title>
    <script>
        function borrarFotos(id) {
            fetch('FormRegistro1.aspx/BorradorFotos', {
                method: 'POST',
                headers: { 'Content-Type': 'application/json; charset=utf-8' },
                body: JSON.stringify({ id_imagen: id })
            }).then(function (respuesta) {
                return respuesta.json();
            }).then(function (respuesta) {
                if (respuesta.d == 'Imagen borrada correctamente') {
                    document.getElementById('tarjeta' + id).remove();
                }
            });
        }
    </script>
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
        <p>Foto <asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Label ID="StatusLabel" runat="server" /></p>
        <div id="mensajer" runat="server" style="display:none"></div>
        <div id="ContenedorImagen" runat="server"></div>
        <asp:Button ID="Button1" runat="server" Text="Guardar" OnClick="Button_Click1" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancelar" OnClientClick="location.href = 'listado.aspx'; return false;" />
    </form>
</body>
</html>

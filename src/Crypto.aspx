<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Crypto.aspx.cs" Inherits="FormularioRegistro1.Crypto" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Crypto</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>

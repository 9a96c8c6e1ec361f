// Stand-in for SQL Server, for this project only: it speaks TDS 7.4 on a loopback port to Mono's
// System.Data.SqlClient and runs the SQL on an in-memory SQLite database loaded from the schema file.
// Arguments: the port and the schema (src/App_Data/Practicas.sql). Its data lasts while it runs.
using System.Net;
using System.Net.Sockets;
using SqlServer;

var bd = new BaseDeDatos(File.ReadAllText(args[1]));
var escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
escucha.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
while (true)
{
    var cliente = escucha.AcceptTcpClient();
    new Thread(() => new Sesion(cliente, bd).Atender()) { IsBackground = true }.Start();
}

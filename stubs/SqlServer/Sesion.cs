// Stand-in for SQL Server: one client connection. Reads TDS messages (several packets each),
// answers PRELOGIN, LOGIN7, SQL batches and RPCs to sp_executesql, and splits answers into packets.
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    public class Sesion
    {
        readonly TcpClient cliente;
        readonly NetworkStream red;
        readonly BaseDeDatos bd;
        int tamañoPaquete = 4096;

        public Sesion(TcpClient cliente, BaseDeDatos bd)
        {
            this.cliente = cliente;
            this.bd = bd;
            red = cliente.GetStream();
        }

        public void Atender()
        {
            using (cliente)
            {
                try
                {
                    byte[] mensaje;
                    int tipo;
                    while ((mensaje = LeerMensaje(out tipo)) != null)
                    {
                        Enviar(Responder(tipo, mensaje));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        byte[] Responder(int tipo, byte[] mensaje)
        {
            var r = new Respuesta();
            try
            {
                switch (tipo)
                {
                    case 0x12:
                        // PRELOGIN: VERSION and ENCRYPTION = NOT_SUP; offsets and lengths big-endian
                        r.W.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                        break;
                    case 0x10:
                        // Any login is accepted without looking at its user name or password,
                        // unlike SQL Server. Only the requested packet size is read, and any
                        // positive size is taken.
                        int pedido = BitConverter.ToInt32(mensaje, 8);
                        string anterior = tamañoPaquete.ToString();
                        if (pedido > 0)
                        {
                            tamañoPaquete = pedido;
                        }
                        // ENVCHANGE: the collation (new value, no old one), then the packet size
                        r.Token(0xE3, e => { e.W.Write((byte)7); e.W.Write((byte)5); e.W.Write(Respuesta.Intercalacion); e.W.Write((byte)0); });
                        r.Token(0xE3, e => { e.W.Write((byte)4); e.BVarchar(tamañoPaquete.ToString()); e.BVarchar(anterior); });
                        r.LoginAck();
                        r.Done(0, 0);
                        break;
                    case 0x01:
                        int cabeceras = BitConverter.ToInt32(mensaje, 0);
                        bd.Ejecutar(Encoding.Unicode.GetString(mensaje, cabeceras, mensaje.Length - cabeceras), new Dictionary<string, object>(), r);
                        break;
                    case 0x03:
                        Rpc(mensaje, r);
                        break;
                    case 0x06:
                        r.Done(0x20, 0);
                        break;
                    default:
                        throw new NotSupportedException("TDS packet type 0x" + tipo.ToString("X2"));
                }
            }
            catch (Exception e)
            {
                r = new Respuesta();
                r.Error(e.Message);
                r.Done(0x02, 0);
            }
            return r.Bytes();
        }

        // RPC to sp_executesql: @stmt, @params, then the values of the parameters by name
        void Rpc(byte[] m, Respuesta r)
        {
            int pos = BitConverter.ToInt32(m, 0);
            if (BitConverter.ToUInt16(m, pos) != 0xFFFF || BitConverter.ToUInt16(m, pos + 2) != 10)
            {
                throw new NotSupportedException("only sp_executesql is served");
            }
            pos += 6;
            var valores = new List<KeyValuePair<string, object>>();
            while (pos < m.Length)
            {
                string nombre = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
                pos += 1 + m[pos] * 2 + 1;
                byte tipoDato = m[pos++];
                object valor;
                // Only int and nvarchar parameters are read. SQL Server takes parameters of every
                // type, so a parameter of any other type ends the RPC with an error here.
                if (tipoDato == 0x26)
                {
                    int largo = m[pos + 1];
                    pos += 2;
                    valor = largo == 0 ? DBNull.Value : largo == 8 ? BitConverter.ToInt64(m, pos) : largo == 4 ? BitConverter.ToInt32(m, pos) : largo == 2 ? BitConverter.ToInt16(m, pos) : (object)m[pos];
                    pos += largo;
                }
                else if (tipoDato == 0xE7)
                {
                    bool plp = BitConverter.ToUInt16(m, pos) == 0xFFFF;
                    pos += 7;
                    valor = plp ? LeerPlp(m, ref pos) : LeerNVarchar(m, ref pos);
                }
                else
                {
                    throw new NotSupportedException("parameter type 0x" + tipoDato.ToString("X2"));
                }
                valores.Add(new KeyValuePair<string, object>(nombre, valor));
            }
            var parametros = new Dictionary<string, object>();
            // The @params declarations are skipped: values bind by name as sent, without SQL
            // Server's check against the declared types.
            foreach (var v in valores.Skip(2))
            {
                parametros[v.Key] = v.Value;
            }
            bd.Ejecutar((string)valores[0].Value, parametros, r);
        }

        static object LeerNVarchar(byte[] m, ref int pos)
        {
            int largo = BitConverter.ToUInt16(m, pos);
            pos += 2;
            if (largo == 0xFFFF)
            {
                return DBNull.Value;
            }
            pos += largo;
            return Encoding.Unicode.GetString(m, pos - largo, largo);
        }

        static object LeerPlp(byte[] m, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(m, pos);
            pos += 8;
            if (total == ulong.MaxValue)
            {
                return DBNull.Value;
            }
            var texto = new MemoryStream();
            int trozo;
            while ((trozo = BitConverter.ToInt32(m, pos)) > 0)
            {
                texto.Write(m, pos + 4, trozo);
                pos += 4 + trozo;
            }
            pos += 4;
            return Encoding.Unicode.GetString(texto.ToArray());
        }

        byte[] LeerMensaje(out int tipo)
        {
            var mensaje = new MemoryStream();
            var cabecera = new byte[8];
            do
            {
                if (red.ReadAtLeast(cabecera, 8, false) < 8)
                {
                    tipo = 0;
                    return null;
                }
                tipo = cabecera[0];
                var cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                red.ReadExactly(cuerpo);
                mensaje.Write(cuerpo);
            }
            while ((cabecera[1] & 0x01) == 0);
            return mensaje.ToArray();
        }

        // Type 0x04 (tabular result); status 0x01 marks the last packet; length big-endian
        void Enviar(byte[] datos)
        {
            int maximo = tamañoPaquete - 8;
            byte numero = 1;
            int i = 0;
            do
            {
                int n = Math.Min(maximo, datos.Length - i);
                bool ultimo = i + n >= datos.Length;
                // The SPID bytes are always zero here; SQL Server puts the session's id there.
                red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, numero++, 0 });
                red.Write(datos, i, n);
                i += n;
            }
            while (i < datos.Length);
        }
    }
}

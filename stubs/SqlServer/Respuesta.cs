// Stand-in for SQL Server: writes the TDS tokens of an answer (all little-endian but where noted).
using System.Text;

namespace SqlServer
{
    public class Respuesta
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream datos = new MemoryStream();
        public readonly BinaryWriter W;

        public Respuesta()
        {
            W = new BinaryWriter(datos);
        }

        public byte[] Bytes()
        {
            return datos.ToArray();
        }

        public void Texto(string s)
        {
            W.Write(Encoding.Unicode.GetBytes(s));
        }

        public void BVarchar(string s)
        {
            W.Write((byte)s.Length);
            Texto(s);
        }

        // A token whose USHORT length follows its type
        public void Token(byte tipo, Action<Respuesta> cuerpo)
        {
            var r = new Respuesta();
            cuerpo(r);
            byte[] b = r.Bytes();
            W.Write(tipo);
            W.Write((ushort)b.Length);
            W.Write(b);
        }

        public void LoginAck()
        {
            Token(0xAD, r =>
            {
                r.W.Write((byte)1);
                r.W.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4, big-endian
                r.BVarchar("SQL Server stand-in");
                r.W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
        }

        // status: 0x01 more results follow, 0x02 error, 0x10 the count is valid, 0x20 attention
        public void Done(ushort estado, long filas)
        {
            W.Write((byte)0xFD);
            W.Write(estado);
            W.Write((ushort)0);
            W.Write(filas);
        }

        public void Error(string mensaje)
        {
            Token(0xAA, r =>
            {
                r.W.Write(50000);
                r.W.Write((byte)1);
                r.W.Write((byte)16);
                r.W.Write((ushort)mensaje.Length);
                r.Texto(mensaje);
                r.BVarchar("127.0.0.1");
                r.BVarchar("");
                r.W.Write(1);
            });
        }

        // COLMETADATA: int columns as INTN(4), the others as NVARCHAR(MAX)
        public void Columnas(string[] nombres, bool[] enteros)
        {
            W.Write((byte)0x81);
            W.Write((ushort)nombres.Length);
            for (int i = 0; i < nombres.Length; i++)
            {
                W.Write(0);
                W.Write((ushort)0x0001);
                if (enteros[i])
                {
                    W.Write((byte)0x26);
                    W.Write((byte)4);
                }
                else
                {
                    W.Write((byte)0xE7);
                    W.Write((ushort)0xFFFF);
                    W.Write(Intercalacion);
                }
                BVarchar(nombres[i]);
            }
        }

        public void Fila(object[] valores, bool[] enteros)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < valores.Length; i++)
            {
                if (enteros[i])
                {
                    if (valores[i] is DBNull)
                    {
                        W.Write((byte)0);
                    }
                    else
                    {
                        W.Write((byte)4);
                        // Integers always go as four bytes, so a value beyond the int range throws
                        // OverflowException here, where SQL Server would describe the column as
                        // bigint.
                        W.Write(Convert.ToInt32(valores[i]));
                    }
                }
                else if (valores[i] is DBNull)
                {
                    W.Write(ulong.MaxValue);
                }
                else
                {
                    // PLP: total length, one chunk, then the terminator
                    byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(valores[i], System.Globalization.CultureInfo.InvariantCulture));
                    W.Write((long)b.Length);
                    if (b.Length > 0)
                    {
                        W.Write(b.Length);
                        W.Write(b);
                    }
                    W.Write(0);
                }
            }
        }
    }
}

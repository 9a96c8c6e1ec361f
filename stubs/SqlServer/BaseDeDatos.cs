// Stand-in for SQL Server: runs T-SQL on an in-memory SQLite database, applying SQL Server's rule
// where SQLite differs: IDENTITY(1,1) and nvarchar(max) in the schema, INSERT ... VALUES without a
// column list (the IDENTITY column is left out), DECLARE and SELECT @var = ..., several statements a command.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class BaseDeDatos
    {
        const RegexOptions Opciones = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        readonly SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");

        public BaseDeDatos(string esquema)
        {
            conexion.Open();
            esquema = Regex.Replace(esquema, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Opciones);
            esquema = Regex.Replace(esquema, @"\(\s*max\s*\)", "", Opciones);
            using (var comando = new SqliteCommand(esquema, conexion))
            {
                comando.ExecuteNonQuery();
            }
        }

        // Writes each statement's result and DONE into r; a failed statement ends the command with an ERROR
        public void Ejecutar(string lote, Dictionary<string, object> variables, Respuesta r)
        {
            var sentencias = Sentencias(lote);
            lock (conexion)
            {
                for (int i = 0; i < sentencias.Count; i++)
                {
                    ushort mas = (ushort)(i < sentencias.Count - 1 ? 0x01 : 0);
                    try
                    {
                        r.Done((ushort)(0x10 | mas), EjecutarSentencia(sentencias[i], variables, r));
                    }
                    catch (SqliteException e)
                    {
                        r.Error(e.Message);
                        r.Done(0x02, 0);
                        return;
                    }
                }
                if (sentencias.Count == 0)
                {
                    r.Done(0, 0);
                }
            }
        }

        long EjecutarSentencia(string sentencia, Dictionary<string, object> variables, Respuesta r)
        {
            Match declarar = Regex.Match(sentencia, @"^DECLARE\s+(@\w+)\s+\w+$", Opciones);
            if (declarar.Success)
            {
                variables[declarar.Groups[1].Value] = DBNull.Value;
                return 0;
            }
            Match insertar = Regex.Match(sentencia, @"^INSERT\s+(?:INTO\s+)?(\w+)\s*(VALUES\s*\(.*)$", Opciones);
            if (insertar.Success)
            {
                sentencia = "INSERT INTO " + insertar.Groups[1].Value + " (" + string.Join(", ", ColumnasSinIdentidad(insertar.Groups[1].Value)) + ") " + insertar.Groups[2].Value;
            }
            Match asignar = Regex.Match(sentencia, @"^SELECT\s+(@\w+)\s*=\s*(.*)$", Opciones);
            using var comando = new SqliteCommand(asignar.Success ? "SELECT " + asignar.Groups[2].Value : sentencia, conexion);
            foreach (var v in variables)
            {
                comando.Parameters.AddWithValue(v.Key, v.Value);
            }
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                if (lector.FieldCount == 0)
                {
                    return Math.Max(0, lector.RecordsAffected);
                }
                var filas = new List<object[]>();
                while (lector.Read())
                {
                    var valores = new object[lector.FieldCount];
                    lector.GetValues(valores);
                    filas.Add(valores);
                }
                if (asignar.Success)
                {
                    // as in SQL Server: the last row's value, and the variable unchanged when there is none
                    foreach (var fila in filas)
                    {
                        variables[asignar.Groups[1].Value] = fila[0];
                    }
                    return filas.Count;
                }
                var nombres = new string[lector.FieldCount];
                var enteros = new bool[lector.FieldCount];
                for (int c = 0; c < nombres.Length; c++)
                {
                    nombres[c] = lector.GetName(c);
                    // A column goes out as int because of its values, or because its declared type
                    // contains int when no value is a number. SQL Server reports each column's
                    // declared type, and every other column here becomes nvarchar(max).
                    enteros[c] = filas.All(f => f[c] is long || f[c] is DBNull)
                        && (filas.Any(f => f[c] is long) || lector.GetDataTypeName(c).IndexOf("int", StringComparison.OrdinalIgnoreCase) >= 0);
                }
                r.Columnas(nombres, enteros);
                foreach (var fila in filas)
                {
                    r.Fila(fila, enteros);
                }
                return filas.Count;
            }
        }

        // The columns of a table in order, less the IDENTITY one (the INTEGER PRIMARY KEY)
        List<string> ColumnasSinIdentidad(string tabla)
        {
            var columnas = new List<string>();
            using var comando = new SqliteCommand("SELECT name, type, pk FROM pragma_table_info(@tabla)", conexion);
            comando.Parameters.AddWithValue("@tabla", tabla);
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                while (lector.Read())
                {
                    if (!(lector.GetInt64(2) == 1 && lector.GetString(1).Equals("INTEGER", StringComparison.OrdinalIgnoreCase)))
                    {
                        columnas.Add(lector.GetString(0));
                    }
                }
            }
            return columnas;
        }

        // Splits a command into statements at the semicolons outside quotes
        static List<string> Sentencias(string lote)
        {
            var sentencias = new List<string>();
            bool comillas = false;
            int inicio = 0;
            // Only semicolons end a statement here, so two statements with none between them reach
            // SQLite as one. SQL Server separates them without one.
            for (int i = 0; i <= lote.Length; i++)
            {
                if (i < lote.Length && lote[i] == '\'')
                {
                    comillas = !comillas;
                }
                else if (i == lote.Length || (lote[i] == ';' && !comillas))
                {
                    string s = lote.Substring(inicio, i - inicio).Trim();
                    if (s != "")
                    {
                        sentencias.Add(s);
                    }
                    inicio = i + 1;
                }
            }
            return sentencias;
        }
    }
}

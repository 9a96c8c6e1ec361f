/*
 * Shows a registration form that either creates a new Registro row or, when the query string
 * carries an id, loads that row and updates it. On the first load it fills the city list from
 * CiudadRegistro, masks the password box and, in edit mode, requires a session user before copying
 * the stored values into the controls, decrypting the password with Crypto.DecryptStringAES. On
 * submit, Button_Click1 encrypts the password with the same secret string, reads the id again and
 * hands it to InsertarDatos, which runs INSERT for an empty id and UPDATE otherwise, and then
 * redirects to listado.aspx. Encryption and decryption must use the same secret, or stored
 * passwords can't be read back.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace FormularioRegistro1
{
    public partial class FormRegistro : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only on the first request: Page_Load runs before Button_Click1, so reloading on a
            // postback would overwrite what the user typed with the stored values.
            if (!IsPostBack)
            {               
                // Must run before modificarbd, so the stored city can be selected among the bound
                // items.
                CargaDropDownList1();
                // Sets the type through the attribute collection instead of a password text mode,
                // so the decrypted password that modificarbd puts into Text is still rendered as
                // the input's value, but masked.
                PasswordType();

                // An empty string means no id was given, so the page is in insert mode; any other
                // value is the id of the row to edit.
                string mod = EditarRegistro();
                if (mod != "")
                {
                    // Editing needs a logged-in user; Response.Redirect ends the request here, so
                    // modificarbd is not reached for anonymous visitors.
                    if (Session["usuario"] == null)
                    {
                        Response.Redirect("Login.aspx");
                    }
                    modificarbd(mod);
                }

                
            }
        }

        private void PasswordType()
        {
            TextBox4.Attributes["type"] = "password";
        }


        private void CargaDropDownList1()
        {
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS

            conexion.Open();
            string sql = "Select * from CiudadRegistro order by Ciudad ASC"; //CONSULTA


            // The adapter fills the table from the already open connection and leaves it open, so
            // the Close below is still needed.
            SqlDataAdapter da = new SqlDataAdapter(sql, conexion);
            DataTable dt = new DataTable();
            da.Fill(dt);


            DropDownList1.DataSource = dt;
            DropDownList1.DataBind();

            // The first DataBind ran without these fields set; this second bind, with Ciudad as
            // both text and value, decides the final items.
            DropDownList1.DataTextField = "Ciudad";
            DropDownList1.DataValueField = "Ciudad";
            DropDownList1.DataBind();

            // Inserted after the last DataBind, because binding replaces the item list; the empty
            // value stands for no city and is what InsertarDatos resets the list to.
            DropDownList1.Items.Insert(0, new ListItem("Sin especificar", ""));
            conexion.Close();
        }

        private void modificarbd(string idmodificar)
        {
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS


            conexion.Open();
            // select * ties the indexes below to the table's column order: index 0 is skipped and
            // indexes 1 to 8 are read in form order.
            SqlCommand comando = new SqlCommand("select * from Registro where id = @id", conexion); //CONSULTA
            comando.Parameters.AddWithValue("id", idmodificar);

            SqlDataReader dr = comando.ExecuteReader();
            // Normally zero or one row; with no match the controls stay empty, and with several
            // rows the last one wins.
            while (dr.Read())
            {
                // Each column must hold a non-null string, because a DBNull value fails the
                // (string) cast.
                TextBox1.Text = (string)dr.GetValue(1);
                TextBox2.Text = (string)dr.GetValue(2);
                // The stored city and gender must be items of their lists, or setting
                // SelectedValue throws.
                DropDownList1.SelectedValue = (string)dr.GetValue(3);
                DropDownList2.SelectedValue = (string)dr.GetValue(4);
                TextBox3.Text = (string)dr.GetValue(5);
                // Column 6 holds the Base64 text written by Button_Click1 through
                // EncryptStringAES; DecryptStringAES throws on an empty value.
                TextBox4.Text = Crypto.DecryptStringAES((string)dr.GetValue(6), "<shared-secret>");
                TextBox5.Text = (string)dr.GetValue(7);
                TextBox6.Text = (string)dr.GetValue(8);
            }
            conexion.Close();
        }

        protected void Button_Click1(object sender, EventArgs e)
        {
            // Checked first because EncryptStringAES throws ArgumentNullException on an empty
            // string.
            if (TextBox4.Text == "")
            {
                mensajer.InnerText = "La contraseña no puede estar vacía";
                mensajer.Attributes.Add("Style", "Display:block");
                return;
            }
            // Traer EditarRegistro, si devuelve un id, manda dicho id
            TextBox4.Text = Crypto.EncryptStringAES(TextBox4.Text, "<shared-secret>");
            // The postback keeps the page's query string, so the id from the edit link is still
            // available here.
            string modificar = EditarRegistro();
            InsertarDatos(modificar);
            Response.Redirect("listado.aspx");
        }

        private void InsertarDatos(string idmodificar = "")
        {
            TextBox4.Attributes["type"] = "password";
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS

            conexion.Open();

            if (idmodificar == "")
            {
                // The values have no column list, so the eight parameters must follow the table's
                // insertable columns in order; TextBox4 already holds the ciphertext.
                SqlCommand comando = new SqlCommand("insert into Registro values(@nombre,@apellido,@ciudad,@genero,@usuario,@contraseña,@correo,@telefono)", conexion); //CONSULTA

                comando.Parameters.AddWithValue("nombre", this.TextBox1.Text);
                comando.Parameters.AddWithValue("apellido", this.TextBox2.Text);
                comando.Parameters.AddWithValue("ciudad", this.DropDownList1.SelectedValue);
                comando.Parameters.AddWithValue("genero", this.DropDownList2.SelectedValue);
                comando.Parameters.AddWithValue("usuario", this.TextBox3.Text);
                comando.Parameters.AddWithValue("contraseña", this.TextBox4.Text);
                comando.Parameters.AddWithValue("correo", this.TextBox5.Text);
                comando.Parameters.AddWithValue("telefono", this.TextBox6.Text);
                comando.ExecuteNonQuery();

                conexion.Close();

                // Resets the form after the write; an empty value selects the "Sin especificar"
                // item in DropDownList1.
                TextBox1.Text = "";
                TextBox2.Text = "";
                DropDownList1.SelectedValue = "";
                DropDownList2.SelectedValue = "";
                TextBox3.Text = "";
                TextBox4.Text = "";
                TextBox5.Text = "";
                TextBox6.Text = "";

                TextBox1.Focus();
            }
            else
            {
                // Rewrites every field of the row whose Id matches, including the newly encrypted
                // password.
                SqlCommand comando = new SqlCommand("UPDATE Registro set Nombre = @nombre, Apellido = @apellido, Ciudad = @ciudad, Genero = @genero, Usuario = @usuario, Contraseña = @contraseña, Correo = @correo, Telefono = @telefono WHERE Id = @idmodificar", conexion); //CONSULTA

                comando.Parameters.AddWithValue("idmodificar", idmodificar);
                comando.Parameters.AddWithValue("nombre", this.TextBox1.Text);
                comando.Parameters.AddWithValue("apellido", this.TextBox2.Text);
                comando.Parameters.AddWithValue("ciudad", this.DropDownList1.SelectedValue);
                comando.Parameters.AddWithValue("genero", this.DropDownList2.SelectedValue);
                comando.Parameters.AddWithValue("usuario", this.TextBox3.Text);
                comando.Parameters.AddWithValue("contraseña", this.TextBox4.Text);
                comando.Parameters.AddWithValue("correo", this.TextBox5.Text);
                comando.Parameters.AddWithValue("telefono", this.TextBox6.Text);
                comando.ExecuteNonQuery();



                conexion.Close();

                TextBox1.Text = "";
                TextBox2.Text = "";
                DropDownList1.SelectedValue = "";
                DropDownList2.SelectedValue = "";
                TextBox3.Text = "";
                TextBox4.Text = "";
                TextBox5.Text = "";
                TextBox6.Text = "";
                TextBox1.Focus();
            }


        }



        //Metodo que dependiendo de si vienede listado y no nos devuelve nada, o viene de actualizar, guardaremos un id.
        private string EditarRegistro()
        {
            string checkid = string.Empty;

            if (Request.QueryString["id"] == null)
            {
                checkid = "";
            }
            else
            {
                checkid = Server.UrlDecode(Request.QueryString["id"]);
            }

            // Traced: "?id=42" returns "42" unchanged, because digits are not altered by the
            // decode or the encode; a missing id returns "", which callers treat as insert mode.
            return Server.HtmlEncode(checkid);


        }
    }
}

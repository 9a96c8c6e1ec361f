/*
 * Extends the registration form with an image gallery stored as data URI strings in Galeria. In
 * edit mode, the Registro row is read together with its Galeria rows, and each image is rendered
 * as a card whose button passes its id to the script function borrarFotos; BorradorFotos is a
 * static page method that deletes one Galeria row by id. On submit the password is encrypted, an
 * uploaded JPEG or PNG is saved under /Imagen/ and read back as a data URI, and InsertarDatos
 * writes the Registro row in one command batch, followed by a Galeria row when an image string is
 * given. Failures are written to mensajer, and Button_Click1 only redirects to listado.aspx while
 * mensajer is empty; otherwise it puts the plain password back in the box.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.IO;
using System.Security.Cryptography;



namespace FormularioRegistro1
{
    public partial class FormRegistro1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only on the first request, so a postback keeps the typed values and the image cards
            // are not added again.
            if (!IsPostBack)
            {
                CargaDropDownList1();
                PasswordType();

                string mod = EditarRegistro();
                if (mod != "")
                {
                    // Response.Redirect ends the request here, so anonymous visitors never reach
                    // modificarbd.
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


            SqlDataAdapter da = new SqlDataAdapter(sql, conexion);
            DataTable dt = new DataTable();
            da.Fill(dt);


            DropDownList1.DataSource = dt;
            DropDownList1.DataBind();

            DropDownList1.DataTextField = "Ciudad";
            DropDownList1.DataValueField = "Ciudad";
            DropDownList1.DataBind();

            DropDownList1.Items.Insert(0, new ListItem("Sin especificar", ""));
            conexion.Close();
        }

        private void modificarbd(string idmodificar)
        {
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS

            conexion.Open();
            // The LEFT JOIN returns one row per image, or one row with null image columns when the
            // record has none; every row repeats the Registro fields, so a record with 3 images
            // gives 3 rows.
            SqlCommand comando = new SqlCommand("select Registro.Nombre, Registro.Apellido, Registro.Ciudad, Registro.Genero, Registro.Usuario," +
                "Registro.Contraseña, Registro.Correo, Registro.Telefono, Galeria.imagen,  Galeria.id_imagen from Registro LEFT JOIN Galeria " +
                "On Registro.id = Galeria.id_registro where Registro.Id = @id", conexion); //CONSULTA
            comando.Parameters.AddWithValue("id", idmodificar);
              
             SqlDataReader dr = comando.ExecuteReader();
            comando.Parameters.AddWithValue("Galeria.imagen", this.TextBox1.Text);
            // The text boxes are rewritten with the same values on each row, while one card is
            // added for each image.
            while (dr.Read())
            {
                TextBox1.Text = (string)dr.GetValue(0);
                TextBox2.Text = (string)dr.GetValue(1);
                DropDownList1.SelectedValue = (string)dr.GetValue(2);
                DropDownList2.SelectedValue = (string)dr.GetValue(3);
                TextBox3.Text = (string)dr.GetValue(4);
                // Column 5 is the ciphertext written by Button_Click1 and must not be empty, or
                // DecryptStringAES throws.
                TextBox4.Text = Crypto.DecryptStringAES((string)dr.GetValue(5), "<shared-secret>");
                TextBox5.Text = (string)dr.GetValue(6);
                TextBox6.Text = (string)dr.GetValue(7);
                // Without images, column 8 is DBNull, whose ToString() is "", so no card is added.
                if (dr.GetValue(8).ToString() != "")
                {
                    // The card id and the button argument both come from id_imagen, so image 7
                    // gives a card tarjeta7 and borrarFotos(7); column 8 is the data URI stored by
                    // InsertarDatos, used directly as the img source.
                    ContenedorImagen.Controls.Add(new LiteralControl("<div id=tarjeta" + dr.GetValue(9) + " class=card col style=width:20% !important;>" + "<img class=card-img-top width=250px height=250px src=\"" + dr.GetValue(8) + "\" alt=Card_image_cap />"
                    + "<div class=card-body>" + "<button type=button class=btn btn-primary onClick=borrarFotos(" + dr.GetValue(9) + ")>Eliminar</a>" + "</div>" + "</div>"));
                }
            }
            conexion.Close();
        }

        /// <summary>
        /// Static and marked as a WebMethod, so client script can call it without a postback; it
        /// has no page instance and can't touch controls.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string BorradorFotos(int id_imagen)
        {
            try
            {
                SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString);
                conexion.Open();

                SqlCommand comando = new SqlCommand("Delete from Galeria where id_imagen = @id_imagen", conexion);
                comando.Parameters.AddWithValue("id_imagen", id_imagen);
                // The affected row count is not checked, so an id with no matching row still
                // returns the success text.
                comando.ExecuteNonQuery();

                conexion.Close();

                return "Imagen borrada correctamente";
            }

            catch (Exception error)
            {
                // Errors come back as a message string instead of an exception, so the caller gets
                // a string in both cases.
                return "Error: " + error.Message;
            }


        }
        protected void Button_Click1(object sender, EventArgs e)
        {
            if (TextBox4.Text == "")
            {
                mensajer.InnerText = "La contraseña no puede estar vacía";
                mensajer.Attributes.Add("Style", "Display:block");
                return;
            }
            // Keeps the plain password, because the next line replaces TextBox4 with ciphertext;
            // on a failed save it is restored, so the next submit doesn't encrypt the ciphertext
            // again.
            string contraseña = TextBox4.Text;
            // Traer EditarRegistro, si devuelve un id, manda dicho id
            TextBox4.Text = Crypto.EncryptStringAES(TextBox4.Text, "<shared-secret>");
            string modificar = EditarRegistro();

            if (FileUpload1.HasFile)
            {
                try
                {
                    // The check uses the content type sent with the upload; only image/jpeg and
                    // image/png are stored.
                    if (FileUpload1.PostedFile.ContentType == "image/jpeg")
                    {

                        // A new GUID name per upload keeps two uploads from writing over the same
                        // file.
                        string filename = Guid.NewGuid() + ".jpg";
                        FileUpload1.SaveAs(Server.MapPath("/Imagen/") + filename);

                        // The saved file is read back and prefixed with its MIME type, giving a
                        // string that can be used directly as an img src, for example
                        // "data:image/jpeg;base64," followed by the encoded bytes.
                        string base64 = "data:image/jpeg;base64," + Convert.ToBase64String(File.ReadAllBytes(Server.MapPath("/Imagen/") + filename));



                        InsertarDatos(modificar, base64);

                    }
                    else if (FileUpload1.PostedFile.ContentType == "image/png")
                    {
                        string filename = Guid.NewGuid() + ".png";
                        FileUpload1.SaveAs(Server.MapPath("/Imagen/") + filename);

                        string base64 = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(Server.MapPath("/Imagen/") + filename));

                        InsertarDatos(modificar, base64);

                    }
                    else if (FileUpload1.PostedFile.ContentType != "image/jpeg" && FileUpload1.PostedFile.ContentType != "image/png")
                    {
                        mensajer.InnerText = "Estado: Solo se aceptan imagenes en formato JPEG o PNG!";
                        mensajer.Attributes.Add("Style", "Display:block");
                        InsertarDatos(modificar);
                    }

                }
                catch (Exception ex)
                {
                    // Reached when saving or reading the file throws, or when InsertarDatos throws
                    // outside its own try blocks, for example while opening the connection; the
                    // record may then not be saved, and the message blocks the redirect.
                    StatusLabel.Text = "Estado: El fichero no se ha podido subir. Ha ocurrido el siguiente error: " + ex.Message;
                    mensajer.InnerText = ex.Message;
                    mensajer.Attributes.Add("Style", "Display:block");
                }
            }
            else
            {
                InsertarDatos(modificar);
            }
            // Every failure path above writes to mensajer, so an empty message means the save
            // succeeded.
            if (mensajer.InnerText == "")
            {
                Response.Redirect("listado.aspx");
            }
            else
            {
                // Shows the plain password again instead of the ciphertext while the user fixes
                // the error.
                TextBox4.Text = contraseña;
            }


        }



        private void InsertarDatos(string idmodificar = "", string imagen = "")
        {

            // Re-applies the masked type for the page that is rendered when no redirect happens.
            TextBox4.Attributes["type"] = "password";
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS
            conexion.Open();


            if (idmodificar == "")
            {
                try
                {
                    // Reads the highest Registro id into @aux after the insert, and that value is
                    // used as the new row's id for the Galeria row.
                    string lastId = "DECLARE @aux int; SELECT @aux=MAX(id) FROM registro;";

                    

                    // One command batch: the Registro insert alone when no image is given, or
                    // followed by the id lookup and the Galeria insert; the two Galeria values go
                    // in table order, registro id first and image string second.
                    SqlCommand comando = new SqlCommand("INSERT into Registro values(@nombre,@apellido,@ciudad,@genero,@usuario,@contraseña,@correo,@telefono);" + 
                        (imagen != "" ? lastId + "INSERT into Galeria values (@aux,@imagen)" : ""), conexion); //CONSULTA

                    comando.Parameters.AddWithValue("nombre", TextBox1.Text);
                    comando.Parameters.AddWithValue("apellido", TextBox2.Text);
                    comando.Parameters.AddWithValue("ciudad", DropDownList1.SelectedValue);
                    comando.Parameters.AddWithValue("genero", DropDownList2.SelectedValue);
                    comando.Parameters.AddWithValue("usuario", TextBox3.Text);
                    comando.Parameters.AddWithValue("contraseña", TextBox4.Text);
                    comando.Parameters.AddWithValue("correo", TextBox5.Text);
                    comando.Parameters.AddWithValue("telefono", TextBox6.Text);
                    // Added in both cases; when the image part is left out of the SQL, the
                    // parameter is simply not referenced.
                    comando.Parameters.AddWithValue("imagen", imagen);

                    comando.ExecuteNonQuery();
                    conexion.Close();
                }
                catch (Exception ex)
                {
                    // The message in mensajer stops Button_Click1 from redirecting, so the user
                    // stays on the form with the error.
                    mensajer.InnerText = "No se ha podido añadir el registro. Ha ocurrido el siguiente error: " + ex.Message;
                    mensajer.Attributes.Add("Style", "Display:block");
                }
            }
            else
            {
                try
                {
                    // Updates the row and, with an image, adds a new Galeria row for the same id,
                    // so earlier images are kept and each save with a file adds one more.
                    SqlCommand comando = new SqlCommand("UPDATE Registro set Nombre = @nombre, Apellido = @apellido, Ciudad = @ciudad, Genero = @genero, Usuario = @usuario, " +
                        "Contraseña = @contraseña, Correo = @correo, Telefono = @telefono where Id = @idmodificar;" + (imagen != "" ? "INSERT into Galeria values (@idmodificar,@imagen)" : ""), conexion);

                    comando.Parameters.AddWithValue("idmodificar", idmodificar);
                    comando.Parameters.AddWithValue("nombre", TextBox1.Text);
                    comando.Parameters.AddWithValue("apellido", TextBox2.Text);
                    comando.Parameters.AddWithValue("ciudad", DropDownList1.SelectedValue);
                    comando.Parameters.AddWithValue("genero", DropDownList2.SelectedValue);
                    comando.Parameters.AddWithValue("usuario", TextBox3.Text);
                    comando.Parameters.AddWithValue("contraseña", TextBox4.Text);
                    comando.Parameters.AddWithValue("correo", TextBox5.Text);
                    comando.Parameters.AddWithValue("telefono", TextBox6.Text);
                    comando.Parameters.AddWithValue("imagen", imagen);

                    comando.ExecuteNonQuery();
                    conexion.Close();
                }
                catch (Exception ex)
                {
                    mensajer.InnerText = "No se ha podido modificar la base de datos. Ha ocurrido el siguiente error: " + ex.Message;
                    mensajer.Attributes.Add("Style", "Display:block");
                }
            }
            // Also closes the connection when a command threw inside a try and skipped its own
            // Close; closing an already closed SqlConnection has no effect.
            conexion.Close();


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

            // "?id=42" returns "42"; a missing id returns "", which selects the insert branch in
            // InsertarDatos.
            return Server.HtmlEncode(checkid);


        }


    }
}

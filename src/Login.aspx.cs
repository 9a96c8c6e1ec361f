/*
 * Handles a login form. On the button click it reads every stored encrypted password for the typed
 * user name, decrypts each one and keeps the stored form of the one that matches the typed
 * password. It then looks up the id for that user and stored value. A nonzero id saves the user
 * name in the session and redirects to the listing page; otherwise an error message is shown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;

namespace FormularioRegistro1
{
    public class Login : System.Web.UI.Page
    {
        protected TextBox TextBox1;
        protected TextBox TextBox2;
        protected Button Button1;
        protected HtmlGenericControl mensajer;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // The id stays 0 when no row matches, and an id of 0 is also treated as a failed
            // login.
            int cont = 0;            

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString);
            cnn.Open();
            // La contraseña se guarda cifrada: se busca la guardada que descifrada coincide con la escrita
            string contraseña = "";
            SqlCommand cmdContraseña = new SqlCommand("select Contraseña from Registro where Usuario = @usuario", cnn);
            cmdContraseña.Parameters.AddWithValue("usuario", TextBox1.Text);
            SqlDataReader rdContraseña = cmdContraseña.ExecuteReader();
            // If several rows decrypt to the typed password, the last one read is kept.
            while (rdContraseña.Read())
            {
                if (Crypto.DecryptStringAES((string)rdContraseña.GetValue(0), "<shared-secret>") == TextBox2.Text)
                {
                    contraseña = (string)rdContraseña.GetValue(0);
                }
            }
            rdContraseña.Close();

            // The query compares against the stored encrypted value, not the typed text, so it
            // finds the row chosen above.
            SqlCommand cmd = new SqlCommand("select id from Registro where Usuario = @usuario AND Contraseña = @contraseña", cnn);
            cmd.Parameters.AddWithValue("usuario", TextBox1.Text);
            cmd.Parameters.AddWithValue("contraseña", contraseña);

            SqlDataReader rd = cmd.ExecuteReader();

            while (rd.Read())
            {
                cont = (int)rd.GetValue(0);
            }
            cnn.Close();

            if (cont == 0)
            {
                mensajer.InnerText = "Usuario y/o contraseña incorrectos. Vuelva a intentarlo";
                // The inline style makes the message element visible.
                mensajer.Attributes.Add("Style", "Display:block");
            }
            else
            {
                Session["usuario"] = TextBox1.Text;
                Response.Redirect("listado.aspx");
            }
        }

        public class IdUsuario 
        { 
            public string Id; 
            public string usuario; 
            public string pass;       
        }
       
        
    }
}

using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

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
            int cont = 0;            

            SqlConnection cnn = new SqlConnection("data source = dbserver.example\\SQLEXPRESS; initial catalog = Practicas; user id = sa; password = YOUR_PASSWORD");
            cnn.Open();
            SqlCommand cmd = new SqlCommand("select id from Registro where Usuario = @usuario AND Contraseña = @contraseña", cnn);
            cmd.Parameters.AddWithValue("usuario", TextBox1.Text);
            cmd.Parameters.AddWithValue("contraseña", TextBox2.Text);

            SqlDataReader rd = cmd.ExecuteReader();

            while (rd.Read())
            {
                cont = (int)rd.GetValue(0);
            }
            cnn.Close();

            if (cont == 0)
            {
                mensajer.InnerText = "Usuario y/o contraseña incorrectos. Vuelva a intentarlo";
                mensajer.Attributes.Add("Style", "Display:block");
            }
            else
            {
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

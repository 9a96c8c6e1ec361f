/*
 * Lists Registro rows in a grid for logged-in users and lets them filter the rows. Page_Load sends
 * visitors without a session user to Login.aspx and, on the first load, binds every row and the
 * city filter list. listarbd picks one of two queries: with the free-text box TextBox20 empty, it
 * filters by the id in TextBox10 plus gender and city using LIKE, with "%" as the match-all value;
 * otherwise it searches the text in every column. Both paths bind a data reader to GridView1 and
 * switch between the success message mensajev and the error message mensajer. RecargaTabla
 * redirects back to the page for a fresh, unfiltered load.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;



namespace FormularioRegistro1
{
    public partial class listado : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked on every request, postbacks included, before any event handler runs.
            if (Session["usuario"] == null)
            {
                Response.Redirect("Login.aspx");
            }
            if (!IsPostBack)
            {
                CargaGrid1();
                CargaDropDownList1();
            }
        }

        private void CargaDropDownList1()
        {
            // Same city binding as the form pages, but with two leading items.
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

            // "%" is used directly as the LIKE pattern in listarbd and matches every city, while
            // "" below matches only rows with an empty city.
            DropDownList1.Items.Insert(0, new ListItem("Todas las ciudades", "%"));
            DropDownList1.Items.Insert(1, new ListItem("Sin especificar", ""));
            conexion.Close();
        }


        private void CargaGrid1()
        {
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS


            conexion.Open();
            // The whole table is bound on the first load; later filters replace it through
            // listarbd.
            SqlCommand comando = new SqlCommand("select * from Registro", conexion); //CONSULTA
            SqlDataAdapter da = new SqlDataAdapter(comando);
            DataTable dt = new DataTable();
            da.Fill(dt);
            GridView1.DataSource = dt;
            GridView1.DataBind();

            // Marks the header as thead and the footer as tfoot when rendering; this is guarded by
            // the row count because with an empty result the grid may not create those rows.
            if (GridView1.Rows.Count > 0)
            {
                GridView1.HeaderRow.TableSection = TableRowSection.TableHeader;
                GridView1.UseAccessibleHeader = true;
                GridView1.FooterRow.TableSection = TableRowSection.TableFooter;
            }

            //Ordenamos columas
            ViewState["dirState"] = dt;
            ViewState["sortdr"] = "Asc";
            conexion.Close();
        }

        //--------------- FUNCION PARA DECIDIR QUE CONSULTA EJECUTAR-----------------------------


        protected void listarbd(object sender, EventArgs e)
        {
            SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["Practicas"].ConnectionString); //CONEXION A LA BASE DE DATOS
            int id;
            // The id box is read as text first, so an empty box and a non-number can be told apart
            // below.
            string idtexto = TextBox10.Text;
            string ciudad = DropDownList1.SelectedValue; //SELECCIONA VALOR VACIO O TODAS LAS CIUDADES
            string genero = DropDownList2.SelectedValue;//SELECCIONA EL VALOR DEL GENERO



            // A non-empty free-text box takes priority, and the id, city and gender filters are
            // then ignored.
            if (TextBox20.Text == "")
            {
                if (TextBox10.Text == "")
                {
                    // An empty id box becomes "0", which the branch below turns into the match-all
                    // pattern.
                    idtexto = "0";
                }
                // Text that is not an integer, such as "abc", skips the query and shows the error
                // message instead.
                if (Int32.TryParse(idtexto, out id))
                {
                    conexion.Open();
                    string idstring;
                    // Id 0 means any id: "%" matches all rows, while 42 gives "42", and LIKE
                    // without wildcards matches only the row whose id reads exactly 42.
                    if (id == 0)
                    {
                        idstring = "%";
                    }
                    else
                    {
                        idstring = id.ToString();
                    }


                    // All three filters are combined with AND, so "Todas las ciudades" with a
                    // chosen gender returns only that gender in every city.
                    SqlCommand comando = new SqlCommand("select * from Registro where id like @id and Genero like @genero" +
                        " and Ciudad like @ciudad", conexion);//CONSULTA POR ID
                    comando.Parameters.AddWithValue("id", idstring);
                    comando.Parameters.AddWithValue("genero", genero);
                    comando.Parameters.AddWithValue("ciudad", ciudad);
                    
                    SqlDataReader dr = comando.ExecuteReader(); //GUARDA LOS DATOS DE ESA CONSULTA

                    // The grid reads the open reader during DataBind, so the bind has to happen
                    // before the connection is closed below.
                    GridView1.DataSource = dr;
                    GridView1.DataBind(); //MUESTRA LOS DATOS DE ESA CONSULTA



                    if (GridView1.Rows.Count > 0)
                    {
                        GridView1.HeaderRow.TableSection = TableRowSection.TableHeader;
                        GridView1.UseAccessibleHeader = true;
                        GridView1.FooterRow.TableSection = TableRowSection.TableFooter;
                    }

                    // On success the result message is shown and any earlier error is cleared and
                    // hidden.
                    mensajev.InnerText = "Mostrando resultados";
                    mensajev.Attributes.Add("Style", "Display:block");
                    mensajer.InnerText = "";
                    mensajer.Attributes.Add("Style", "Display:none");

                    conexion.Close();

                }
                else
                {
                    mensajer.InnerText = "El valor introducido no es un entero, vuelva a intentarlo";
                    mensajer.Attributes.Add("Style", "Display:block");
                    mensajev.InnerText = "";
                    mensajev.Attributes.Add("Style", "Display:none");
                }
            }
            else
            {
                conexion.Open();


                // Every column is compared with the same pattern: "ana" becomes "%ana%" and
                // matches Nombre "Mariana" or a Correo containing it; the numeric id is compared
                // as text, so "4" matches 4, 14 and 40, and Contraseña holds Base64 ciphertext, so
                // the text is matched against that and not the plain password.
                SqlCommand comando = new SqlCommand("select * from Registro where id like @texto or Nombre like @texto" +
                    " or Apellido like @texto or Ciudad like @texto or Genero like @texto" +
                    " or Usuario like @texto or Contraseña like @texto or Correo like @texto" +
                    " or Telefono like @texto", conexion);//CONSULTA
                // The typed text is wrapped in "%", so it can appear anywhere in a column; a "%"
                // or "_" that the user types also acts as a wildcard.
                comando.Parameters.AddWithValue("texto", "%" + TextBox20.Text + "%");



                SqlDataReader dr = comando.ExecuteReader(); //GUARDA LOS DATOS DE ESA CONSULTA
                GridView1.DataSource = dr;
                GridView1.DataBind(); //MUESTRA LOS DATOS DE ESA CONSULTA


                if (GridView1.Rows.Count > 0)
                {
                    GridView1.HeaderRow.TableSection = TableRowSection.TableHeader;
                    GridView1.UseAccessibleHeader = true;
                    GridView1.FooterRow.TableSection = TableRowSection.TableFooter;
                }


                mensajev.InnerText = "Mostrando resultados";
                mensajev.Attributes.Add("Style", "Display:block");
                mensajer.InnerText = "";
                mensajer.Attributes.Add("Style", "Display:none");

                conexion.Close();
            }          
        }

        /// <summary>
        /// The redirect starts a new GET request, so IsPostBack is false and Page_Load rebinds the
        /// full grid and the filter lists.
        /// </summary>
        protected void RecargaTabla(object sender, EventArgs e)
        {
            Response.Redirect("listado.aspx"); //RELOAD
            mensajev.Attributes.Add("Style", "Display:none");
            mensajer.Attributes.Add("Style", "Display:none");
        }


    }
}

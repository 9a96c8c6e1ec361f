namespace FormularioRegistro1
{
    public partial class listado
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox TextBox10;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList2;
        protected global::System.Web.UI.WebControls.TextBox TextBox20;
        protected global::System.Web.UI.WebControls.Button Button2;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl mensajev;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl mensajer;
        protected global::System.Web.UI.WebControls.GridView GridView1;
        protected global::System.Web.UI.WebControls.Button Button3;
        protected global::System.Web.UI.WebControls.Button Button4;
    }
}

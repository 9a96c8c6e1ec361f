namespace FormularioRegistro1
{
    public partial class Crypto
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}

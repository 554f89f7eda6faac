namespace sysDataTransfer
{
    public partial class sysDataTransfer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox txt_syear;

        protected global::System.Web.UI.WebControls.TextBox txt_dyear;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.Label ShowMsg;
    }
}

public partial class CurrentActiveSessions
{
    protected global::System.Web.UI.HtmlControls.HtmlLink cssPerProduct;

    protected global::System.Web.UI.HtmlControls.HtmlLink stylePerProduct;

    protected global::System.Web.UI.ScriptManager smActiveSessions;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvTitle;

    protected global::System.Web.UI.WebControls.Label lblCurSessChannel;

    protected global::System.Web.UI.WebControls.Label lblCurSessIPAddress;

    protected global::System.Web.UI.WebControls.Label lblLastLogin;

    protected global::System.Web.UI.WebControls.LinkButton lnkBtnLogout;

    protected global::System.Web.UI.WebControls.Repeater RepSessions;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_nodata;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSession;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLoginSessionNotAvailable;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}

namespace FT
{
    public class BasePage : System.Web.UI.Page
    {
    }

    public static class LogWriter
    {
        public static void WriteLog(string strPage, string strMethod, string strMessage)
        {
            FT.GenericBL.ErrorLog.WriteLog(strPage, strMethod, strMessage);
        }
    }
}

namespace ASP
{
    // The application class that the page's ApplicationInstance names; the site ships no Global.asax.
    public class global_asax : System.Web.HttpApplication
    {
    }
}

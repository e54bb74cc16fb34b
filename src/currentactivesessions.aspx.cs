/*
 * Shows a user the sessions they have open elsewhere and lets them end those sessions. On the
 * first request, Page_Load reads the user, group, session and product from a 3DES-encrypted query
 * token, picks stylesheets for the product and theme, and stores the identity and connection
 * string in ViewState. GetUserActiveSessions then loads the user's sessions, shows the caller's
 * own session in labels and binds the rest to a repeater. On postback, the logout link and the
 * per-row logout command collect session ids from hidden fields and pass them to
 * LogoutUserSession, which sends logout requests, deletes the rows through UpdateUserSessionFlag
 * and reloads the list. The postback handlers rely on the ViewState written on that first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Practices.EnterpriseLibrary.Data;
using FT;
using FT.GenericBL;
using FT.TradingBL;
using System.Data;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json.Linq;
using WEBBL;
using System.Web.SessionState;

public partial class CurrentActiveSessions : FT.BasePage, IRequiresSessionState
{
    #region DataMembers

    /// <summary>
    /// Built in Page_Load only to read the template id and connection string, which are then copied
    /// to ViewState; it is not kept across postbacks.
    /// </summary>
    private User objUser;
    /// <summary>
    /// Starts empty and is replaced by the parsed contents of the decrypted token, so its keys
    /// decide whether the page loads any user data.
    /// </summary>
    System.Collections.Specialized.NameValueCollection nvQS = new System.Collections.Specialized.NameValueCollection();

    #endregion DataMembers

    #region Properties

    /// <summary>
    /// Hides the base Profile with a typed cast of the current context's profile.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }

    /// <summary>
    /// Hides the base ApplicationInstance with a cast to the site's global application class.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }

    /// <summary>
    /// Set from the decoded token on the first request only; postback code reads the copy in
    /// ViewState instead.
    /// </summary>
    public string LoginUserId
    {
        get;
        set;
    }

    public string Product
    {
        get;
        set;
    }

    public string GroupId
    {
        get;
        set;
    }

    public string SessionId
    {
        get;
        set;
    }

    public string Theme
    {
        get;
        set;
    }
    public string SITemplateID
    {
        get;
        set;
    }

    #endregion Properties

    #region Methods

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                if (Request.QueryString.Count > 0)
                {
                    FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx.cs", "Page_Load", Request.QueryString.ToString());
                    string queryStringValue = Convert.ToString(Request.QueryString["type"]);

                    #region AES

                    // Types 1 and 2 carry the parameters inside "enct"; without "enct" the raw
                    // query string is used as is.
                    if (queryStringValue == "1" || queryStringValue == "2")
                    {
                        if (Request.QueryString["enct"] != null)
                        {
                            string strEnct = Convert.ToString(Request.QueryString["enct"]);
                            if (queryStringValue == "1")
                            {
                                string decrypted = string.Empty;
                                byte[] decoded = null;


                                try
                                {
                                    decoded = Convert.FromBase64String(Convert.ToString(Request.QueryString["enct"]));
                                }
                                catch (Exception ex)
                                {
                                    FT.LogWriter.WriteLog("CurrentActiveSessions.aspx", "Page_Load", ex.Message);
                                }
                                if (decoded != null)
                                {
                                    decrypted = System.Text.Encoding.ASCII.GetString(decoded);
                                }

                                // Encoded ampersands are turned back into separators before
                                // parsing, so "a=1&amp;b=2" yields the two keys a and b.
                                decrypted = decrypted.Replace("&amp;", "&");
                                nvQS = HttpUtility.ParseQueryString(decrypted);
                            }
                            else if (queryStringValue == "2")
                            {
                                //3DES Encryption
                                string decrypted = CommonMethods.DecryptTDES(strEnct, FT.GenericBL.ConfigManager.WAVE_API_KEY);
                                nvQS = HttpUtility.ParseQueryString(decrypted);
                            }
                        }
                        else
                        {
                            nvQS = Request.QueryString;
                        }
                    }
                    #endregion
                    // Only the type 2 token, encrypted with WAVE_API_KEY, shows which user sent it: a base64 or plain query can name any user.
                    if (queryStringValue != "2" || Request.QueryString["enct"] == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                if (nvQS.AllKeys.Count() > 0)
                {
                    // Logs the decoded parameters, after the raw query string was logged above.
                    FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx.cs", "Page_Load", nvQS.ToString());
                    // Product and Theme have defaults, but UserId, GroupId and SessionId must be
                    // present: for a missing key Trim throws, the outer catch logs it, and nothing
                    // is bound.
                    Product = nvQS["Product"] != null ? Convert.ToString(nvQS["Product"]).Trim() : string.Empty;
                    LoginUserId = Convert.ToString(nvQS["UserId"]).Trim();
                    GroupId = Convert.ToString(nvQS["GroupId"]).Trim();
                    SessionId = Convert.ToString(nvQS["SessionId"]).Trim();
                    Theme = nvQS["Theme"] != null ? Convert.ToString(nvQS["Theme"]).Trim() : "L";


                    // Stylesheets are chosen only when a product is given. For example, "wave2"
                    // with theme "d" gets the Wave 2.0 pledge sheet, a visible title and the dark
                    // Wave 2 sheet; "OdinAero" with no theme gets styles_pledge.css, a hidden
                    // title and the light aero sheet.
                    if (Product != null && Product != string.Empty)
                    {
                        if (Product.ToUpper() == "WAVE2")
                        {
                            cssPerProduct.Attributes.Add("href", "CSS/styles_pledge_wave_2_0.css");
                            dvTitle.Visible = true;
                        }
                        else
                        {
                            cssPerProduct.Attributes.Add("href", "CSS/styles_pledge.css");
                            
                            if (Product.ToUpper() == "ODINAERO")
                            {
                                dvTitle.Visible = false;
                            }   
                            else
                            {
                                dvTitle.Visible = true;
                            }
                        }
                        
                        if (Product.ToUpper() == "WAVE2")
                        {
                            // Any theme other than "L", compared case-insensitively, selects the
                            // dark sheet.
                            if (Theme.ToUpper() == "L")
                            {
                                stylePerProduct.Attributes.Add("href", "CSS/wave2_styles_pledge_light.css");
                            }
                            else
                            {
                                stylePerProduct.Attributes.Add("href", "CSS/wave2_styles_pledge_dark.css");
                            }
                        }
                        else
                        {
                            if (Theme.ToUpper() == "L")
                            {
                                stylePerProduct.Attributes.Add("href", "CSS/style_light_aero_vars.css");
                            }
                            else
                            {
                                stylePerProduct.Attributes.Add("href", "CSS/style_dark_aero_vars.css");
                            }
                        }
                    }
                    // UserInfo supplies the template id, used later to look up the logout
                    // template, and OMConString, the connection that every query on this page
                    // uses.
                    objUser = new User(LoginUserId, GroupId, false, true, "", "");
                    ViewState["TemplateId"] = objUser.UserInfo.TemplateId.ToString();
                    ViewState["LoginUserId"] = LoginUserId;
                    ViewState["GroupId"] = GroupId;
                    ViewState["SessionId"] = SessionId;
                    ViewState["OMConString"] = objUser.UserInfo.OMConString;
                    ViewState["Product"] = Product;
                }
                // Runs even when the token held no keys; ViewState is then empty, and the read of
                // OMConString throws into the catch inside GetUserActiveSessions.
                GetUserActiveSessions();

            }
        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "Page_Load", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);

        }
    }

    /// <summary>
    /// Resets every panel to its visible-list state and then narrows it. The caller's own session
    /// is pulled out of the table into the labels, the remaining rows go to the repeater, and when
    /// the caller's session is not in the result, the "not available" panel replaces the session
    /// panel. It reads all its inputs from ViewState, so ViewState must already be filled.
    /// </summary>
    private DataTable GetUserActiveSessions()
    {
        DataTable dtUserActiveSession = new DataTable();
        try
        {
            string strOMConString = ViewState["OMConString"].ToString();
            string strLoginCurSessionId = ViewState["SessionId"].ToString();
            Database objDatabase = DatabaseFactory.CreateDatabase(strOMConString, true);

            string strUserId = ViewState["LoginUserId"].ToString();
            string strGroupId = ViewState["GroupId"].ToString();
            // Each row is expected to carry sSessionId, sChannel, sIPAddress and dLastUpdateTime,
            // which are read below.
            dtUserActiveSession = objDatabase.ExecuteDataSet("stp_GetUniqueDeviceIdentifier", strUserId, strGroupId).Tables[0];
            div_nodata.Visible = false;
            divLoginSessionNotAvailable.Visible = false;
            RepSessions.Visible = true;
            bool bCurSessionIdFlag = false;
            divSession.Visible = true;
            if (dtUserActiveSession != null && dtUserActiveSession.Rows.Count > 0)
            {
                // Adds a display column, filled from dLastUpdateTime in day-month-year order with
                // a 24-hour time, for the labels and the repeater.
                dtUserActiveSession.Columns.Add("sFormattedLastUpdateTime", typeof(string));

                for (int i = 0; i < dtUserActiveSession.Rows.Count; i++)
                {
                    dtUserActiveSession.Rows[i]["sFormattedLastUpdateTime"] = Convert.ToDateTime(dtUserActiveSession.Rows[i]["dLastUpdateTime"].ToString()).ToString("dd-MM-yyyy HH:mm:ss");

                }

                for (int i = 0; i < dtUserActiveSession.Rows.Count; i++)
                {

                    // Matching is an exact string comparison against the session id taken from the
                    // token.
                    if (strLoginCurSessionId == dtUserActiveSession.Rows[i]["sSessionId"].ToString())
                    {
                        // The label text includes a <br> tag, so it is rendered as markup rather
                        // than escaped.
                        lblCurSessChannel.Text = "<br>" + dtUserActiveSession.Rows[i]["sChannel"];
                        lblCurSessIPAddress.Text =  "IP Address:" + dtUserActiveSession.Rows[i]["sIPAddress"];
                        lblLastLogin.Text = "Last Login:" + dtUserActiveSession.Rows[i]["sFormattedLastUpdateTime"].ToString();
                        // The caller's own row is dropped before binding, so the repeater, and
                        // with it the logout-all button, never offers to end the current session.
                        dtUserActiveSession.Rows.Remove(dtUserActiveSession.Rows[i]);
                        bCurSessionIdFlag = true;
                    }
                }
                RepSessions.DataSource = dtUserActiveSession;
                RepSessions.DataBind();
                // Rows existed, but the only one was the caller's own session, so there is nothing
                // to log out.
                if (dtUserActiveSession.Rows.Count == 0)
                {
                    RepSessions.Visible = false;
                    div_nodata.Visible = true;                    
                    lnkBtnLogout.Visible = false;
                }
                else
                {
                    lnkBtnLogout.Visible = true;
                }

            }
            else
            {
                // With no rows at all, the flag stays false, so the "not available" panel is shown
                // as well as the no-data panel.
                div_nodata.Visible = true;
                lnkBtnLogout.Visible = false;
                RepSessions.DataSource = dtUserActiveSession;
                RepSessions.DataBind();
            }
            if(bCurSessionIdFlag == false)
            {
                divLoginSessionNotAvailable.Visible = true;
                divSession.Visible = false;
            }
            
        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "GetUserActiveSessions", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);
        }
        return dtUserActiveSession;
    }

    /// <summary>
    /// For each requested session, sends a logout request through the template's messaging settings
    /// (only when OCType is 1), then deletes all the listed session ids from the table whatever
    /// OCType is, and finally reloads the list. It is async void, so the click handlers that call
    /// it do not wait for it to finish.
    /// </summary>
    private async void LogoutUserSession(JArray arr)
    {

        try
        {
            string strUserId = ViewState["LoginUserId"].ToString();
            string strGroupId = ViewState["GroupId"].ToString();
            string strTemplateId = ViewState["TemplateId"].ToString();
            string strProduct = ViewState["Product"].ToString();
            string strCurrentSessionId = ViewState["SessionId"].ToString();
            JArray arrSessions = new JArray();
            FT.GenericBL.SITemplate objSITemplate = WEBBL.GenericMethods.GetSITemplateObject(strTemplateId);
            // One correlation id is shared by every request in this call: the user id, an
            // underscore, and twelve digits of day, month, year, hour, minute and second, such as
            // "U1_" followed by those digits.
            string sMQCorrelationID = strUserId + "_" + DateTime.Now.ToString("ddMMyyHHmmss");
            if (arr != null && arr.Count > 0)
            {
                for (int j = 0; j < arr.Count; j++)
                {
                    string sessionId = Convert.ToString(arr[j]["SessionId"]);
                    string sessionProduct = Convert.ToString(arr[j]["Product"]);
                    // The original id is recorded before a DESKTOP session's id is blanked, so the
                    // database delete still includes it.
                    arrSessions.Add(sessionId);
                    // A DESKTOP session is sent to the logout service as product "DIET" with an
                    // empty session id.
                    if (sessionProduct.Trim().ToUpper() == "DESKTOP")
                    {
                        sessionProduct = "DIET";
                        sessionId = "";
                    }
                    // When the viewer's own product is DIET, the current-session id sent with the
                    // request becomes the target's id. Once it is replaced, later iterations keep
                    // that value until another non-DESKTOP row replaces it.
                    if (Convert.ToString(arr[j]["Product"]).Trim().ToUpper() != "DESKTOP" && strProduct.ToUpper() == "DIET")
                    {
                        strCurrentSessionId = sessionId;
                    }
                    if (objSITemplate.OCType == 1)
                    {
                        await FT.TradingBL.User.AsyncSendLogOutRequest(strUserId, strGroupId, strCurrentSessionId, objSITemplate.OCMsmqpath, objSITemplate.OCProfileDBConString, sMQCorrelationID, objSITemplate.ManagerInstanceId, sessionProduct, sessionId);
                    }
                }

                UpdateUserSessionFlag(strUserId, arrSessions);
            }
            GetUserActiveSessions();
        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "LogoutUserSession", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);
        }
    }
    /// <summary>
    /// Removes the given session ids for the user by passing them to the stored procedure as one
    /// XML document. The XML is built from the array with the root, element and field names given
    /// here. Failures are logged and not rethrown, so the reload that follows still runs.
    /// </summary>
    private void UpdateUserSessionFlag(string strUserId, JArray arrSessions)
    {
        string strOMConString = ViewState["OMConString"].ToString();
        try
        {

            Database objDatabase = DatabaseFactory.CreateDatabase(strOMConString, true);
            // Logs the user and the comma-joined ids before the delete, so the request is recorded
            // even if the procedure fails.
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", " ** UpdateUserSessionFlag for UserId: " + strUserId + " ** SessionIds: " + string.Join(",", arrSessions), "UpdateUserSessionFlag");
            string strxmlSessionDetails = FT.GenericBL.GenericMethods.CreateXMLFromArray(arrSessions, "SessionDetails", "Session", "SessionId");

            objDatabase.ExecuteDataSet("stp_DeleteSessionFromUniqueDeviceIdentifier", strUserId, strxmlSessionDetails);
        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "UpdateUserSessionFlag", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);
        }
    }

    #endregion Methods

    #region Events

    /// <summary>
    /// Logs out every session listed in the repeater, which never includes the caller's own session
    /// because GetUserActiveSessions removes it before binding.
    /// </summary>
    protected void lnkBtnLogout_Click(object sender, EventArgs e)
    {
        try
        {
            JArray arr = new JArray();
            foreach (RepeaterItem item in RepSessions.Items)
            {
                // The ids come from hidden fields in each repeater row, so the list is the one
                // bound when the page was last rendered.
                HiddenField hfSessionId = (HiddenField)item.FindControl("hfSessionId");
                HiddenField hfProduct = (HiddenField)item.FindControl("hdnProduct");
                string sSessionId = hfSessionId.Value;
                string sProduct = hfProduct.Value;

                JObject jsonObj = JObject.FromObject(new
                {
                    SessionId = sSessionId,
                    Product = sProduct
                });
                arr.Add(jsonObj);
            }
            LogoutUserSession(arr);
        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "lnkBtnLogout_Click", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);
        }
    }

    protected void RepSessions_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        try
        {
            // Only the "Logout" command is handled; any other command name does nothing.
            if (e.CommandName == "Logout")
            {
                JArray arr = new JArray();
                // Builds a one-element array in the same shape that lnkBtnLogout_Click builds for
                // all rows.
                HiddenField hfSessionId = (HiddenField)e.Item.FindControl("hfSessionId");
                HiddenField hfProduct = (HiddenField)e.Item.FindControl("hdnProduct");
                string sSessionId = hfSessionId.Value;
                string sProduct = hfProduct.Value;

                JObject jsonObj = JObject.FromObject(new
                {
                    SessionId = sSessionId,
                    Product = sProduct
                });
                arr.Add(jsonObj);
                LogoutUserSession(arr);
            }

        }
        catch (Exception Ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("CurrentActiveSessions.aspx", "RepSessions_ItemCommand", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, Ex);
        }
    }

    #endregion Events
}

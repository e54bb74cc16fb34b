using System;
using System.Data;
using System.Messaging;
using System.Threading.Tasks;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;

namespace FT.TradingBL
{
    public class UserInfo
    {
        public int TemplateId { get; set; }
        public string OMConString { get; set; }
    }

    public class User
    {
        public UserInfo UserInfo { get; private set; }

        // The two flags and two strings are given no meaning by any caller and stay unused.
        public User(string strUserId, string strGroupId, bool bFlag1, bool bFlag2, string strValue1, string strValue2)
        {
            Database objDatabase = DatabaseFactory.CreateDatabase(ConfigManager.SECURITY_DB_CONSTRING, true);
            DataRow row = objDatabase.ExecuteDataSet("stp_GetUserInfo", strUserId, strGroupId).Tables[0].Rows[0];
            UserInfo = new UserInfo
            {
                TemplateId = Convert.ToInt32(row["nTemplateId"]),
                OMConString = Convert.ToString(row["sOMConString"])
            };
        }

        // Sends one logout request to the OC queue. MessageQueue.Send is synchronous, so the work is done
        // before the returned Task: the page's async void handler is not waited for.
        public static Task AsyncSendLogOutRequest(string strUserId, string strGroupId, string strCurrentSessionId, string strMsmqPath, string strProfileDBConString, string strCorrelationId, int nManagerInstanceId, string strProduct, string strSessionId)
        {
            JObject request = new JObject
            {
                ["UserId"] = strUserId,
                ["GroupId"] = strGroupId,
                ["CurrentSessionId"] = strCurrentSessionId,
                ["Product"] = strProduct,
                ["SessionId"] = strSessionId,
                ["ManagerInstanceId"] = nManagerInstanceId,
                ["CorrelationId"] = strCorrelationId
            };
            using (MessageQueue queue = new MessageQueue(strMsmqPath))
            {
                queue.Send(request.ToString(), "Logout");
            }
            return Task.FromResult(0);
        }
    }
}

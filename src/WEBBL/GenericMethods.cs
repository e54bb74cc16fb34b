/*
 * Loads one SI template row by id through stp_GetSITemplate on the Security database and maps its
 * columns onto an SITemplate.
 */
using System;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace WEBBL
{
    public static class GenericMethods
    {
        public static SITemplate GetSITemplateObject(string strTemplateId)
        {
            Database objDatabase = DatabaseFactory.CreateDatabase(ConfigManager.SECURITY_DB_CONSTRING, true);
            // Only the first row of the first table is used; a non-numeric id throws
            // FormatException, and an empty result throws on Rows[0].
            DataRow row = objDatabase.ExecuteDataSet("stp_GetSITemplate", Convert.ToInt32(strTemplateId)).Tables[0].Rows[0];
            return new SITemplate
            {
                OCType = Convert.ToInt32(row["nOCType"]),
                OCMsmqpath = Convert.ToString(row["sOCMsmqpath"]),
                OCProfileDBConString = Convert.ToString(row["sOCProfileDBConString"]),
                ManagerInstanceId = Convert.ToInt32(row["nManagerInstanceId"])
            };
        }
    }
}

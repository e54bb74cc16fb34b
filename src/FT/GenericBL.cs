/*
 * Shared helpers: an error log that appends pipe-separated lines to a file under App_Data, getters
 * that read settings and the Security connection string on each access, a TripleDES decryptor for
 * encrypted query strings, and a JSON-array-to-XML builder. The only state is the log's lock.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace FT.GenericBL
{
    public static class ErrorLog
    {
        /// <summary>
        /// Keeps concurrent requests in this process from interleaving log lines; it does nothing
        /// about other processes writing the same file.
        /// </summary>
        private static readonly object objLock = new object();

        public static void WriteLog(string strPage, string strMethod, string strMessage)
        {
            string strLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff") + " | " + strPage + " | " + strMethod + " | " + strMessage + Environment.NewLine;
            lock (objLock)
            {
                // MapPath resolves against the running site, so logging needs ASP.NET hosting;
                // AppendAllText creates the file if it is missing.
                File.AppendAllText(HostingEnvironment.MapPath("~/App_Data/ErrorLog.log"), strLine);
            }
        }

        public static void WriteLog(string strPage, string strMethod, bool bStackTrace, Exception ex)
        {
            // True logs ex.ToString(), which holds the type, message and stack trace; false logs
            // only the message.
            WriteLog(strPage, strMethod, bStackTrace ? ex.ToString() : ex.Message);
        }
    }

    public static class ConfigManager
    {
        public static string WAVE_API_KEY
        {
            get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; }
        }

        public static string SECURITY_DB_CONSTRING
        {
            get { return ConfigurationManager.ConnectionStrings["Security"].ConnectionString; }
        }
    }

    public static class GenericConfigManager
    {
        public static bool EXCEPTION_STACKTRACE_STATUS
        {
            // A missing setting gives null, which Convert.ToBoolean turns into false; text other
            // than true or false, in any letter case, throws FormatException.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"]); }
        }
    }

    public static class CommonMethods
    {
        // type=2 query strings: base64 of TripleDES (ECB, PKCS7) keyed by the MD5 of the key, UTF-8 text.
        public static string DecryptTDES(string strCipherText, string strKey)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                // MD5 always yields 16 bytes, which is a valid two-key TripleDES key, so a key
                // string of any length works.
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(strKey));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                // Text that is not valid base64 throws FormatException here, before any
                // decryption.
                byte[] data = Convert.FromBase64String(strCipherText);
                return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }

    public static class GenericMethods
    {
        public static string CreateXMLFromArray(JArray arr, string strRoot, string strElement, string strField)
        {
            // For example, ["a","b"] with names R, E and F gives
            // <R><E><F>a</F></E><E><F>b</F></E></R>, and an empty array gives <R />.
            XElement root = new XElement(strRoot, arr.Select(value => new XElement(strElement, new XElement(strField, Convert.ToString(value)))));
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }

    public class SITemplate
    {
        public int OCType { get; set; }
        public string OCMsmqpath { get; set; }
        public string OCProfileDBConString { get; set; }
        public int ManagerInstanceId { get; set; }
    }
}

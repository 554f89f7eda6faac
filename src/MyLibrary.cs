/*
 * Runs SQL against the connection string named DB, through the ADO.NET factory that its
 * providerName selects. CreateCommand returns a command on a freshly opened connection. SqlExecute
 * and SelectQueryData each take one command per call, bind parameters through AddParameter, run
 * it, then dispose both the command and the connection. Alert writes script into the current page.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using ShareFunc;

namespace MyLibrary
{
    //資料庫存取：web.config 的連線字串 DB，依其 providerName 開啟
    public static class DBManager
    {
        //開啟連線並建立命令
        internal static DbCommand CreateCommand(string sql)
        {
            // A missing DB entry leaves cs null and fails on the next line, and the providerName
            // must be registered with DbProviderFactories.
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["DB"];
            DbConnection conn = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
            conn.ConnectionString = cs.ConnectionString;
            conn.Open();
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        internal static void AddParameter(DbCommand cmd, string name, DbType type, object value)
        {
            DbParameter dp = cmd.CreateParameter();
            dp.ParameterName = name;
            dp.DbType = type;
            dp.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(dp);
        }

        //執行 SQL，回傳影響筆數
        public static int SqlExecute(string sql, List<Parameter> parameters)
        {
            using (DbCommand cmd = CreateCommand(sql))
            using (cmd.Connection)
            {
                foreach (Parameter p in parameters) AddParameter(cmd, p.Name, p.Type, p.Value);
                return cmd.ExecuteNonQuery();
            }
        }
    }

    public static class DataBaseExt
    {
        //執行 SQL，回傳其結果
        public static DataTable SelectQueryData(string sql, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (DbCommand cmd = DBManager.CreateCommand(sql))
            using (cmd.Connection)
            {
                // Only the name, DbType and value are copied, so other SqlParameter settings such
                // as Size or Direction are dropped.
                foreach (SqlParameter p in parameters) DBManager.AddParameter(cmd, p.ParameterName, p.DbType, p.Value);
                dt.Load(cmd.ExecuteReader());
            }
            return dt;
        }
    }

    public static class JavaScriptExt
    {
        //以瀏覽器 alert 顯示訊息
        public static void Alert(string message)
        {
            // Throws when the handler for the current request is not a Page.
            Page page = (Page)HttpContext.Current.Handler;
            page.ClientScript.RegisterStartupScript(page.GetType(), "alert",
                "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");", true);
        }
    }
}

/*
 * Lists the active rows of the sysDataTransfer setup table in a grid, optionally narrowed by a
 * tableName query string, and copies each checked table's rows from a source year into a
 * destination year. Button1_Click checks the two year boxes, matches each checked row's key to a
 * base table in INFORMATION_SCHEMA, and passes it to saveData. It then writes the returned message
 * into that row's label. saveData reads the table's year column and extra WHERE text from the
 * setup table, reads its columns from the system catalog, and builds an INSERT ... SELECT that
 * rewrites the audit and year columns. Without the overwrite box, existing destination-year data
 * stops the copy; with it, those rows are deleted first in the same transaction scope as the
 * insert.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using ShareFunc;
using MyLibrary;
using Parameter = ShareFunc.Parameter;


namespace sysDataTransfer
{
    public partial class sysDataTransfer : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request loads the grid and the defaults; a postback does not rebind
            // here, so the boxes the user ticked are still there when Button1_Click reads
            // GridView1.Rows.
            if (!IsPostBack)
            {
                string SQL;
                SQL = @"SELECT * FROM sysDataTransfer where isnull(tsfStopFlag,'0')<>'1'";                
                string tableName = Request.QueryString["tableName"];
                // The filter is added only for a non-blank name, but the parameter is always
                // passed (an empty string for null), so one call serves both query shapes.
                if (!string.IsNullOrWhiteSpace(tableName)) SQL += " AND tsfTableID = @tableName";
                DataTable DT = DataBaseExt.SelectQueryData(SQL, new SqlParameter("@tableName", tableName ?? string.Empty));
                GridView1.DataSource = DT;
                GridView1.DataBind();

                // The source year defaults to one less than the session's default year, e.g. 113
                // gives 112; a value that ToInt cannot read falls back to 0 and gives -1.
                txt_syear.Text = (ShareFunc.DBConvert.ToInt(Session["default_Year"],0) - 1).ToString();
                txt_dyear.Text = Session["default_Year"].ToString();
            }
        }

        //結轉資料
        protected void Button1_Click(object sender, EventArgs e)
        {
            // checkInput shows an alert and returns false when either year box is blank, so no row
            // is touched.
            if (checkInput())                                                               //檢查輸入的資料
            {
                ShowMsg.Text = "";
                foreach (GridViewRow gr in GridView1.Rows)
                {
                    // Every row's label is cleared, checked or not, so messages from an earlier
                    // click do not stay on rows left out this time.
                    Label lab_msg = (Label)gr.FindControl("lab_msg");
                    lab_msg.Text = "";

                    CheckBox chkSel = (CheckBox)gr.FindControl("chkSelect");
                    CheckBox chkOver = (CheckBox)gr.FindControl("chkOver");
                    if (chkSel.Checked)
                    {
                        bool iscover = chkOver.Checked;
                        // The row's data key is used as the table name for both the schema check
                        // and saveData.
                        String TableName = GridView1.DataKeys[gr.RowIndex].Value.ToString();
                        String SQL = @"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES
                           WHERE TABLE_NAME NOT LIKE '%\_Log' ESCAPE '\' AND TABLE_NAME NOT LIKE '%\_Inc' ESCAPE '\'";
                        // The key of the grid row is checked against INFORMATION_SCHEMA, skipping
                        // names ending in _Log or _Inc, so only an existing base table name
                        // reaches saveData. The '_' is escaped, as in LIKE it matches any character.
                        if (!string.IsNullOrWhiteSpace(TableName)) SQL += " AND TABLE_NAME = @tableName ";
                        DataTable DT1 = DataBaseExt.SelectQueryData(SQL, new SqlParameter("@tableName", TableName ?? string.Empty));                        

                        // Each matching name is transferred, and each result overwrites the label,
                        // so only the last message shows. With no match the label stays empty.
                        // With a blank key no name filter is added, so every table not ending in
                        // _Log or _Inc would pass through here.
                        for (int i = 0; i < DT1.Rows.Count; i ++)
                        {
                            string tsfTableName = DT1.Rows[i][0].ToString();
                            lab_msg.Text = saveData(txt_syear.Text, txt_dyear.Text, iscover, tsfTableName);
                        }                       
                    }
                }
            }
        }        

        /// <summary>
        /// Returns the message for one table: a "has data" notice, a success count, or the text of
        /// an error. It returns an empty string when the table has no active setup row.
        /// </summary>
        public string saveData(string syear,string dyear,bool iscover,string tsfTableName)
        {            
            bool canTransfer = true;
            bool hasCreateUserField = false;
            string SQL3 = "";
            string doString = "";
            string fieldList = "  ", valueList = "";
            string CreateUserField = "",tsfYearField ="",tsbWhereSQL ="";
            DataTable DT3 = new DataTable();
            List<Parameter> Params = new List<Parameter>();

            String SQL0 = @"SELECT * FROM sysDataTransfer WHERE isnull(tsfStopFlag,'0') <> '1'" + Environment.NewLine +
                   "AND tsfTableID = @tableName";            
            
            // Only the first active setup row for the table is read below.
            DataTable DT0 = DataBaseExt.SelectQueryData(SQL0, new SqlParameter("@tableName", tsfTableName ?? string.Empty));
            if(DT0.Rows.Count > 0)
            {
                tsfYearField = DT0.Rows[0]["tsfYearField"].ToString();
                // tsbWhereSQL is pasted as-is after "WHERE 1=1" in the check, delete and insert,
                // so it must be empty or start with a connective such as AND.
                tsbWhereSQL = DT0.Rows[0]["tsbWhereSQL"].ToString();
                
                // Reads the table's columns with type names from the system catalog, ordered by
                // column id. Only FieldName and TypeName are used when the insert is built.
                string SQL2 = @"
SELECT DISTINCT d.name as 'TableName', 
                a.name as 'FieldName',
                a.colid as 'FieldID', 
                b.name as 'TypeName', 
                a.isnullable as'IS_NULL',
                e.keyno as 'KeyNo',
                convert(nvarchar(50),( 
                    SELECT value   
                    FROM fn_listextendedproperty(null, 'schema', 'dbo', 'table', d.name, 'column', default)   
                    WHERE name='MS_Description' AND objtype='COLUMN'    
                    AND objname Collate Chinese_Taiwan_Stroke_CI_AS = a.name 
                )) as 'MS_Description'
FROM syscolumns a
    JOIN systypes b ON a.xtype = b.xusertype 
    JOIN sysobjects d ON a.id = d.id 
    LEFT JOIN sysindexkeys e ON e.id = d.id And e.colid = a.colid
WHERE  d.xtype = 'U' AND d.name = @tableName
ORDER BY a.colid";
                DataTable DT2 = DataBaseExt.SelectQueryData(SQL2, new SqlParameter("@tableName", tsfTableName ?? string.Empty));

                //檢查目的年度是否已有資料
                if (!iscover)
                {
                    // Counts existing destination-year rows with the same year column and extra
                    // condition the copy uses, so the check matches exactly the rows a copy would
                    // add to.
                    SQL3 = "SELECT *" +
                "FROM " + tsfTableName + Environment.NewLine +
                "WHERE 1=1" + Environment.NewLine +
                "      AND " + tsfYearField + "=@destYear" + Environment.NewLine +
                "     " + tsbWhereSQL+ Environment.NewLine;
                    DT3 = DataBaseExt.SelectQueryData(SQL3, new SqlParameter("@destYear", (object)dyear ?? DBNull.Value));

                    if (DT3.Rows.Count > 0)
                    {
                        // Setting canTransfer to false skips both the insert build and the
                        // transaction below, so this notice is the returned message.
                        doString = dyear + "年已有資料！";
                        canTransfer = false;
                    }
                }

                //資料結轉
                if (canTransfer)
                {
                    //拼接SQL語法
                    doString = "";                    
                    SQL3 = "INSERT INTO " + tsfTableName + Environment.NewLine +
                    " (" + Environment.NewLine;

                    for (int i = 0; i < DT2.Rows.Count; i++)
                    {
                        // fieldList starts as two spaces, so Trim() treats it as empty until the
                        // first column name is added; no comma is written before the first column.
                        if (fieldList.Trim().Length > 0)
                        {
                            fieldList += ",";
                            valueList += ",";
                        }

                        // Each column gets one value expression, in the same order as its column
                        // list entry: Create/Modify varchar columns get the user parameters,
                        // datetime ones the timestamps, the year column gets @destYear, and any other
                        // column copies itself from the source row. A name holding both "Create"
                        // and "Modify" takes the Create branch first.
                        if (DT2.Rows[i]["FieldName"].ToString().Contains("Create") && DT2.Rows[i]["TypeName"].ToString().Contains("varchar"))
                        {
                            valueList += "@CreateUser";
                            hasCreateUserField = true;
                            CreateUserField = DT2.Rows[i]["FieldName"].ToString();
                        }
                        else
                             if (DT2.Rows[i]["FieldName"].ToString().Contains("Create") && DT2.Rows[i]["TypeName"].ToString().Contains("datetime")) valueList += "@CreateDTime";
                        else
                             if (DT2.Rows[i]["FieldName"].ToString().Contains("Modify") && DT2.Rows[i]["TypeName"].ToString().Contains("varchar")) valueList += "@ModifyUser";
                        else
                             if (DT2.Rows[i]["FieldName"].ToString().Contains("Modify") && DT2.Rows[i]["TypeName"].ToString().Contains("datetime")) valueList += "@ModifyDTime";
                        else
                             if (DT2.Rows[i]["FieldName"].ToString() == tsfYearField) valueList += "@destYear";
                        else
                            valueList += DT2.Rows[i]["FieldName"].ToString();

                        // The column name is added after its value expression, so the nth entry of
                        // fieldList and of valueList always belong to the same column.
                        fieldList += DT2.Rows[i]["FieldName"].ToString();
                    }

                    // For columns Year, Name, CreateUser and a year field Year, this gives
                    // "(Year,Name,CreateUser) SELECT @destYear,Name,@CreateUser FROM T WHERE 1=1
                    // AND Year=@sourceYear", plus the extra condition.
                    SQL3 += fieldList + Environment.NewLine +
                    ") " + Environment.NewLine +
                    "SELECT " + valueList + Environment.NewLine +
                    "FROM " + tsfTableName + Environment.NewLine +
                    "WHERE 1=1" + Environment.NewLine +
                    "     AND " + tsfYearField + "=@sourceYear" + Environment.NewLine +
                    "     " + tsbWhereSQL + Environment.NewLine ;
                    // All six parameters are added whether or not the column list refers to them.
                    Params.Add(new Parameter("@destYear", System.Data.DbType.String, dyear));
                    // This fixed creator text marks rows made by the copy; the overwrite delete
                    // matches the same literal, so the two must stay equal.
                    Params.Add(new Parameter("@CreateUser", System.Data.DbType.String, "系統自動轉製"));
                    Params.Add(new Parameter("@ModifyUser", System.Data.DbType.String, Session["default_UserName"]));
                    // The create time comes from ToNewYearDay applied to the session default year,
                    // not from the clock; only the modify time uses DateTime.Now.
                    Params.Add(new Parameter("@CreateDTime", System.Data.DbType.DateTime2, ShareFunc.DBConvert.ToNewYearDay( Session["default_Year"])));
                    Params.Add(new Parameter("@ModifyDTime", System.Data.DbType.DateTime2, DateTime.Now));
                    Params.Add(new Parameter("@sourceYear", System.Data.DbType.String, syear));
                }

                //結轉資料
                if (canTransfer)
                {
                    // Complete is reached only after the insert succeeds, so an exception leaves
                    // the scope without committing the delete or the insert.
                    using (System.Transactions.TransactionScope tranScope = new System.Transactions.TransactionScope())
                    {
                        //若目的年度已有資料，刪除；結轉失敗時一併還原
                        if (iscover)
                        {
                            String SQL4 = "DELETE FROM " + tsfTableName + Environment.NewLine +
                            "WHERE 1=1" + Environment.NewLine +
                            "      AND " + tsfYearField + "=@destYear" + Environment.NewLine +
                            "     " + tsbWhereSQL + Environment.NewLine;      
                            // When the table has a Create user column, only rows an earlier copy
                            // made are deleted; other rows in the destination year stay.
                            if(hasCreateUserField) SQL4 += "     AND " + CreateUserField + "='系統自動轉製'";
                            DataBaseExt.SelectQueryData(SQL4, new SqlParameter("@destYear", (object)dyear ?? DBNull.Value));
                        }

                        //執行結轉SQL語句
                        try
                        {
                            // count is the affected-row number returned by SqlExecute, shown in
                            // the success message.
                            int count = DBManager.SqlExecute(SQL3, Params);
                            doString = dyear + "年已成功結轉" + count + "筆！";

                            //資料提交至資料庫
                            tranScope.Complete();
                        }
                        catch (Exception ex)
                        {
                            // A failed insert appends the exception text to the message and
                            // rolls back the delete above.
                            doString += ex ;
                        }
                    }
                }
            }

            return doString;
        }

        //滑鼠移進來背景顏色改變
        protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Header and footer rows have RowIndex -1, so only data rows get the hover colours.
            if (e.Row.RowIndex > -1)
            {
                e.Row.Attributes["onMouseOver"] = "this.style.backgroundColor='#FFFFD7'";
                e.Row.Attributes["onMouseOut"] = "this.style.backgroundColor='#FFFFFF'";
            }
        }        

        //輸入資料的檢查
        private bool checkInput()
        {
            // The source year is checked first, so a click with both boxes blank raises only the
            // source-year alert.
            if (string.IsNullOrWhiteSpace(txt_syear.Text))
            {
                JavaScriptExt.Alert("請輸入來源年度");
                return false;
            }
            else if (string.IsNullOrWhiteSpace(txt_dyear.Text))
            {
                JavaScriptExt.Alert("請輸入目的年度");
                return false;
            }

            return true;
        }              
    }
}

/*
 * Sets two session defaults each time a new session begins.
 */
using System;

namespace sysDataTransfer
{
    public class Global : System.Web.HttpApplication
    {
        //工作階段開始：預設年度(民國年)與使用者
        protected void Session_Start(object sender, EventArgs e)
        {
            // A year of 2024 stores 113.
            Session["default_Year"] = DateTime.Now.Year - 1911;
            Session["default_UserName"] = User.Identity.Name;
        }
    }
}

/*
 * Builds the page body from Northwind data on load: employee names, a horizontal rule, then the
 * product totals that the CustOrderHist stored procedure returns for customer ALFKI, each added to
 * form1 as literal HTML. All queries share one open connection and one transaction, so every
 * command is given that transaction. Each data reader is closed before the next command runs. A
 * final lookup by first name writes its matches only to the page trace, and the transaction is
 * committed before the connection closes.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

namespace Day16___DataSet
{
    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(Object sender, EventArgs e)
        {
            //将默认路径设置为System.Configuration.ConfigurationManager.ConnectionStrings["Northwind"].ConnectionString
            SqlConnection conn = new SqlConnection();
            // Indexing a connection string name that is not configured yields null, so a missing
            // Northwind entry makes the next line throw before any query runs.
            ConnectionStringSettings connstring = ConfigurationManager.ConnectionStrings["Northwind"];
            conn.ConnectionString = connstring.ConnectionString;

            using (conn)
            {
                conn.Open();
                // While this transaction is open, SqlClient rejects any command on the connection
                // whose Transaction property is not set to it, which is why every command below is
                // assigned trans, including the adapter's SelectCommand.
                SqlTransaction trans = conn.BeginTransaction();

                using (SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM [Employees]", conn))
                {
                    da.UpdateCommand = new SqlCommand("UPDATE Employees SET FirstName=@FirstName, LastName=@LastName WHERE EmployeeID=@EmployeeID", conn);
                    da.UpdateCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 30, "FirstName");
                    da.UpdateCommand.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 30, "LastName");
                    da.UpdateCommand.Parameters.Add("@EmployeeID", System.Data.SqlDbType.NVarChar, 5, "EmployeeID");
                    da.UpdateCommand.Transaction = trans;
                    da.SelectCommand.Transaction = trans;
                    using (System.Data.DataSet ds = new System.Data.DataSet())
                    {
                        // The connection is already open, so Fill runs the select inside the
                        // transaction and leaves the connection open for the commands that follow.
                        da.Fill(ds, "Employees");

                        //循环表中的每一行，在默认的窗口中显示它们的FirstName和LastName
                        foreach (System.Data.DataRow dr in ds.Tables["Employees"].Rows)
                        {
                            System.Web.UI.LiteralControl lit = new System.Web.UI.LiteralControl();
                            // Names are HTML-encoded so that any markup stored in the database is
                            // shown as text instead of being rendered.
                            lit.Text = string.Format("Employee: {0} {1}<br />", System.Web.HttpUtility.HtmlEncode(dr["FirstName"]), System.Web.HttpUtility.HtmlEncode(dr["LastName"]));
                            form1.Controls.Add(lit);
                        }

                        System.Web.UI.LiteralControl hr = new System.Web.UI.LiteralControl();
                        hr.Text = "<hr />";
                        form1.Controls.Add(hr);

                        //创建SqlCommand calling Northwind's CustOrderHist查看产品IDs为ALFKI客户订购的产品和数量。
                        SqlCommand commOrder = new SqlCommand("CustOrderHist", conn);
                        //指定你创建commOrder为一个存储过程，通过设置commOrder's CommandType属性
                        commOrder.CommandType = System.Data.CommandType.StoredProcedure;

                        commOrder.Parameters.AddWithValue("@CustomerID", "ALFKI");
                        commOrder.Transaction = trans;

                        SqlDataReader dr1 = commOrder.ExecuteReader();
                        while (dr1.Read())
                        {
                            System.Web.UI.LiteralControl lit = new System.Web.UI.LiteralControl();
                            lit.Text = string.Format("Product: {0} Total: {1}<br />", System.Web.HttpUtility.HtmlEncode(dr1["ProductName"]), dr1["Total"]);
                            form1.Controls.Add(lit);
                        }
                        // Without multiple active result sets, a connection allows only one open
                        // reader, so dr1 must be closed here before cmd1 executes.
                        dr1.Close();

                        ////SQL注入漏洞
                        String Fname = "Nancy' OR '1'='1";

                        // The value travels only through @FirstName, so its quotes are
                        // compared literally, and only a FirstName equal to the whole string
                        // matches.
                        SqlCommand cmd1 = new SqlCommand("SELECT * FROM [Employees] WHERE FirstName=@FirstName", conn);
                        cmd1.Parameters.AddWithValue("@FirstName", Fname);
                        cmd1.Transaction = trans;
                        SqlDataReader dr2 = cmd1.ExecuteReader();
                        while (dr2.Read())
                        {
                            // Trace.Write output appears only when page tracing is enabled, so
                            // these rows are not part of the rendered page.
                            Trace.Write(string.Format("Employee: {0} {1}", dr2["FirstName"], dr2["LastName"]));
                        }
                        dr2.Close();

                        // Committing here ends the transaction; if an exception skips this line,
                        // disposing the connection at the end of its using block rolls the pending
                        // transaction back.
                        trans.Commit();
                        conn.Close();
                    }
                }
            }
        }
    }
}

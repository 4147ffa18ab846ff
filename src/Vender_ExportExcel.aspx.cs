/*
 * Web Forms page that streams planning rows for one file number as an Excel download. Page_Load
 * first checks session values and sends other users to Default.aspx. It then picks one of three
 * SQL queries by the session value event_f, fills a DataTable with ADO.NET, turns it into a
 * one-sheet workbook with ClosedXML and writes the bytes as the response. The DC request value is
 * both the query filter and part of the download file name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using ClosedXML.Excel;
using System.Web;

namespace edicenter
{

    public partial class Vender_ExportExcel : System.Web.UI.Page
    {
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        string strConnString = null;
        string strSQL = null;
        string counts = null;
        private Function obj_new = new Function();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Access check: USNAME must be in the session, LEVELS must be "0" and TYPES must be
            // "P". A missing session key makes ToString throw, so the catch also redirects.
            try
            {
                string test1 = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "0")
                {
                    if (Session["TYPES"].ToString() == "P")
                    {
                        // ok
                    }
                    else
                    {
                        Response.Redirect("Default.aspx");
                    }
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }
            Response.Write("1");
            // DC is read from the query string or form and used as the file number for the filter
            // and the file name.
            string RequestDC = Request["DC"];
            string txtIDX = RequestDC;
            strConnString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(obj_new.str_con()))
            {
                string query = "";
                // The F1 branch reads forecast rows from tb_planing_plan; the other two read
                // tb_planing_status, and only the last adds the vendor firm time, date and
                // quantity columns.
                if (Session["event_f"] == "F1")
                {
                    // Grouping by every selected column collapses exact duplicate rows, and
                    // ordering by item, sequence and date sets the row order in the sheet.
                    query = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,"
                        + "Description,Date,Qty,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE indexes = @indexes "
                        + "GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,"
                        + "Description,Date,Qty,Unit,MRPControl,MRPName ORDER BY Item,Sequence,Date";
                }
                else if (Session["event_f"] == "F2")
                {
                    query = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,"
                        + "MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,"
                        + "MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE indexes_ = @indexes "
                        + "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,"
                        + "MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ "
                        + "ORDER BY Item_,Sequence_,MRP_Firm_Date_";
                }
                else
                {
                    query = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,"
                        + "MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,"
                        + "Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE indexes_ = @indexes "
                        + "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,"
                        + "MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,"
                        + "Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ "
                        + "ORDER BY Item_,Sequence_,MRP_Firm_Date_";
                }
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query))
                {
                    // When DC is absent the parameter gets DBNull.Value, because AddWithValue does
                    // not accept a plain null as a value.
                    cmd.Parameters.AddWithValue("@indexes", (object)txtIDX ?? DBNull.Value);
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            // Fill opens and closes the connection itself, so con is never opened
                            // explicitly.
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // The whole DataTable becomes one worksheet named Sheet1, with the
                                // column names and aliases such as FileNo as headers.
                                wb.Worksheets.Add(dt, "Sheet1");

                                // Clearing the response drops any output already buffered, so only
                                // the workbook bytes are sent.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The file name prefix follows the same event_f branches as the
                                // query; for example DC 123 in the F1 branch gives
                                // SAS_Plan_Forecast_123.xlsx.
                                if (Session["event_f"] == "F1")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Forecast_" + txtIDX + ".xlsx");
                                else if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Firm_" + txtIDX + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Vender_Firm_" + txtIDX + ".xlsx");
                                // The workbook is saved to memory first and then copied in one
                                // piece to the output stream.
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // End stops the page here, so no page markup is added after
                                    // the file.
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

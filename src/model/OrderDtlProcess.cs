/*
 * Deletes and inserts ProdDtl detail rows on an open ODBC connection supplied by the caller, which
 * keeps ownership of it. Each method returns null on success or a fixed message on any exception.
 * It disposes its command in finally and leaves the connection open. ODBC binds "?" markers by
 * position, so the order of Parameters.Add calls must match the order of the markers; the "@"
 * names are labels only.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace FrimsLib.model
{
    class OrderDtlProcess
    {
        /// <summary>
        /// Removes every detail row for the given order id, so a later InsertPro can rebuild the
        /// set.
        /// </summary>
        public string DeletePro(OdbcConnection conn, long ordId)
        {
            string ret = null;
            OdbcCommand myCommand = null;
            try
            {
                DateTime svcTime = System.DateTime.Now;
                string intDate = svcTime.ToString("yyyyMMdd");
                string intTime = svcTime.ToString("HHmmss");

                string deleteSql = "DELETE Brims.dbo.ProdDtl WHERE OD_ID=?";
                myCommand = new OdbcCommand(deleteSql, conn);
                myCommand.Parameters.Add("@OD_ID", OdbcType.BigInt).Value = ordId;
                myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The exception's details are dropped; the caller sees only this message.
                ret = "Error for deleting Order Pcs Detail data.";
            }
            finally
            {
                if (myCommand != null)
                    myCommand.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Inserts one detail row for ordId. The numeric text fields are converted by DataConvert
        /// before binding.
        /// </summary>
        public string InsertPro(OdbcConnection conn, ProdDtObject obj, long ordId)
        {
            string ret = null;
            OdbcCommand myCommand = null;
            try
            {
                DateTime svcTime = System.DateTime.Now;
                string intDate = svcTime.ToString("yyyyMMdd");
                string intTime = svcTime.ToString("HHmmss");

                myCommand = new OdbcCommand("INSERT INTO Brims.dbo.ProdDtl (OD_ID,OR_Pcs,OR_Wgt,OR_Plt,OR_Cube,OR_Description,OR_Destination) VALUES (?, ?, ?, ?, ?, ?, ?)", conn);
                myCommand.Parameters.Add("@OD_ID", OdbcType.BigInt).Value = ordId;
                myCommand.Parameters.Add("@OR_Pcs", OdbcType.Int).Value = DataConvert.GetInt(obj.OR_Pcs);
                myCommand.Parameters.Add("@OR_Wgt", OdbcType.Double).Value = DataConvert.GetDouble(obj.OR_Wgt);
                myCommand.Parameters.Add("@OR_Plt", OdbcType.Int).Value = DataConvert.GetInt(obj.OR_Plt);
                myCommand.Parameters.Add("@OR_Cube", OdbcType.Double).Value = DataConvert.GetDouble(obj.OR_Cube);
                // NChar with size 50 binds the text as a fixed 50-character Unicode parameter.
                myCommand.Parameters.Add("@OR_Description", OdbcType.NChar,50).Value = obj.OR_Description;
                myCommand.Parameters.Add("@OR_Destination", OdbcType.NChar,50).Value = obj.OR_Destination;
                // ExecuteScalar returns the first column of the first row, or null. The value is
                // discarded here, so it only runs the insert.
                myCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                ret = "Error for saving Order Pcs Detail data.";
            }
            finally
            {
                if (myCommand != null)
                    myCommand.Dispose();
            }
            return ret;
        }

    }
}

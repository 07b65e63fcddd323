/*
 * Serves order lookups for a customer identified by a token. Each token-taking entry point calls
 * TokenProcess.CheckToken, which also yields the customer id. It then builds SQL text limited to
 * that customer and the given department, runs it through DbProcess.GetData on the "brims"
 * connection, and turns each returned row into a JSON string in Result.data. The GetList overloads
 * search OrderDetail by order number, or by an order-time window narrowed further by status and
 * sub-status; the ByOrderId methods fetch product lines, a stored picture file, submitted values
 * or extra services for one order id. OrderObject is the row shape serialized for order lists.
 */
namespace FrimsLib.model
{
    using System;
    using System.Data;
    using System.Text;
    /// <summary>
    /// Holds no fields; every method creates its own TokenProcess or DbProcess, so calls share no
    /// state and need no particular order.
    /// </summary>
    internal class OrderListProcess
    {
        /// <summary>
        /// Looks up orders by exact order number. The token check must come first because it
        /// supplies custId, which restricts the query to that customer's departments.
        /// </summary>
        public Result GetList(string token, string deptId, string order)
        {
            Result r = new Result();

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            // CheckToken fills custId through the out parameter. Only status "OK" lets the lookup
            // go on; any other status ends the call and returns CheckToken's own Result as it is.
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetOrderSql(custId, deptId, order);
                
            //依條件查詢Order資料
            r = GetOrders(sql);

            return r;
        }

        /// <summary>
        /// Lists orders placed within an inclusive time window. Both bounds are parsed before the
        /// token is checked, so a malformed date is reported as an error even when the token is
        /// also invalid.
        /// </summary>
        public Result GetList(string token, string deptId, string start, string end)
        {
            Result r = new Result();
            DateTime stTime;
            DateTime endTime;

            // TryParse follows the current culture's date rules. A value with no time part parses
            // as midnight, so an end bound given as a bare day keeps only that day's orders
            // stamped exactly at midnight, because the query compares with <=.
            bool st = DateTime.TryParse(start, out stTime);
            if (!st)
            {
                r.status = "Error";
                r.data.Add("The Start is not correct date format data.");

                return r;
            }

            // End is only parsed once start has succeeded, so when both are malformed only the
            // start error is reported.
            bool et = DateTime.TryParse(end, out endTime);
            if (!et)
            {
                r.status = "Error";
                r.data.Add("The End is not correct date format data.");

                return r;
            }

            // Both bounds are rewritten in the fixed yyyy-MM-dd HH:mm:ss layout before they reach
            // the SQL, so the query text no longer depends on how the caller wrote the date;
            // fractional seconds are dropped here.
            string st1 = stTime.ToString("yyyy-MM-dd HH:mm:ss");
            string e1 = endTime.ToString("yyyy-MM-dd HH:mm:ss");

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetOrderSql(custId, deptId, st1, e1);

            //依條件查詢Order資料
            r = GetOrders(sql);

            return r;
        }

        /// <summary>
        /// Same window search as the four-argument overload, with OD_Status also required to equal
        /// status exactly. Status itself is not validated; a null status ends up as a match on the
        /// empty string in the SQL.
        /// </summary>
        public Result GetList(string token, string deptId, string start, string end, string status)
        {
            Result r = new Result();
            DateTime stTime;
            DateTime endTime;

            bool st = DateTime.TryParse(start, out stTime);
            if (!st)
            {
                r.status = "Error";
                r.data.Add("The Start is not correct date format data.");

                return r;
            }

            bool et = DateTime.TryParse(end, out endTime);
            if (!et)
            {
                r.status = "Error";
                r.data.Add("The End is not correct date format data.");

                return r;
            }

            string st1 = stTime.ToString("yyyy-MM-dd HH:mm:ss");
            string e1 = endTime.ToString("yyyy-MM-dd HH:mm:ss");

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetOrderSql(custId, deptId, st1, e1, status);

            //依條件查詢Order資料
            r = GetOrders(sql);

            return r;
        }

        /// <summary>
        /// Adds an exact OD_SubStatus match on top of the status filter. The steps run in the same
        /// order as the shorter overloads: date checks, then the token, then the query.
        /// </summary>
        public Result GetList(string token, string deptId, string start, string end,
            string status, string substatus)
        {
            Result r = new Result();
            DateTime stTime;
            DateTime endTime;

            bool st = DateTime.TryParse(start, out stTime);
            if (!st)
            {
                r.status = "Error";
                r.data.Add("The Start is not correct date format data.");

                return r;
            }

            bool et = DateTime.TryParse(end, out endTime);
            if (!et)
            {
                r.status = "Error";
                r.data.Add("The End is not correct date format data.");

                return r;
            }

            string st1 = stTime.ToString("yyyy-MM-dd HH:mm:ss");
            string e1 = endTime.ToString("yyyy-MM-dd HH:mm:ss");

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetOrderSql(custId, deptId, st1, e1, status, substatus);

            //依條件查詢Order資料
            r = GetOrders(sql);

            return r;
        }

        /// <summary>
        /// Runs ready-made SQL text and maps each row to an OrderObject serialized as JSON, one
        /// string per row, in the order the database returns the rows. No token is checked here, so
        /// any restriction to a customer must already be in the SQL, as GetOrderSql puts it there.
        /// </summary>
        public Result GetOrders(string sql)
        {
            Result r = new Result();

            //依條件查詢Order資料
            string result = null;
            DataTable dt;
            DbProcess db = new DbProcess();
            // Constant.Conn("brims") picks the connection. GetData signals failure by returning a
            // non-null string; dt is an out parameter, so it is always assigned when GetData
            // returns.
            result = db.GetData(Constant.Conn("brims"), sql, out dt);
            
            // The text GetData returns is not passed on; the caller sees only a fixed error
            // message.
            if (result != null)
            {
                r.status = "Error";
                r.data.Add("Database operation error for getting order");

                return r;
            }


            // A null table and a table with zero rows are handled alike: status "EMPTY" with one
            // explanatory entry. On success, status keeps whatever value the new Result starts
            // with.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    OrderObject ordObj = GetObject(dr);
                    // Each order is serialized separately, so data holds one JSON object per entry
                    // rather than a single JSON array.
                    string jsonOrdObj = Json.Serialize<OrderObject>(ordObj);
                    r.data.Add(jsonOrdObj);
                }
            }
            else
            {
                r.status = "EMPTY";
                r.data.Add("No data matching the selected condition");
            }

            return r;

        }

        /// <summary>
        /// Doubles every single quote so a value stays inside the quoted SQL literal it is spliced
        /// into; for example, ab'c becomes ab''c. A null passes through unchanged, and
        /// StringBuilder.Append adds nothing for a null string, so a null filter turns into a
        /// comparison with ''.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the single-order query. The WHERE tests on B make the LEFT JOIN to Department act
        /// like an inner join, so an order whose OD_DepartId has no Department row cannot match. If
        /// OrderOthers or OrderGetTime hold several rows for one OD_ID, the order comes back once
        /// per combination.
        /// </summary>
        private string GetOrderSql(string custId, string deptId, string order)
        {
            StringBuilder sb = new StringBuilder(11);
            sb.Append("SELECT * FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderOthers AS D ON A.OD_ID = D.OD_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderGetTime AS E ON A.OD_ID = E.OD_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_OrderNo='");
            sb.Append(SqlEscape(order));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// Window query. OD_OrderTime is compared with the start and end strings produced by
        /// GetList, and both ends are inclusive.
        /// </summary>
        private string GetOrderSql(string custId, string deptId, string start, string end)
        {
            StringBuilder sb = new StringBuilder(13);
            sb.Append("SELECT * FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderOthers AS D ON A.OD_ID = D.OD_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderGetTime AS E ON A.OD_ID = E.OD_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_OrderTime>='");
            sb.Append(SqlEscape(start));
            sb.Append("' AND A.OD_OrderTime<='");
            sb.Append(SqlEscape(end));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// Same as the window query, with an exact OD_Status match appended.
        /// </summary>
        private string GetOrderSql(string custId, string deptId, string start, string end, string status)
        {
            StringBuilder sb = new StringBuilder(15);
            sb.Append("SELECT * FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderOthers AS D ON A.OD_ID = D.OD_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderGetTime AS E ON A.OD_ID = E.OD_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_OrderTime>='");
            sb.Append(SqlEscape(start));
            sb.Append("' AND A.OD_OrderTime<='");
            sb.Append(SqlEscape(end));
            sb.Append("' AND A.OD_Status='");
            sb.Append(SqlEscape(status));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// Extends the status query with an exact OD_SubStatus match. Each extra filter is one more
        /// quoted, escaped literal joined with AND.
        /// </summary>
        private string GetOrderSql(string custId, string deptId, string start, string end, 
            string status, string substatus)
        {
            StringBuilder sb = new StringBuilder(17);
            sb.Append("SELECT * FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderOthers AS D ON A.OD_ID = D.OD_ID ");
            sb.Append("LEFT JOIN Brims.dbo.OrderGetTime AS E ON A.OD_ID = E.OD_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_OrderTime>='");
            sb.Append(SqlEscape(start));
            sb.Append("' AND A.OD_OrderTime<='");
            sb.Append(SqlEscape(end));
            sb.Append("' AND A.OD_Status='");
            sb.Append(SqlEscape(status));
            sb.Append("' AND A.OD_SubStatus='");
            sb.Append(SqlEscape(substatus));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// Copies the named columns of one row into an OrderObject. ToString turns a database NULL
        /// (DBNull) into an empty string, and TrimEnd strips trailing padding such as that of
        /// fixed-width char columns. A column missing from the row makes the indexer throw, and
        /// nothing here catches it. Date and number columns arrive as their default ToString text
        /// for the current culture, not in the yyyy-MM-dd HH:mm:ss layout. OD_Pic_*, OD_Stop_Lat,
        /// OD_Stop_Lon and ProdDtObjects are not read, so they keep their constructor values.
        /// </summary>
        private OrderObject GetObject(DataRow dr)
        {
            OrderObject ordObj = new OrderObject();

            ordObj.OD_ID = dr["OD_ID"].ToString().TrimEnd();
            ordObj.OD_DepartId = dr["OD_DepartId"].ToString().TrimEnd();
            ordObj.OD_OrderNo = dr["OD_OrderNo"].ToString().TrimEnd();
            ordObj.OD_SeqId = dr["OD_SeqId"].ToString().TrimEnd();
            ordObj.OD_DriverNo = dr["OD_DriverNo"].ToString().TrimEnd();
            ordObj.OD_UnitId = dr["OD_UnitId"].ToString().TrimEnd();
            ordObj.OD_Trailer = dr["OD_Trailer"].ToString().TrimEnd();
            ordObj.OD_Stop = dr["OD_Stop"].ToString().TrimEnd();
            ordObj.OD_Type = dr["OD_Type"].ToString().TrimEnd();
            ordObj.OD_Status = dr["OD_Status"].ToString().TrimEnd();
            ordObj.OD_SubStatus = dr["OD_SubStatus"].ToString().TrimEnd();
            ordObj.OD_Billto = dr["OD_Billto"].ToString().TrimEnd();
            ordObj.OD_Company = dr["OD_Company"].ToString().TrimEnd();
            ordObj.OD_Address1 = dr["OD_Address1"].ToString().TrimEnd();
            ordObj.OD_Address2 = dr["OD_Address2"].ToString().TrimEnd();
            ordObj.OD_City = dr["OD_City"].ToString().TrimEnd();
            ordObj.OD_Prov = dr["OD_Prov"].ToString().TrimEnd();
            ordObj.OD_Country = dr["OD_Country"].ToString().TrimEnd();
            ordObj.OD_Postal = dr["OD_Postal"].ToString().TrimEnd();
            ordObj.OD_Phone = dr["OD_Phone"].ToString().TrimEnd();
            ordObj.OD_Contact = dr["OD_Contact"].ToString().TrimEnd();
            ordObj.OD_OrderTime = dr["OD_OrderTime"].ToString().TrimEnd();
            ordObj.OD_Appt = dr["OD_Appt"].ToString().TrimEnd();
            ordObj.OD_UpdateTime = dr["OD_UpdateTime"].ToString().TrimEnd();
            ordObj.OD_SendTime = dr["OD_SendTime"].ToString().TrimEnd();
            ordObj.OD_Stop_Note = dr["OD_Stop_Note"].ToString().TrimEnd();
            ordObj.OD_Ready_At = dr["OD_Ready_At"].ToString().TrimEnd();
            ordObj.OD_Arrived = dr["OD_Arrived"].ToString().TrimEnd();
            ordObj.OD_Comp_Date = dr["OD_Comp_Date"].ToString().TrimEnd();
            ordObj.OD_Departed = dr["OD_Departed"].ToString().TrimEnd();
            ordObj.OD_TPcs = dr["OD_TPcs"].ToString().TrimEnd();
            ordObj.OD_TWgt = dr["OD_TWgt"].ToString().TrimEnd();
            ordObj.OD_TPlt = dr["OD_TPlt"].ToString().TrimEnd();
            ordObj.OD_TCube = dr["OD_TCube"].ToString().TrimEnd();
            ordObj.OD_CustRef = dr["OD_CustRef"].ToString().TrimEnd();
            ordObj.OD_Totalmiles = dr["OD_Totalmiles"].ToString().TrimEnd();
            ordObj.OD_Emptymiles = dr["OD_Emptymiles"].ToString().TrimEnd();
            ordObj.OD_Message1 = dr["OD_Message1"].ToString().TrimEnd();
            ordObj.OD_Message2 = dr["OD_Message2"].ToString().TrimEnd();
            ordObj.OD_Message3 = dr["OD_Message3"].ToString().TrimEnd();
            ordObj.OD_Resource = dr["OD_Resource"].ToString().TrimEnd();
            ordObj.OD_Get_Time = dr["OD_Get_Time"].ToString().TrimEnd();
            ordObj.OD_Read_Time = dr["OD_Read_Time"].ToString().TrimEnd();
            
            return ordObj;
        }


        /// <summary>
        /// Returns the product lines of one order id. The token supplies custId, and the SQL reads
        /// only ProdDtl rows whose order passes the customer and department check.
        /// </summary>
        public Result OrderDetailByOrderId(string token, string dept, string ordid)
        {
            Result r = new Result();

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetDetailByOrderIdSql(custId, dept, ordid);

            //依條件查詢Order資料
            r = GetDetail(sql);

            return r;
        }

        /// <summary>
        /// Uses the same error and empty handling as GetOrders, but maps each row to a
        /// ProdDtObject.
        /// </summary>
        public Result GetDetail(string sql)
        {
            Result r = new Result();

            //依條件查詢Order資料
            string result = null;
            DataTable dt;
            DbProcess db = new DbProcess();
            result = db.GetData(Constant.Conn("brims"), sql, out dt);

            if (result != null)
            {
                r.status = "Error";
                r.data.Add("Database operation error for getting order");

                return r;
            }


            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ProdDtObject pdObj = GetProdDtObject(dr);
                    string jsonPdObj = Json.Serialize<ProdDtObject>(pdObj);
                    r.data.Add(jsonPdObj);
                }
            }
            else
            {
                r.status = "EMPTY";
                r.data.Add("No data matching the selected condition");
            }

            return r;
        }


        /// <summary>
        /// Returns the stored image of one order as a base64 string. The query yields the order's
        /// two picture path columns, and GetPicture reads the file found at one of those paths.
        /// </summary>
        public Result OrderPictureByOrderId(string token, string dept, string ordid)
        {
            Result r = new Result();

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetPictureByOrderIdSql(custId, dept, ordid);

            //依條件查詢Order資料
            r = GetPicture(sql); 
            return r;
        }

        /// <summary>
        /// Walks the path rows and stops at the first file that reads successfully, returning a
        /// fresh Result that holds only that image. Failed reads add "Image File Error" entries to
        /// r and the search moves on, first to the row's second path and then to the next row.
        /// </summary>
        public Result GetPicture(string sql)
        {
            Result r = new Result();

            //依條件查詢Order資料
            string result = null;
            DataTable dt;
            DbProcess db = new DbProcess();
            result = db.GetData(Constant.Conn("brims"), sql, out dt);

            if (result != null)
            {
                r.status = "Error";
                r.data.Add("Database operation error for getting order");

                return r;
            }


            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string dir1 = dr["OD_Pic_Dir1"].ToString().TrimEnd();
                    string dir2 = dr["OD_Pic_Dir2"].ToString().TrimEnd();
                    // OD_Pic_Dir2 is only examined inside this test, so a row whose first path is
                    // empty is skipped even if its second path is set.
                    if (!string.IsNullOrEmpty(dir1))
                    {
                        // A first path that names no existing file falls through to the second
                        // path without adding an error.
                        if (System.IO.File.Exists(dir1))
                        {
                            try
                            {
                                // The whole file is read into memory and encoded. Base64 turns
                                // every 3 bytes into 4 characters, so a 300 KB image gives a
                                // string of about 400 K characters.
                                byte[] byteImg = System.IO.File.ReadAllBytes(dir1);
                                string strImgBase = Convert.ToBase64String(byteImg);
                                // A fresh Result replaces r, so errors from earlier rows or from a
                                // failed first read are dropped and data holds only the image.
                                r = new Result();
                                r.data.Add(strImgBase);

                                return r;
                            }
                            catch (Exception)
                            {
                                // After a failed read of the first file, OD_Pic_Dir2 is still
                                // tried. A successful second read returns the image alone, with
                                // status OK.
                                r.status = "Error";
                                r.data.Add("Image File Error");
                            }
                        }

                        // File.Exists returns false for an empty or null path, so an empty
                        // OD_Pic_Dir2 simply ends this row.
                        if (System.IO.File.Exists(dir2))
                        {
                            try
                            {
                                byte[] byteImg = System.IO.File.ReadAllBytes(dir2);
                                string strImgBase = Convert.ToBase64String(byteImg);
                                r = new Result();
                                r.data.Add(strImgBase);

                                return r;
                            }
                            catch (Exception)
                            {
                                // When both reads of a row fail, data holds two "Image File Error"
                                // entries and the loop moves on to the next row.
                                r.status = "Error";
                                r.data.Add("Image File Error");
                            }
                        }
                    }
                }
            }
            else
            {
                r.status = "EMPTY";
                r.data.Add("No data matching the selected condition");
            }

            // When rows exist but no image was read, this returns the Result created at the start.
            // It has status "Error" with one entry per failed read, or, if no file existed, it is
            // an untouched new Result with nothing in data.
            return r;
        }

        /// <summary>
        /// Returns the submitted values recorded for one order id, joined with their item
        /// definitions.
        /// </summary>
        public Result OrderSubmitDataByOrderId(string token, string dept, string ordid)
        {
            Result r = new Result();

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetSubmitDataByOrderIdSql(custId, dept, ordid);

            //依條件查詢Order資料
            r = GetSubmitData(sql);

            return r;
        }

        /// <summary>
        /// Uses the same error and empty handling as GetOrders, but maps each row to an
        /// OrderSubmitDataObject.
        /// </summary>
        public Result GetSubmitData(string sql)
        {
            Result r = new Result();

            //依條件查詢Order資料
            string result = null;
            DataTable dt;
            DbProcess db = new DbProcess();
            result = db.GetData(Constant.Conn("brims"), sql, out dt);

            if (result != null)
            {
                r.status = "Error";
                r.data.Add("Database operation error for getting order");

                return r;
            }


            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    OrderSubmitDataObject osdObj = GetSubmitDataObject(dr);
                    string jsonOsdObj = Json.Serialize<OrderSubmitDataObject>(osdObj);
                    r.data.Add(jsonOsdObj);
                }
            }
            else
            {
                r.status = "EMPTY";
                r.data.Add("No data matching the selected condition");
            }

            return r;
        }

        /// <summary>
        /// Returns the extra-service records of one order id, joined with their item definitions,
        /// after the same token step as the other lookups.
        /// </summary>
        public Result OrderExtraServicesByOrderId(string token, string dept, string ordid)
        {
            Result r = new Result();

            string custId = null;
            FrimsLib.safe.TokenProcess tp = new safe.TokenProcess();
            r = tp.CheckToken(token, out custId);
            if (r.status != "OK")
            {
                return r;
            }

            //組查詢Order條件
            string sql = GetExtraServicesByOrderIdSql(custId, dept, ordid);

            //依條件查詢Order資料
            r = GetExtraServices(sql);

            return r;
        }

        /// <summary>
        /// Uses the same error and empty handling as GetOrders, but maps each row to an
        /// ExtraServicesObject.
        /// </summary>
        public Result GetExtraServices(string sql)
        {
            Result r = new Result();

            //依條件查詢Order資料
            string result = null;
            DataTable dt;
            DbProcess db = new DbProcess();
            result = db.GetData(Constant.Conn("brims"), sql, out dt);

            if (result != null)
            {
                r.status = "Error";
                r.data.Add("Database operation error for getting order");

                return r;
            }


            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ExtraServicesObject esObj = GetExtraServicesObject(dr);
                    string jsonEsObj = Json.Serialize<ExtraServicesObject>(esObj);
                    r.data.Add(jsonEsObj);
                }
            }
            else
            {
                r.status = "EMPTY";
                r.data.Add("No data matching the selected condition");
            }

            return r;
        }

        /// <summary>
        /// Maps a ProdDtl row. Quantities such as OR_Pcs and OR_Wgt stay text, converted with
        /// ToString and trimmed like every other field.
        /// </summary>
        private ProdDtObject GetProdDtObject(DataRow dr)
        {
            ProdDtObject pdo = new ProdDtObject();

            pdo.ORTPID = dr["ORTPID"].ToString().TrimEnd();
            pdo.OD_ID = dr["OD_ID"].ToString().TrimEnd();
            pdo.OR_Pcs = dr["OR_Pcs"].ToString().TrimEnd();
            pdo.OR_Wgt = dr["OR_Wgt"].ToString().TrimEnd();
            pdo.OR_Plt = dr["OR_Plt"].ToString().TrimEnd();
            pdo.OR_Cube = dr["OR_Cube"].ToString().TrimEnd();
            pdo.OR_Description = dr["OR_Description"].ToString().TrimEnd();
            pdo.OR_Destination = dr["OR_Destination"].ToString().TrimEnd();

            return pdo;
        }

        /// <summary>
        /// Reads columns from both OrderSubmitData and the joined OrderSubmitItem. Each name,
        /// including OSD_UpateTime, must match the database spelling exactly, or the indexer
        /// throws.
        /// </summary>
        private OrderSubmitDataObject GetSubmitDataObject(DataRow dr)
        {
            OrderSubmitDataObject osdo = new OrderSubmitDataObject();

            osdo.RecID = dr["RecID"].ToString().TrimEnd();
            osdo.OSI_ID = dr["OSI_ID"].ToString().TrimEnd();
            osdo.OD_ID = dr["OD_ID"].ToString().TrimEnd();
            osdo.OSD_Value = dr["OSD_Value"].ToString().TrimEnd();
            osdo.OSD_UpateTime = dr["OSD_UpateTime"].ToString().TrimEnd();
            osdo.Dept_ID = dr["Dept_ID"].ToString().TrimEnd();
            osdo.OSI_Tag = dr["OSI_Tag"].ToString().TrimEnd();
            osdo.OSI_DisplayName = dr["OSI_DisplayName"].ToString().TrimEnd();
            osdo.OSI_OrderType = dr["OSI_OrderType"].ToString().TrimEnd();

            return osdo;
        }

        /// <summary>
        /// OESD_* columns come from the data table and OESI_* columns from the item table. Because
        /// of the LEFT JOIN, a data row with no matching item gives empty strings for the OESI_*
        /// fields.
        /// </summary>
        private ExtraServicesObject GetExtraServicesObject(DataRow dr)
        {
            ExtraServicesObject esdo = new ExtraServicesObject();

            esdo.OESD_ID = dr["OESD_ID"].ToString().TrimEnd();
            esdo.OD_ID = dr["OD_ID"].ToString().TrimEnd();
            esdo.OESD_Data = dr["OESD_Data"].ToString().TrimEnd();
            esdo.OESD_Date = dr["OESD_Date"].ToString().TrimEnd();
            esdo.OESD_Update_As = dr["OESD_Update_As"].ToString().TrimEnd();
            esdo.OESD_Update_Dt = dr["OESD_Update_Dt"].ToString().TrimEnd();
            esdo.OESI_ID = dr["OESI_ID"].ToString().TrimEnd();

            esdo.OESI_Name = dr["OESI_Name"].ToString().TrimEnd();
            esdo.OESI_Type = dr["OESI_Type"].ToString().TrimEnd();
            esdo.OESI_AddDay = dr["OESI_AddDay"].ToString().TrimEnd();
            esdo.OESI_Note = dr["OESI_Note"].ToString().TrimEnd();
            
            return esdo;
        }


        /// <summary>
        /// The outer SELECT compares OD_ID with a scalar subquery that applies the customer and
        /// department check. If the subquery finds no row, the comparison is with NULL, nothing
        /// matches, and the caller gets EMPTY. SQL Server rejects a scalar subquery that returns
        /// more than one row.
        /// </summary>
        private string GetDetailByOrderIdSql(string custId, string deptId, string ordid)
        {
            StringBuilder sb = new StringBuilder(11);
            sb.Append("SELECT * FROM Brims.dbo.ProdDtl WHERE OD_ID = ");
            sb.Append("(SELECT A.OD_ID FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_ID='");
            sb.Append(SqlEscape(ordid));
            sb.Append("')");

            string sql = sb.ToString();

            return sql;
        }


        /// <summary>
        /// Selects only the two picture path columns, under the same customer and department check
        /// that limits which order ids can be read.
        /// </summary>
        private string GetPictureByOrderIdSql(string custId, string deptId, string ordid)
        {
            StringBuilder sb = new StringBuilder(11);
            sb.Append("SELECT OD_Pic_Dir1, OD_Pic_Dir2 FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_ID='");
            sb.Append(SqlEscape(ordid));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// Alias C names OrderSubmitData in the outer query and Customer inside the parenthesised
        /// subquery, where the inner alias hides the outer one. The final D.Dept_ID test keeps only
        /// submit items defined for the requested department. Because that test sits in the WHERE
        /// clause, it also drops submit rows whose OSI_ID has no item.
        /// </summary>
        private string GetSubmitDataByOrderIdSql(string custId, string deptId, string ordid)
        {
            StringBuilder sb = new StringBuilder(15);
            sb.Append("SELECT * FROM Brims.dbo.OrderSubmitData AS C ");
            sb.Append("LEFT JOIN Brims.dbo.OrderSubmitItem AS D ON C.OSI_ID=D.OSI_ID ");
            sb.Append("WHERE C.OD_ID=(SELECT A.OD_ID FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_ID='");
            sb.Append(SqlEscape(ordid));
            sb.Append("') AND D.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }

        /// <summary>
        /// As in the submit-data query, C means Customer inside the subquery but
        /// OrdExtraServicesData outside. The trailing C.Cust_ID test therefore filters the service
        /// data rows by the token's customer, on top of the order ownership check in the subquery.
        /// </summary>
        private string GetExtraServicesByOrderIdSql(string custId, string deptId, string ordid)
        {
            StringBuilder sb = new StringBuilder(15);
            sb.Append("SELECT * FROM Brims.dbo.OrdExtraServicesData AS C ");
            sb.Append("LEFT JOIN Brims.dbo.OrdExtraServicesItem AS D ON D.OESI_ID=C.OESI_ID ");
            sb.Append("WHERE C.OD_ID=(SELECT A.OD_ID FROM Brims.dbo.OrderDetail AS A ");
            sb.Append("LEFT JOIN Brims.dbo.Department AS B ON A.OD_DepartId=B.Dept_ID ");
            sb.Append("LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID ");
            sb.Append("WHERE B.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("' AND B.Dept_ID='");
            sb.Append(SqlEscape(deptId));
            sb.Append("' AND A.OD_ID='");
            sb.Append(SqlEscape(ordid));
            sb.Append("') AND C.Cust_ID='");
            sb.Append(SqlEscape(custId));
            sb.Append("'");

            string sql = sb.ToString();

            return sql;
        }
    }


    /// <summary>
    /// Flat carrier for one order row. GetOrders fills one per row and serializes it with
    /// Json.Serialize.
    /// </summary>
    public class OrderObject
    {
        public string OD_ID { get; set; }
        public string OD_DepartId { get; set; }
        public string OD_OrderNo { get; set; }
        public string OD_SeqId { get; set; }
        public string OD_DriverNo { get; set; }
        public string OD_UnitId { get; set; }
        public string OD_Trailer { get; set; }
        public string OD_Stop { get; set; }
        public string OD_Type { get; set; }
        public string OD_Status { get; set; }
        public string OD_SubStatus { get; set; }
        public string OD_Billto { get; set; }
        public string OD_Company { get; set; }
        public string OD_Address1 { get; set; }
        public string OD_Address2 { get; set; }
        public string OD_City { get; set; }
        public string OD_Prov { get; set; }
        public string OD_Country { get; set; }
        public string OD_Postal { get; set; }
        public string OD_Phone { get; set; }
        public string OD_Contact { get; set; }
        public string OD_OrderTime { get; set; }
        public string OD_Appt { get; set; }
        public string OD_UpdateTime { get; set; }
        public string OD_SendTime { get; set; }
        public string OD_Stop_Note { get; set; }
        public string OD_Ready_At { get; set; }
        public string OD_Arrived { get; set; }
        public string OD_Comp_Date { get; set; }
        public string OD_Departed { get; set; }
        public string OD_Pic_model { get; set; }
        public string OD_Pic_dir1 { get; set; }
        public string OD_Pic_dir2 { get; set; }
        public string OD_Pic_id1 { get; set; }
        public string OD_Pic_id2 { get; set; }
        public string OD_TPcs { get; set; }
        public string OD_TWgt { get; set; }
        public string OD_TPlt { get; set; }
        public string OD_TCube { get; set; }
        public string OD_CustRef { get; set; }
        public string OD_Totalmiles { get; set; }
        public string OD_Emptymiles { get; set; }
        public string OD_Message1 { get; set; }
        public string OD_Message2 { get; set; }
        public string OD_Message3 { get; set; }
        /// <summary>
        /// The only numeric members. They stay 0.0 on objects built by GetObject, which never reads
        /// them.
        /// </summary>
        public double OD_Stop_Lat { get; set; }
        public double OD_Stop_Lon { get; set; }
        public string OD_Resource { get; set; }
        public string OD_Get_Time { get; set; }
        public string OD_Read_Time { get; set; }
        /// <summary>
        /// GetObject does not set this list, so it stays null on the objects it returns.
        /// </summary>
        public System.Collections.Generic.List<ProdDtObject> ProdDtObjects { get; set; }

        /// <summary>
        /// Gives most members a neutral default: "" for text, "0" or "0.0" for counts and codes,
        /// and the earliest DateTime in yyyy-MM-dd HH:mm:ss layout for times. OD_ID, OD_DepartId,
        /// OD_OrderNo, OD_SeqId, OD_DriverNo, OD_UnitId, OD_Get_Time, OD_Read_Time and
        /// ProdDtObjects are not set and start as null.
        /// </summary>
        public OrderObject()
        {
            this.OD_Trailer = "";
            this.OD_Stop = "0";
            this.OD_Type = "0";
            this.OD_Status = "0";
            this.OD_SubStatus = "0";
            this.OD_Billto = "";
            this.OD_Company = "";
            this.OD_Address1 = "";
            this.OD_Address2 = "";
            this.OD_City = "";
            this.OD_Prov = "";
            this.OD_Country = "";
            this.OD_Postal = "";
            this.OD_Phone = "";
            this.OD_Contact = "";
            // All eight time fields get the same formatted DateTime.MinValue text. GetObject later
            // overwrites every one of them with the row's own value.
            DateTime min = DateTime.MinValue;
            this.OD_OrderTime = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Appt = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_UpdateTime = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_SendTime = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Stop_Note = "";
            this.OD_Ready_At = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Arrived = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Comp_Date = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Departed = min.ToString("yyyy-MM-dd HH:mm:ss");
            this.OD_Pic_model = "0";
            this.OD_Pic_dir1 = "";
            this.OD_Pic_dir2 = "";
            this.OD_Pic_id1 = "0";
            this.OD_Pic_id2 = "0";
            this.OD_TPcs = "0";
            this.OD_TWgt = "0.0";
            this.OD_TPlt = "0";
            this.OD_TCube = "0.0";
            this.OD_CustRef = "";
            this.OD_Totalmiles = "0";
            this.OD_Emptymiles = "0";
            this.OD_Message1 = "";
            this.OD_Message2 = "";
            this.OD_Message3 = "";
            this.OD_Stop_Lat = 0.0;
            this.OD_Stop_Lon = 0.0;
            this.OD_Resource = "";
        }
    }
}

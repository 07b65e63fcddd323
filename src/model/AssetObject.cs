/*
 * A plain data holder for one asset record. All of its properties are strings, with no conversion
 * or validation. AssetPro reads several of them straight into SQL text, so any empty or null value
 * reaches the query as an empty quoted literal.
 */
namespace FrimsLib.model
{
    class AssetObject
    {
        public string Asset_ID { get; set; }

        public string Dept_ID { get; set; }
        
        /// <summary>
        /// GetAssetInfoSql and GetAssetInfoByDeptIdSql select only rows whose database column of
        /// this name is 0. This property itself is not read by AssetPro.
        /// </summary>
        public string Asset_Pc_User { get; set; }

        public string Asset_User { get; set; }
        
        public string Asset_Pswd { get; set; }
        
        public string Asset_Pin { get; set; }
        
        public string Asset_Desc { get; set; }
        
        public string Asset_Cost { get; set; }
        
        public string Asset_Phone { get; set; }
        
        public string Asset_Active { get; set; }
        
        /// <summary>
        /// The add statement fills this column from the current UTC clock, not from this property.
        /// </summary>
        public string Asset_ActDate { get; set; }
        
        public string Asset_Term { get; set; }
        
        public string Asset_EntityID { get; set; }
        
        public string Asset_BPAS_Reg { get; set; }
        
        public string Asset_SubmitItem_Update { get; set; }
        
        public string Asset_Member_Update { get; set; }
        
        public string Asset_Order_Update { get; set; }
        
        public string Asset_Msg_Update { get; set; }
        
        public string Asset_BBID { get; set; }
        
        public string Asset_Profile_Update { get; set; }
        
        public string Asset_TroubleShot { get; set; }
        
        public string Asset_Type { get; set; }
        
        public string Asset_AppName { get; set; }
        
        public string Asset_Version { get; set; }
        
        public string Asset_Global { get; set; }
        
        public string Asset_CellService_ID { get; set; }
        
        public string Asset_DeviceOs_ID { get; set; }
    }
}

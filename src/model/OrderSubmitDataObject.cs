/*
 * A public data holder whose nine properties are all strings, with no conversion or validation, so
 * parsing any id or time is left to the code that reads it.
 */
namespace FrimsLib.model
{
    public class OrderSubmitDataObject
    {
        public string RecID { get; set; }
    
        public string OSI_ID { get; set; }
    
        public string OD_ID { get; set; }
    
        public string OSD_Value { get; set; }

        public string OSD_UpateTime { get; set; }

        public string Dept_ID { get; set; }

        public string OSI_Tag { get; set; }

        public string OSI_DisplayName { get; set; }

        public string OSI_OrderType { get; set; }
    }
}

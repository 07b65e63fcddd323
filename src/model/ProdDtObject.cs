/*
 * Holds one detail line as strings. InsertPro converts OR_Pcs and OR_Plt to int and OR_Wgt and
 * OR_Cube to double.
 */
namespace FrimsLib.model
{
    public class ProdDtObject
    {
    
        public string ORTPID { get; set; }
        
        public string OD_ID { get; set; }
        
        public string OR_Pcs { get; set; }
        
        public string OR_Wgt { get; set; }
        
        public string OR_Plt { get; set; }
        
        public string OR_Cube { get; set; }
        
        public string OR_Description { get; set; }
        
        public string OR_Destination { get; set; }
    }
}

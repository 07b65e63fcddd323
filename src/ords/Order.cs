/*
 * Holds one order's id, order reference, address and coordinates; the constructor starts Adr as ""
 * rather than null.
 */
namespace FrimsLib.ords
{
    public class Order
    {
        public Order()
        {
            Adr = "";
        }

        public long ID { set; get; }
        public long Ord { set; get; }               //订单ID
        public string Adr { set; get; }             //订单地址
        public double Lat { set; get; }             //订单纬度
        public double Lon { set; get; }             //订单经度
    }
}

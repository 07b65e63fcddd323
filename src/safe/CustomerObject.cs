/*
 * Plain container for one customer's contact and address fields, all held as strings, internal to
 * its assembly and with no logic.
 */
namespace FrimsLib.safe
{
    class CustomerObject
    {
        public string CustId { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string ProNoLen { get; set; }
    }
}

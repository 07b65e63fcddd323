/*
 * Carries one API registration, parsed from the caller's JSON and mirroring the ApiRegister
 * columns; every field is a string. RegistProcess fills Key, Status and the time fields itself
 * before the row is written.
 */
namespace FrimsLib.safe
{
    public class RegistObject
    {
        // ApiRegister
        public string Id { get; set; }
        public string CustId { get; set; }
        public string User { get; set; }
        public string Pswd { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string ProNoLen { get; set; }
        public string Key { get; set; }
        public string Status { get; set; } // 0 / 1
        public string PublishTime { get; set; }
        /// <summary>
        /// Set to a fixed constant when the row is built, not taken from the caller.
        /// </summary>
        public string EffectiveTime { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
    }
}

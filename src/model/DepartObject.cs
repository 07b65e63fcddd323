/*
 * Holds one department's values as strings; DepartPro reads CustId, DeptName and DeptTimeZone.
 */
namespace FrimsLib.model
{
    class DepartObject
    {
        public string Id { get; set; }

        public string CustId { get; set; }

        public string DeptName { get; set; }

        public string DeptTimeZone { get; set; }
    }
}

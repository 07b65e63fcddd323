/*
 * Carries one asset's identifiers, department, user, phone, active flag, BBID and version as plain
 * strings, with no validation or conversion.
 */
namespace FrimsLib.model
{
    /// <summary>
    /// With no access modifier, the class is internal and visible only inside this assembly.
    /// </summary>
    class AssetInfoObject
    {
        public string Asset_ID
        {
            get;
            set;
        }
        public string Dept_ID
        {
            get;
            set;
        }
        public string Asset_User
        {
            get;
            set;
        }
        public string Asset_Phone
        {
            get;
            set;
        }
        public string Asset_Active
        {
            get;
            set;
        }
        public string Asset_BBID
        {
            get;
            set;
        }
        public string Asset_Version
        {
            get;
            set;
        }
    }
}

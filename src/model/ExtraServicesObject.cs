/*
 * Holds eleven string properties with no logic, grouped by the OESD_ and OESI_ prefixes plus
 * OD_ID. Numbers and dates travel as text, and any parsing is left to the caller.
 */
using FrimsLib.safe;

namespace FrimsLib.model
{
    /// <summary>
    /// Public, with the implicit parameterless constructor; every property is null until it is
    /// assigned.
    /// </summary>
    public class ExtraServicesObject
    {
        public string OESD_ID
        {
            get;
            set;
        }
        public string OD_ID
        {
            get;
            set;
        }
        public string OESD_Data
        {
            get;
            set;
        }
        public string OESD_Date
        {
            get;
            set;
        }
        public string OESD_Update_As
        {
            get;
            set;
        }
        public string OESD_Update_Dt
        {
            get;
            set;
        }
        public string OESI_ID
        {
            get;
            set;
        }
        public string OESI_Name
        {
            get;
            set;
        }
        public string OESI_Type
        {
            get;
            set;
        }
        public string OESI_AddDay
        {
            get;
            set;
        }
        public string OESI_Note
        {
            get;
            set;
        }
    }
}

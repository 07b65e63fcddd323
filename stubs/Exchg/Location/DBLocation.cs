// Stand-in for the maker's Exchg library: the driver's locations, as Brims.dbo.Location rows of the
// asset. str2 is {Loc_Lat, Loc_Long, Loc_DateTime (UTC, yyyy-MM-dd HH:mm:ss), Loc_TimeZone (ms)},
// an array of them for the batch form.
using System;
using System.Collections.Generic;
using Exchg.DB;
using Exchg.Utilties;

namespace Exchg.Location
{
    public class DBLocation
    {
        public string LocationData(string str1, int num, string str2)
        {
            return BatchLocationData(str1, num, "[" + str2 + "]");
        }

        public string BatchLocationData(string str1, int num, string str2)
        {
            return DBUtil.Run(str1, num, id =>
            {
                foreach (Dictionary<string, object> loc in DBUtil.Many(str2))
                    DBUtil.Execute("insert into Brims.dbo.Location (Asset_ID, Loc_Lat, Loc_Long, Loc_DateTime, Loc_TimeZone) values (?, ?, ?, ?, ?)",
                        id, Convert.ToDouble(loc["Loc_Lat"]), Convert.ToDouble(loc["Loc_Long"]), Convert.ToDateTime(loc["Loc_DateTime"]), Convert.ToInt32(loc["Loc_TimeZone"]));
                return Constant.OK;
            });
        }
    }
}

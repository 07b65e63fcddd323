/*
 * Covers the map, route and near-stop calls, which take an asset's entity code or login instead of
 * a token, and calls OrderLocPro and OrderTspPro directly. The constructor clears ids 9600-9699,
 * deleting RouteSqe through RouteMng first. It then seeds department 9601 with a daylight-time
 * zone and two assets, of which only 9601 has a login. Route lists pass through text files holding
 * one JSON order per line in a per-day, per-unit server folder. GetOrderLocList writes such a file
 * and returns its name in para, and GetBestPath reads a file by name back into an ordered path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrimsLib.ords;
using FrimsLib.tsp;
using Xunit;

namespace FrimsLib.Tests
{
    /// <summary>Map, route and near-stop jobs; ids, units and phones 96xx, entity code RJ-9601.</summary>
    public class RouteJobTests
    {
        const string Code = "RJ-9601";
        readonly ServiceProcess sp = new ServiceProcess();

        public RouteJobTests()
        {
            Db.Run(Db.Brims, "DELETE FROM RouteSqe WHERE RM_ID IN (SELECT RM_ID FROM RouteMng WHERE OD_UnitId BETWEEN 9600 AND 9699)");
            foreach (string sql in new[] { "RouteMng WHERE OD_UnitId", "Location WHERE Asset_ID", "OrderDetail WHERE OD_UnitId", "Asset WHERE Asset_ID", "Department WHERE Dept_ID" })
                Db.Run(Db.Brims, "DELETE FROM " + sql + " BETWEEN 9600 AND 9699");
            // Eastern daylight time: an hour ahead of the code's fixed -18000000 ms.
            Db.Run(Db.Brims, "INSERT INTO Department (Dept_ID, Dept_Name, Dept_TimeZone) VALUES (9601, 'RJ', -14400000)");
            // Asset 9601 carries the entity code and the user, password and phone that GetMapCode
            // checks. Asset 9602 has none of these but still counts as a unit of the department.
            Db.Run(Db.Brims, "INSERT INTO Asset (Asset_ID, Dept_ID, Asset_EntityID, Asset_Phone, Asset_User, Asset_Pswd) VALUES (9601, 9601, ?, '6135559601', 'rj9601', 'pw'), (9602, 9601, 'RJ-9602', '6135559602', null, null)", Code);
        }

        static long AddOrder(string no, int type, int status, DateTime time, double lat, DateTime? arrived = null)
        {
            // The ready time equals the order time, and when arrived is given the departure is set
            // one hour later. Longitude is always -75.69, and RETURNING yields the new OD_ID.
            return (long)Db.Run(Db.Brims, "INSERT INTO OrderDetail (OD_DepartId, OD_OrderNo, OD_UnitId, OD_Type, OD_Status, OD_SubStatus, OD_Company, OD_Address1, OD_City, OD_Prov, OD_Country, OD_Postal, OD_OrderTime, OD_Ready_At, OD_Arrived, OD_Departed, OD_Stop_Lat, OD_Stop_Lon) "
                + "VALUES (9601, ?, 9601, ?, ?, 0, 'Acme', '1 Main St', 'Ottawa', 'ON', 'CA', 'K1A0B1', ?, ?, ?, ?, ?, ?) RETURNING OD_ID",
                no, type, status, time, time, arrived, arrived?.AddHours(1), lat, -75.69);
        }

        [Fact]
        public void MapSrcAndMapCodeGiveTheScriptThenTheUnits()
        {
            // A lookup by entity code and a lookup by login must answer alike: the map script URL
            // first, then the department's unit ids in any order.
            foreach (Result r in new[] { sp.GetMapSrc(Code), sp.GetMapCode("rj9601", "pw", "6135559601") })
            {
                Assert.Equal("OK", r.status);
                Assert.Equal("https://maps.googleapis.com/maps/api/js?key=YOUR_GOOGLE_MAPS_API_KEY", r.data[0]);
                Assert.Equal(new[] { "9601", "9602" }, r.data.Skip(1).OrderBy(u => u));
            }
            // An unknown code and a wrong password give the same two-part refusal.
            foreach (Result bad in new[] { sp.GetMapSrc("RJ-none"), sp.GetMapCode("rj9601", "px", "6135559601") })
                Assert.Equal(new[] { "Error", "Cannot use our apps" }, new[] { bad.status }.Concat(bad.data));
        }

        // The server's route folder for the day (today by default) and the unit, made first as the real server has it.
        static string RouteDir(string unit, DateTime? day = null)
        {
            DateTime now = day ?? DateTime.Now;
            // Month and day are not zero-padded, so month 5, day 3 gives \5\3\ and not \05\03\. E:
            // is used when it exists, otherwise C:.
            string dir = (Directory.Exists("E:") ? "E:" : "C:") + string.Format(@"\brimswebservice\server\route\{0}\{1}\{2}\{3}", now.Year, now.Month, now.Day, unit);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void OrderLocListGivesTheDistinctStopsOfTheLastDayAndWritesTheRouteFile()
        {
            DateTime now = DateTime.Now;
            // Orders a and b share the stop at 45.42 and c has no coordinates. The fourth is two
            // days old and the fifth has status 2.
            long a = AddOrder("9601101", 1, 1, now.AddHours(-1), 45.42);
            long b = AddOrder("9601102", 2, 1, now.AddHours(-2), 45.42);
            long c = AddOrder("9601103", 1, 1, now.AddHours(-3), 0);
            AddOrder("9601104", 1, 1, now.AddDays(-2), 45.5);
            AddOrder("9601105", 1, 2, now, 45.6);

            string dir = RouteDir("9601");
            // Type -1 takes every type. The file written in today's folder, named by para, must
            // hold exactly the returned lines.
            Result list = sp.GetOrderLocList(Code, "9601", -1);
            Assert.Equal(list.data, File.ReadAllLines(Path.Combine(dir, list.para)));
            List<Order> all = list.data.Select(Json.Deserialize<Order>).ToList();
            // Only two entries remain, so the old order and the status-2 order are dropped and the
            // shared stop appears once.
            Assert.Equal(2, all.Count);
            // The merged stop keeps the id of either of its two orders and has an empty address.
            Assert.Contains(all, o => (o.ID == a || o.ID == b) && o.Lat == 45.42 && o.Lon == -75.69 && o.Adr == "");
            // An order with latitude 0 instead carries its joined address text and its order
            // number as Ord.
            Assert.Contains(all, o => o.ID == c && o.Ord == 9601103 && o.Lat == 0 && o.Adr == "1 Main St, Ottawa, ON, CA K1A0B1");
            // Filtering to type 2 leaves only order b.
            Assert.Equal(new[] { b }, sp.GetOrderLocList(Code, "9601", 2).data.Select(d => Json.Deserialize<Order>(d).ID));

            Result none = sp.GetOrderLocList(Code, "9609", -1);
            Assert.Equal(new[] { "Error", "Database operation empty order data" }, new[] { none.status }.Concat(none.data));
        }

        [Fact]
        public void SaveOrderRouteKeepsTheGivenOrder()
        {
            // Ids go in as 9613, 9611, 9612, deliberately out of numeric order.
            string orders = Json.Serialize(new[] { 9613L, 9611L, 9612L }.Select(id => new Order { ID = id }).ToList());
            Assert.Equal("OK", sp.SaveOrderRoute(Code, orders, "9601", 2).status);

            // The RouteMng row is keyed by the first id in the list and the given type.
            object rm = Db.Run(Db.Brims, "SELECT RM_ID FROM RouteMng WHERE OD_UnitId = 9601 AND OD_ID = 9613 AND OD_Type = 2");
            // RouteSqe numbers the stops 1, 2, 3 in the order given, not by id.
            Assert.Equal("1:9613,2:9611,3:9612", Db.Run(Db.Brims, "SELECT string_agg(concat(RS_Sqe, ':', OD_ID), ',' ORDER BY RS_ID) FROM RouteSqe WHERE RM_ID = ?", rm));
        }

        [Fact]
        public void BestPathStartsAtTheGivenStopThenFollowsTheSolver()
        {
            string dir = RouteDir("9601");
            // Stops along a parallel, listed out of order; the one at index 1 is the west end.
            File.WriteAllLines(Path.Combine(dir, "rj.txt"), new[] { 3, 0, 1, 4, 2 }
                .Select(k => Json.Serialize(new Order { ID = 9610 + k, Ord = k, Lat = 45, Lon = -75 + 0.01 * k })));

            // Index 1 is the file's second line, k = 0, the west end. From there the path walks
            // east, so the ids come out 9610 to 9614.
            Result r = sp.GetBestPath(Code, "9601", "rj.txt", 1);
            Assert.Equal(new long[] { 9610, 9611, 9612, 9613, 9614 }, r.data.Select(d => Json.Deserialize<Order>(d).ID));

            // Index 5 is past the file's five lines.
            Assert.Equal(new[] { "Parameter Named Start is not correct." }, sp.GetBestPath(Code, "9601", "rj.txt", 5).data);
            // A file the list wrote before midnight is found in its own day's folder.
            DateTime yesterday = DateTime.Now.AddDays(-1);
            // The name uses the list file's timestamp form, so the day folder can be read from the
            // name and not from today.
            string fname = yesterday.ToString("yyyyMMdd_HHmmss") + ".txt";
            File.Copy(Path.Combine(dir, "rj.txt"), Path.Combine(RouteDir("9601", yesterday), fname), true);
            Assert.Equal(r.data, sp.GetBestPath(Code, "9601", fname, 1).data);

            // A name with no file behind it gives the missing-file error.
            Result missing = sp.GetBestPath(Code, "9601", "none.txt", 0);
            Assert.Equal(new[] { "Error", "Miss route data file" }, new[] { missing.status }.Concat(missing.data));
        }

        [Fact]
        public void NearStopInfoGivesTheStopTimesAndTheNearPoints()
        {
            DateTime arrived = new DateTime(2024, 5, 3, 9, 0, 0);
            // Two orders share this number. The delivered one, with status 3 and an arrival, is
            // the one whose stop and times are reported.
            AddOrder("9601201", 1, 3, arrived.AddHours(-1), 45.42, arrived);
            AddOrder("9601201", 1, 1, arrived.AddHours(-1), 45.5);
            Action<double, int> point = (lat, min) => Db.Run(Db.Brims,
                "INSERT INTO Location (Asset_ID, Loc_Lat, Loc_Long, Loc_DateTime, Loc_TimeZone) VALUES (9601, ?, -75.691, ?, -14400000)", lat, arrived.AddMinutes(min));
            // The test expects only the points at -5 and +30 minutes back. The one at 45.5 and the
            // two at 45.42 at -20 and +75 minutes are not returned.
            point(45.425, 30); point(45.421, -5); point(45.5, 10); point(45.42, -20); point(45.42, 75);

            // Times are shown at the department's zone plus the server's offset from UTC.
            int offset = Convert.ToInt32(Db.Run(Db.Brims, "SELECT DateDiff(MILLISECOND, GetUTCDate(), GetDate())"));
            // Expected text is the stored time plus 60 minutes plus the server's UTC offset. For
            // example, an 09:00 arrival with a zero offset shows 10:00.
            Func<int, string> shown = min => arrived.AddMinutes(min + 60).AddMilliseconds(offset).ToString("yyyy-MM-dd HH:mm:ss");

            Result r = sp.GetNearStopInfo(Code, "9601201", "9601");
            NearStopOrd ord = Json.Deserialize<NearStopOrd>(r.para);
            Assert.Equal(new[] { "Acme", "45.42", shown(-60), shown(0), shown(60) }, new[] { ord.OD_Company, ord.OD_Stop_Lat, ord.OD_Ready_At, ord.OD_Arrived, ord.OD_Departed });
            List<NearStopLoc> locs = r.data.Select(Json.Deserialize<NearStopLoc>).ToList();
            // Points come back in time order, so the -5 minute point comes before the +30 one.
            Assert.Equal(new[] { 45.421, 45.425 }, locs.Select(l => l.Loc_Lat));
            Assert.Equal(-75.691, locs[0].Loc_Long);
            // Trim is applied because the timestamp text may carry padding.
            Assert.Equal(new[] { shown(-5), shown(30) }, locs.Select(l => l.Local_TimeStamp.Trim()));

            Result none = sp.GetNearStopInfo(Code, "9601299", "9601");
            // An unknown order returns both the empty-order and the empty-location errors.
            Assert.Equal(new[] { "Error", "Database operation empty order data", "Database operation empty location data" }, new[] { none.status }.Concat(none.data));
        }

        [Fact]
        public void OrderLocProAddsRouteRowsOnItsOwn()
        {
            OrderLocPro olp = new OrderLocPro();
            RouteMngObject rm = new RouteMngObject { OD_ID = 9621, OD_UnitId = 9602, OD_Type = 1, RM_UpdateTime = "2024-05-03 08:00:00" };
            // Null means success, and the new RM_ID is written back into rm so the sequence row
            // can reference it.
            Assert.Null(olp.AddRouteMng(rm));
            RouteSqeObject rs = new RouteSqeObject { RM_ID = rm.RM_ID, OD_ID = 9621, RS_Sqe = 1, RS_UpdateTime = rm.RM_UpdateTime };
            Assert.Null(olp.AddRouteSqe(rs));
            // RS_ID is likewise filled in after the insert.
            Assert.Equal(rm.RM_ID, Db.Run(Db.Brims, "SELECT RM_ID FROM RouteSqe WHERE RS_ID = ?", rs.RS_ID));

            rm.RM_UpdateTime = "not a time";
            // An unparseable update time comes back as an error string instead of an exception.
            Assert.Equal("Database operation error for customer", olp.AddRouteMng(rm));
        }

        [Fact]
        public void OrderTspProSolvesFromLocations()
        {
            OrderTspPro tsp = new OrderTspPro();
            // Stops are given as 2, 3, 1. From a start west of them all, the best path visits them
            // by rising longitude.
            List<Location> stops = tsp.GetDesLocation(new[] { 2, 3, 1 }.Select(k => new Order { ID = k, Lat = 45, Lon = -75 + 0.01 * k }).ToList());
            Location[] best = tsp.BestSolution(tsp.GetLocation(new Order { Lat = 45, Lon = -75 }), stops.ToArray());
            Assert.Equal(new long[] { 1, 2, 3 }, best.Select(l => l.Id));
        }
    }
}

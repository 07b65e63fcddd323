// Stand-in for the maker's Exchg library: the GPS forms of the driver's locations, handed on to DBLocation.
namespace Exchg.Location
{
    public class DBGps
    {
        public string LocationData(string str1, int num, string str2)
        {
            return new DBLocation().LocationData(str1, num, str2);
        }

        public string LocationDataA(string str1, int num, string str2)
        {
            return new DBLocation().BatchLocationData(str1, num, str2);
        }
    }

    public class LocGpsAs
    {
        public string UpLocData(string str1, int num, string str2)
        {
            return new DBLocation().BatchLocationData(str1, num, str2);
        }
    }
}

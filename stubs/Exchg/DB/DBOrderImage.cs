// Stand-in for the maker's Exchg library: an order's first picture (see DBOrderImage2).
namespace Exchg.DB
{
    public class DBOrderImage
    {
        public string PutImage(string str1, int num, string str2, string ImgIn)
        {
            return new DBOrderImage2().PutImage(str1, num, str2, 1, ImgIn);
        }
    }
}

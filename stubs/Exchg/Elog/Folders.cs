// Stand-in for the maker's Exchg library: the server's folders its order-image, DocCapture and Upload classes write to.
using System.IO;

namespace Exchg.Elog
{
    internal static class Folders
    {
        // the server's folder (E:, else C:, then \brimswebservice\server\name), made when missing; ends with \
        public static string Server(string name)
        {
            string path = (Directory.Exists("E:") ? "E:" : "C:") + "\\brimswebservice\\server\\" + name;
            Directory.CreateDirectory(path);
            return path + "\\";
        }
    }
}

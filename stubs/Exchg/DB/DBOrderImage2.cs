// Stand-in for the maker's Exchg library: an order's picture as a .jpg in the server's
// order-image folder, its path in OD_Pic_Dir1 (num2 1) or OD_Pic_Dir2 (num2 2) of the order.
using System;
using System.IO;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBOrderImage2
    {
        public string PutImage(string str1, int num, string str2, int num2, string ImgIn)
        {
            return DBUtil.Run(str1, num, asset =>
            {
                byte[] img = Convert.FromBase64String(ImgIn);
                long odId = Convert.ToInt64(str2);
                string file = Elog.Folders.Server("orderimgs") + odId + "_" + num2 + ".jpg";
                if (DBUtil.Execute("update Brims.dbo.OrderDetail set OD_Pic_Dir" + (num2 == 2 ? 2 : 1) + "=? where OD_ID=?", file, odId) == 0)
                    return "The order is not existing: " + odId;
                File.WriteAllBytes(file, img);
                return Constant.OK;
            });
        }
    }
}

/*
 * Thin wrappers over JavaScriptSerializer that turn JSON text into typed objects or lists, and
 * objects back into JSON. A new serializer is created on each call, so its default settings,
 * including its maximum input length, apply every time.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace FrimsLib
{
    public class Json
    {
        public static T Deserialize<T>(string input)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            T obj = ser.Deserialize<T>(input);
            return obj;
        }

        /// <summary>
        /// Each string must hold one JSON value of type T. A malformed element throws, and no
        /// partial list is returned.
        /// </summary>
        public static List<T> GetList<T>(List<string> input)
        {
            List<T> objs = new List<T>();
            foreach (string str in input)
            {
                T obj = Deserialize<T>(str);
                objs.Add(obj);
            }
            return objs;
        }

        /// <summary>
        /// The input must be one JSON array; for example, "[1,2]" read as List&lt;int&gt; gives two
        /// items.
        /// </summary>
        public static List<T> GetList<T>(string input)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();

            List<T> objs = ser.Deserialize<List<T>>(input);

            return objs;
        }

        public static string Serialize(Object obj)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            string strRet = ser.Serialize(obj);
            return strRet;
        }

        public static string Serialize<T>(T item)
        {
            return Serialize((Object)item);
        }

        /// <summary>
        /// Builds the array by joining each element's JSON with commas inside brackets. An empty
        /// list gives "[]", and the items 1 and 2 give "[1,2]".
        /// </summary>
        public static string Serialize<T>(List<T> list)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();

            string strRet = "[";
            bool first = true;
            foreach (T t in list)
            {
                if (!first)
                    strRet += ",";
                strRet += ser.Serialize(t);
                first = false;
            }
            strRet += "]";

            return strRet;
        }
    }
}

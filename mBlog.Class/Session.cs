/*
 * Wraps the current request's session state, storing and reading string values by key. It needs an
 * active HttpContext with session state enabled.
 */
using System;

namespace mBlog.Class
{
    class Session
    {
        public static void Set(string sessionName, string value)
        {
            System.Web.HttpContext.Current.Session[sessionName] = value;
        }

        public static String Get(String sessionName)
        {
            // A missing key yields an empty string, never null.
            String mySession = "";
            if (System.Web.HttpContext.Current.Session[sessionName] != null)
            {
                mySession = Convert.ToString(System.Web.HttpContext.Current.Session[sessionName]);
            }
            return mySession;
        }
    }
}

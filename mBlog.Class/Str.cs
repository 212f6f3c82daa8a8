/*
 * Text helpers for display. One cuts text to a length and adds an ellipsis; the other strips tags.
 * Both return null unchanged.
 */
using System;
using System.Text.RegularExpressions;

namespace mBlog.Class
{
    public class Str
    {
        ///<summary>
        /// 截取字符串
        /// </summary>
        public static string CutString(string str, int length)
        {
            if (str != null)
            {
                if (str.Length > length)
                {
                    // "abcdef" cut to length 4 becomes "abcd...", which is seven characters
                    // because the ellipsis is added past the limit.
                    str = str.Substring(0, length) + "...";
                }
            }
            return str;
        }

        /// <summary>
        /// 清除HTML代码
        /// </summary>
        public static string ClearHTMLCode(string str)
        {
            if (str != null)
            {
                // Removes everything from "<" to the next ">", so "<b>hi</b>" becomes "hi".
                str = Regex.Replace(str, "<(.[^>]*)>", "");
            }
            return str;
        }
    }
}

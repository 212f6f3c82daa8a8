/*
 * Renders an HTML page bar. LoadPageBar turns a record count into a page count and passes it to
 * ShowPageBar. ShowPageBar builds a window of up to nine numbered links plus first-page and
 * last-page arrows. Each link comes from GetUrl, which sets or adds a page query parameter and
 * HTML-encodes the result.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace mBlog.Class
{
    public class Pager
    {
        /// <summary>
        /// 分页
        /// </summary>
        public static string LoadPageBar(int pageNumber, int pageSize, int recordCount, string requestUrl)
        {
            string pageStr = null;
            // This is ceiling division: 25 records at 10 per page gives 2, and the remainder of 5
            // raises it to 3. A pageSize of zero throws DivideByZeroException.
            int pageCount = recordCount / pageSize;
            if (recordCount % pageSize > 0)
            {
                pageCount += 1;
            }
            if (recordCount > 0)
            {
                pageStr = ShowPageBar(pageNumber, pageCount, requestUrl);
            }
            else
            {
                // With no records the bar is the plain text "No Page" and no links are built.
                pageStr = "No Page";
            }
            return pageStr;
        }

        private static string GetUrl(string url, int pageNumber)
        {
            string requestUrl = null;
            if (url.Contains("?"))
            {
                if (url.Contains("page="))
                {
                    // Every "page=digits" match is rewritten, so "list?page=3" with page 7 becomes
                    // "list?page=7".
                    requestUrl = Regex.Replace(url, "page=(\\d)+", "page=" + pageNumber);
                }
                else
                {
                    requestUrl = url + "&page=" + pageNumber;
                }
            }
            else
            {
                requestUrl = url + "?page=" + pageNumber;
            }
            // Encoding turns "&" into "&amp;" so the URL can sit inside an href attribute.
            return System.Web.HttpUtility.HtmlEncode(requestUrl);
        }

        private static string ShowPageBar(int pageNumber, int pageCount, string requestUrl)
        {
            //构造分页超链接  
            string pageStr = null;
            // Worked windows for 20 pages: page 10 gives 6 to 14; page 2 clamps from to 1 and
            // forces to to 9; page 19 clamps to to 20 and then sets from to 12.
            int fromPage = pageNumber - 4;
            int toPage = pageNumber + 4;
            // These use the webdings symbol font, so the characters show as glyphs rather than as
            // text.
            string preStr = "<span style=\"font-family: webdings;font-weight: normal;\">9</span>";
            string nextStr = "<span style=\"font-family: webdings;font-weight: normal;\">:</span>";

            if (fromPage < 1)
            {
                fromPage = 1;
            }
            if (pageNumber < 5)
            {
                toPage = 9;
            }
            if (toPage > pageCount)
            {
                toPage = pageCount;
            }
            // With more than eight pages the window is always nine wide and ends at toPage. With
            // eight or fewer pages, fromPage keeps its clamped value.
            if (pageCount > 8)
            {
                fromPage = toPage - 8;
            }
            if (pageNumber == 1)
            {
                pageStr = pageStr + preStr;
            }
            else
            {
                // The left arrow jumps to page 1, not to the previous page. On page 1 it is plain
                // text.
                pageStr = pageStr + "<a href=\"" + GetUrl(requestUrl, 1) + "\">" + preStr + "</a> ";
            }
            for (int i = fromPage; i <= toPage; i++)
            {
                if (i == pageNumber)
                {
                    // The current page is shown as a coloured span instead of a link.
                    pageStr = pageStr + " <span style=\"color: #990000;\">" + i + "</span> ";
                }
                else
                {
                    pageStr = pageStr + " <a href=\"" + GetUrl(requestUrl, i) + "\">" + i + "</a> ";
                }
            }
            if (pageNumber == pageCount)
            {
                pageStr = pageStr + nextStr;
            }
            else
            {
                // The right arrow jumps to the last page.
                pageStr = pageStr + " <a href=\"" + GetUrl(requestUrl, pageCount) + "\">" + nextStr + "</a> ";
            }
            return pageStr;
        }
    }
}

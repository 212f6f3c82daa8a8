/*
 * Builds inline script blocks as HTML strings for a page to emit: an alert, a confirm that
 * branches, or plain script. Message and operation text are inserted exactly as given.
 */
namespace mBlog.Class
{
    public class Js
    {
        //弹出对话框并执行相应操作
        public static string Alert(string message, string operate)
        {
            return "<script type=\"text/javascript\">alert(\"" + message + "\");" + operate + "</script>";
        }

        //弹出确认框并执行相应操作
        public static string Confirm(string message, string okOperate, string cancelOperate)
        {
            // okOperate runs when the user accepts the dialog and cancelOperate runs otherwise;
            // each is placed inside braces.
            return "<script type=\"text/javascript\">if(confirm(\"" + message + "\")){" + okOperate + "}else{" + cancelOperate + "}</script>";
        }

        //执行javascript
        public static string Eval(string operate)
        {
            return "<script type=\"text/javascript\">" + operate + "</script>";
        }
    }
}

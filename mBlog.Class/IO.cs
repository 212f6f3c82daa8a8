/*
 * Static helpers that read and write whole text files as UTF-8, delete a file, and report a file's
 * last write time. WriteFile creates the parent directory first. DeleteFile deletes only when the
 * parent directory exists. Both find that directory by turning forward slashes into backslashes
 * and cutting at the last backslash.
 */
using System;
using System.Text;
using System.IO;

namespace mBlog.Class
{
    public class IO
    {
        /// <summary>
        /// 获取某文件最后一次修改时间
        /// </summary>
        public static DateTime ReadFileLastWriteTime(string filePath)
        {
            FileInfo f = new FileInfo(filePath);
            // LastWriteTime is reported in local time.
            return f.LastWriteTime;
        }

        /// <summary>
        /// 读取某文件
        /// </summary>
        public static string ReadFile(string filePath)
        {
            StreamReader sr = new StreamReader(@filePath, System.Text.Encoding.GetEncoding("utf-8"));
            string content = sr.ReadToEnd();
            sr.Close();
            return content;
        }

        /// <summary>
        /// 保存为某文件
        /// </summary>
        /// <param name="str"></param>
        /// <param name="filePath"></param>
        public static void WriteFile(string str, string filePath)
        {
            // For "a/b/c.txt" the directory is "a\b". A path with no slash or backslash makes
            // LastIndexOf return -1, and Substring then throws.
            DirectoryInfo dir = new DirectoryInfo(filePath.Replace("/", "\\").Substring(0, filePath.Replace("/", "\\").LastIndexOf("\\")));
            if (!dir.Exists)
            {
                dir.Create();
            }
            //写入
            StreamWriter sw = new StreamWriter(@filePath, false, System.Text.Encoding.GetEncoding("utf-8"));
            // The writer was opened with append set to false, so any existing file is replaced
            // rather than extended.
            sw.Write(str);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// 删除某文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFile(string filePath)
        {
            DirectoryInfo dir = new DirectoryInfo(filePath.Replace("/", "\\").Substring(0, filePath.Replace("/", "\\").LastIndexOf("\\")));
            if (dir.Exists)
            {
                // File.Delete does nothing when only the file is missing, so the directory check
                // is what avoids a DirectoryNotFoundException.
                File.Delete(filePath);
            }
        }
    }
}

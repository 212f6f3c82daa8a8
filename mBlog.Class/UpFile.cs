/*
 * Validates and saves one uploaded file from a FileUpload control. The constructor fixes the
 * allowed extensions, the size limit and the target directory. UpLoad then checks the size, the
 * extension and whether a file with the same name already exists. It saves under the client's own
 * file name. Success or failure is the return value, with the reason in ErrorMessage and the
 * stored name in FileName, which the instance keeps after the call.
 */
using System;
using System.Web.UI.WebControls;
using System.IO;

namespace mBlog.Class
{
    public class UpFile
    {
        private string[] AllowFileType;
        private double FileLength;
        private string SavePath;
        private string SaveFile;
        private string Error;
        private string FileExtension;

        /// <summary>
        /// 实例化处理类
        /// </summary>
        /// <param name="allFileType">允许上传的文件类型</param>
        /// <param name="fileLength">允许上传的文件大小(KB)</param>
        /// <param name="savePath">文件保存相对路径</param>
        public UpFile(string allFileType, double fileLength, string savePath)
        {
            // "jpg|png" becomes ["jpg","png"]. An empty string yields one empty entry, which
            // CheckFileExt treats as allowing every type.
            AllowFileType = allFileType.Split('|');
            // Converts kilobytes to bytes: 200 becomes 204800, the value compared with
            // ContentLength.
            FileLength = fileLength * 1024;
            SavePath = savePath;
        }

        /// <summary>
        /// 取得保存的文件名
        /// </summary>
        public string FileName { get => SaveFile; }

        /// <summary>
        /// 返回错误信息
        /// </summary>
        public string ErrorMessage { get => Error; }

        /// <summary>
        /// 生成惟一的文件名
        /// </summary>
        private string MakeFileName(string fileType, string fileName)
        {
            // The path is SavePath joined to the client's file name and is not made unique here;
            // UpLoad rejects clashes with File.Exists.
            if (!Directory.Exists(SavePath))
            {
                Directory.CreateDirectory(SavePath);
            }
            string nameAllPath = SavePath + "\\" + fileName;
            return nameAllPath;
        }

        /// <summary>
        /// 检查文件类型是否允许
        /// </summary>
        private bool CheckFileExt(string fileEx)
        {
            bool isAllow = false;
            //如果没有设置允许上传类型，则允许所有
            for (int i = 0; i < AllowFileType.Length; i++)
            {
                // Each entry is lowercased and given a leading dot before it is compared with the
                // lowercased extension, so "JPG" in the list matches "photo.Jpg".
                if (AllowFileType[i].Length == 0 || fileEx == "." + AllowFileType[i].ToLower())
                {
                    isAllow = true;
                    break;
                }
            }
            return isAllow;
        }

        /// <summary>
        /// 文件上传处理
        /// </summary>
        public bool UpLoad(FileUpload file)
        {
            bool isUpLoad = true;
            try
            {
                // A ContentLength of zero covers both an empty file and no file chosen.
                if (file.PostedFile.ContentLength == 0)
                {
                    Error = "文件大小为空或文件不存在！";
                    return false;
                }
                if (file.PostedFile.ContentLength > FileLength)
                {
                    Error = "文件大小超出范允许的范围！";
                    return false;
                }
                //文件的扩展名
                string fileName = Path.GetFileName(file.PostedFile.FileName);
                // GetFileName keeps only the last segment of the posted name. GetExtension
                // includes the dot, as in ".jpg", or is empty when the name has no extension.
                FileExtension = Path.GetExtension(fileName);

                if (!CheckFileExt(FileExtension.ToLower()))
                {
                    Error = "文件类型" + FileExtension + "不允许！";
                    return false;
                }
                else
                {
                    string saveFile = MakeFileName(FileExtension, fileName);
                    // Existing files are never overwritten; the upload fails with an error
                    // instead.
                    if (File.Exists(saveFile))
                    {
                        Error = "文件已存在！";
                        return false;
                    }
                    else
                    {
                        //保存文件
                        file.PostedFile.SaveAs(saveFile);
                        //获取文件名称
                        SaveFile = Path.GetFileName(saveFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed directory creation or save, becomes false, with
                // its message placed in ErrorMessage.
                isUpLoad = false;
                Error = e.Message;
            }
            return isUpLoad;
        }
    }
}

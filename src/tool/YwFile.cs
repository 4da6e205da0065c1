/*
 * Static file helpers: whole-file read, recursive directory delete, extension and path-part
 * extraction, copying to a new UUID-named .tif beside the source, writing a string and reading the
 * first line. GetFileData logs failures and returns null, while the other helpers let exceptions
 * reach the caller.
 */
using System;
using System.IO;
using net.Yw.cmlog.log;
namespace com.rallarex.working.tool
{
    public class YwFile
    {
        static Log LOG = LogFactory.getLog(typeof(YwFile));
        public static byte[] GetFileData(string fileUrl)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(fileUrl, FileMode.Open, FileAccess.Read);
                // The whole file is loaded into one array sized from its length.
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
                return bytes;
            }
            catch (Exception ex)
            {
                LOG.error("GetFileData", ex);
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 删除文件夹及其子目录
        /// </summary>
        /// <param name="srcPath">目录路径</param>
        public static void DelectDir(string srcPath)
        {
            try
            {
                // A missing directory is not an error; the call just returns.
                if (!System.IO.Directory.Exists(srcPath)) return;
                //递归删除当前目录里所有文件及子文件夹
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
                foreach (FileSystemInfo i in fileinfo)
                {
                    // Subdirectories are deleted recursively with Delete(true) and files one by
                    // one, and only then the now-empty directory itself.
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }


                Directory.Delete(srcPath);          //删除当前目录
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取文件扩展名 不带点
        /// </summary>
        public static string GetFileExt(string fullPath)
        {
            string ext = "";
            // Only a dot after position 0 counts. For example, ".gitignore" gives "", "a/B.TXT"
            // gives "txt", and a name with no dot gives "".
            int i = fullPath.LastIndexOf(".");
            if (i > 0)
            {
                ext = fullPath.Substring(i, fullPath.Length - i);
            }
            if (ext.IndexOf(".") == 0)
            {
                ext = ext.Substring(1);
            }
            return ext.ToLower();
        }
        public static string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        public static string GetFileNameWithoutExt(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }
        
        public static string GetFileDirectory(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }
        public static string CopyFile(string fullpath)
        {
            try
            {
                // Keeps everything up to and including the last separator. With no separator,
                // LastIndexOf gives -1, the prefix is empty and the copy lands in the working
                // directory.
                string fullname = fullpath.Substring(0, fullpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                // The new name ends in .tif whatever the source extension; File.Copy throws if
                // that name already exists.
                string newname = fullname + YwSerial.NewUUID() + ".tif";
                File.Copy(fullpath, newname);
                return newname;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// 把内容写入到指定的文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="content">写入文件内容</param>
        /// <param name="append">是否追加，true 追加更新 false 覆盖文件</param>
        public static void WriteText(string path, string content, bool append=false)
        {
            // When append is false, FileMode.Create truncates an existing file; when true, text is
            // added at the end and the file is created if missing. StreamWriter's default encoding
            // is UTF-8.
            using (FileStream fsA = new FileStream(path, append ? FileMode.Append : FileMode.Create))
            {
                StreamWriter swA = new StreamWriter(fsA);
                swA.Write(content);
                swA.Flush();
                swA.Close();
                fsA.Close();
            }
        }
        
        /// <summary>
        /// 读首行
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadLine(string path)
        {
            // Returns null rather than an empty string when the file is empty, since ReadLine
            // returns null at the end of the stream.
            string line = "";
            using (FileStream fsA = new FileStream(path, FileMode.Open))
            {
                StreamReader swA = new StreamReader(fsA);
                line = swA.ReadLine();
                swA.Close();
                fsA.Close();
            }
            return line;
        }
    }
}

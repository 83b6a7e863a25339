/*
 * Reads and writes INI-style key values through the Windows profile functions, and gives static
 * helpers for whole-file text I/O and several append-only log files. The instance keeps one INI
 * path for Read and Write. The static log helpers each build a dated or timestamped path, create
 * the folder or file if needed, and append a line. Several of them swallow every exception, so a
 * failed write leaves no trace.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Base.Core.Util
{
    public class FileUtil
    {
        //声明INI文件的写操作函数 WritePrivateProfileString()  
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        //声明INI文件的读操作函数 GetPrivateProfileString()  
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Set only when the file exists at construction; otherwise it keeps its default null.
        /// </summary>
        public string filePath;

        /**
         * 构造函数，初始化文件路径
         */
        public FileUtil(string filePath)
        {
            if (File.Exists(filePath))
            {
                this.filePath = filePath;
            }
        }
        /**
         * 读取配置文件
         * @param section 节点的名称  
         * @param key 健的名称 
         * @param def 如果没找到获取的默认值
         */
        public string Read(string section, string key, string def)
        {
            // The value is read into a 1024-character buffer, so longer values come back cut to
            // what fits.
            StringBuilder builders = new StringBuilder(1024);
            GetPrivateProfileString(section, key, def, builders, 1024, filePath);
            return builders.ToString();
        }

        /**
         * 写入配置文件
         * @param section 节点的名称
         * @param key 健的名称 
         * @param value 写入值
         * @return True 写入成功 
         * false 写入失败
         */
        public bool Write(string section, string key, string value)
        {
            // The profile API returns zero on failure and nonzero on success, which maps directly
            // to the bool.
            if (WritePrivateProfileString(section, key, value, filePath) == 0)
            {
                return false;
            }
            return true;
        }

        /**
         * 创建文件
         * @param filePath  文件名
         */
        public static void Create(String filePath)
        {
            try
            {
                // FileMode.Create truncates an existing file to zero length; any exception is
                // ignored.
                new FileStream(filePath, FileMode.Create).Close();
            }
            catch (Exception)
            { }
        }

        /**
         * 写入内容到文件
         * \r\n 换行符
         * @param filePath 文件路径
         * @param text 写入内容
         */
        public static void Write(string filePath, string text)
        {
            try
            {
                // Overwrites the whole file with the text in Encoding.Default; errors are ignored.
                FileStream fileStream = new FileStream(filePath, FileMode.Create);
                byte[] bytes = Encoding.Default.GetBytes(text);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            catch
            { }
        }

        /**
         * 读取文件
         * @param filePath 文件路径
         * @return 文件内容
         */
        public static string Read(string filePath)
        {
            // ReadLine drops line breaks and lines are joined with no separator, so "a\r\nb"
            // returns "ab". Exceptions, such as a missing file, reach the caller.
            StreamReader r = new StreamReader(filePath, Encoding.Default);
            string line;
            string text = "";
            while ((line = r.ReadLine()) != null)
            {
                text = text + line;
            }
            r.Close();
            return text;
        }

        /**
         * 更新升级标志位
         */
        public static bool AddUploadInfo(string str)
        {
            bool created = false;
            // Each entry is appended with an "@" terminator, so "v1" then "v2" leaves "v1@v2@".
            // The return value is true only on the call that created the file.
            string path = AppDomain.CurrentDomain.BaseDirectory + @"\upload.txt";
            if (!File.Exists(path))
            {
                File.Create(path).Close();
                created = true;
            }
            File.AppendAllText(path, str + "@");
            return created;
        }

        /**
         * 创建日志文件
         */
        public static bool Log(string text)
        {
            bool created = false;

            // Splitting the timestamp at its space gives dates[0] as the day (file name) and
            // dates[1] as the time (line prefix), so there is one log file per day.
            string[] dates = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Split(' ');
            string path = AppDomain.CurrentDomain.BaseDirectory + "logs\\" + dates[0] + ".log";
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Create(path).Close();
                created = true;
            }
            File.AppendAllText(path, "[" + dates[1] + "] " + text + "\n");
            return created;
        }

        public static string ReadFile(string path, FileAccess fileAccess, FileShare fileShare)
        {
            // The whole file is read in a single Read call into a buffer of the file's length; the
            // decoded text is printed to the console and returned.
            FileStream fs = new FileStream(path, FileMode.Open, fileAccess, fileShare);
            byte[] b = new byte[fs.Length];
            fs.Position = 0;
            fs.Read(b, 0, b.Length);
            fs.Close();
            Console.WriteLine(Encoding.Default.GetString(b));
            return Encoding.Default.GetString(b);
        }

        public static void WriteLog(string text)
        {
            String logstring = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]";
            string path = AppDomain.CurrentDomain.BaseDirectory;
            path = Path.Combine(path, "Logs\\");


            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The file name includes hour and minute, so a new file starts each minute in the Logs
            // folder.
            using (StreamWriter w = File.AppendText(Path.Combine(path, string.Format("{0}.txt", DateTime.Now.ToString("yyyyMMdd-HHmm")))))
            {
                w.WriteLine(logstring + text);
                w.Close();
            }
        }

        public static void WriteErrorLog(string logstring)
        {
            try
            {
                String text = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]";
                string path = AppDomain.CurrentDomain.BaseDirectory + "\\Log.txt";
                if (!File.Exists(path))
                {
                    Create(path);
                }
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(text + logstring);
                }
                //检查日志文件大小，当文件大于2M时，删除日志文件
                long length = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    length = fs.Length;
                }
                // After the append, a file over 2*1024*1024 = 2097152 bytes is deleted outright,
                // so the next call starts an empty log.
                if (length > 2 * 1024 * 1024)
                {
                    File.Delete(path);
                }
            }
            catch
            { }
        }

        public static void ErrLog(string text)
        {
            try
            {
                string[] dates = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Split(' ');
                // Unlike Log, this path is relative, so Logs resolves against the current working
                // directory rather than the application base directory.
                string path = "Logs\\" + dates[0] + ".log";
                if (!Directory.Exists("Logs"))
                {
                    Directory.CreateDirectory("Logs");
                }
                File.AppendAllText(path, "[" + dates[1] + "] " + text + "\r\n");
                long length = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    length = fs.Length;
                }
                if (length > 2 * 1024 * 1024)
                {
                    File.Delete(path);
                }
            }
            catch
            { }
        }

        public static void AddLog(string text, string parh)
        {
            try
            {
                // The caller's folder gets a Logs subfolder; this helper has no size limit.
                parh += "\\Logs\\";
                string[] dates = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Split(' ');
                string path = parh + dates[0] + ".log";
                if (!Directory.Exists(parh))
                {
                    Directory.CreateDirectory(parh);
                }
                File.AppendAllText(path, "[" + dates[1] + "] " + text + "\r\n");

            }
            catch
            { }
        }
    }
}

/*
 * Minimal console logger. Each Log keeps the full name of the type it was made for. Every level
 * method passes its text to write, which prints a timestamp, the level, that name and the message
 * as one line.
 */
using System;

namespace net.Yw.cmlog.log
{
    public class Log
    {
        private string name;

        public Log(Type type)
        {
            this.name = type.FullName;
        }

        public void debug(string format, params object[] args)
        {
            write("DEBUG", format, args);
        }

        public void info(string format, params object[] args)
        {
            write("INFO", format, args);
        }

        public void warn(string format, params object[] args)
        {
            write("WARN", format, args);
        }

        public void warn(string message, Exception ex)
        {
            write("WARN", message + " " + ex, null);
        }

        public void error(string message, Exception ex)
        {
            write("ERROR", message + " " + ex, null);
        }

        private void write(string level, string format, object[] args)
        {
            // With no arguments the text is printed as is. The exception overloads pass null, so
            // braces in an exception's text never reach string.Format.
            string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} - {3}", DateTime.Now, level, name, message);
        }
    }

    public class LogFactory
    {
        public static Log getLog(Type type)
        {
            return new Log(type);
        }
    }
}

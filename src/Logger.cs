using System;

namespace DravaRio.Logging
{
    /// <summary>
    /// Writes one line an entry on standard error, led by its level. Line breaks inside a
    /// message, such as an exception's stack trace, are folded so the entry stays on its line.
    /// </summary>
    public class Logger
    {
        public void Debug(object message)
        {
            Write("DEBUG", message);
        }

        public void Error(object message)
        {
            Write("ERROR", message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Write("DEBUG", string.Format(format, args));
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        public static void S_ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        private static void Write(string level, object message)
        {
            string text = Convert.ToString(message).Replace("\r", "").Replace("\n", " ");
            Console.Error.WriteLine(level + " " + text);
        }
    }
}

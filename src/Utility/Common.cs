/*
 * Small helpers used across the code: argument checks that throw the standard argument exceptions,
 * text shortening, thread and assembly version lookups, a timer that starts when made, trace
 * logging and a component password derived from a name. Log.TraceIn returns the timer, which the
 * caller hands back to Log.TraceOut so it can write the elapsed milliseconds.
 */
using System;
using System.Text;

namespace TrackIt.Utility.Common
{
    public static class ValueUtility
    {
        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void AssertValueIsInRange(int value, int min, int max)
        {
            // Both bounds are inclusive: with min 1 and max 10, the values 1 and 10 pass, while 0
            // and 11 throw.
            if (value < min || value > max)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Must lie between " + min + " and " + max + ".");
            }
        }
    }

    public static class StringUtility
    {
        /// <summary>
        /// Keeps at most maxLines lines and maxLength characters of the text, and ends the result
        /// in the ellipsis when anything was cut. Null or empty text gives "".
        /// </summary>
        public static string Shorten(string text, int maxLength, int maxLines, string ellipsis)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            // "\r\n" becomes "\n" first, so both kinds of line end split alike; a lone "\r" is not
            // a break. The kept lines are rejoined with Environment.NewLine, so their line ends
            // may differ from the input's.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            string kept = string.Join(Environment.NewLine, lines, 0, Math.Min(lines.Length, maxLines));
            bool cut = lines.Length > maxLines;

            if (kept.Length > maxLength)
            {
                // The length limit counts the rejoined newline characters, and the ellipsis is
                // added after the cut. For example, "abcdef" with maxLength 4, maxLines 5 and
                // ellipsis "..." keeps "abcd", sets cut and returns "abcd...". With maxLines 0,
                // non-empty text gives the ellipsis alone.
                kept = kept.Substring(0, maxLength);
                cut = true;
            }

            return cut ? kept + ellipsis : kept;
        }
    }

    public static class SystemUtility
    {
        public static int CurrentThreadId
        {
            get { return Environment.CurrentManagedThreadId; }
        }

        public static string GetAssemblyVersionAsString(object instance)
        {
            // The version is that of the assembly defining the instance's runtime type, not the
            // caller's; a null instance throws NullReferenceException.
            return instance.GetType().Assembly.GetName().Version.ToString();
        }
    }

    /// <summary>
    /// Times a traced call; it starts when it is made.
    /// </summary>
    public class Stopwatch
    {
        /// <summary>
        /// StartNew starts timing here, so TraceIn writes its "in" line before this timer exists
        /// and that write is not counted.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();

        public TimeSpan Elapsed
        {
            get { return _watch.Elapsed; }
        }
    }
}

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Writes one line per entry through System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        public static Stopwatch TraceIn(string category)
        {
            Write("Trace", category, "in");
            return new Stopwatch();
        }

        public static void TraceOut(string category, Stopwatch stopwatch)
        {
            Write("Trace", category, "out after " + stopwatch.Elapsed.TotalMilliseconds + " ms");
        }

        public static void Debug(string category, string message)
        {
            Write("Debug", category, message);
        }

        public static void InfoForce(string category, string message)
        {
            Write("Info", category, message);
        }

        public static void Warn(string category, string message)
        {
            Write("Warn", category, message);
        }

        public static void Error(string message)
        {
            Write("Error", null, message);
        }

        private static void Write(string level, string category, string message)
        {
            // The timestamp is local time in the sortable "s" format. A null category, as Error
            // passes, concatenates as empty text before the colon.
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("s") + " " + level + " " + category + ": " + message);
        }
    }
}

namespace TrackIt.Utility.Encryption
{
    public static class ComponentEncryption
    {
        /// <summary>
        /// The password of a component is the SHA-256 of its name, in hexadecimal.
        /// </summary>
        public static string CreateComponentPassword(string name)
        {
            // The name is UTF-8 encoded and a null name throws. The 32-byte hash becomes 64
            // uppercase hexadecimal digits.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(name)));
        }
    }
}

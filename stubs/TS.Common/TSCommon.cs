// Stand-in for the outside TS.Common library: logging handed on to log4net and a string helper.
namespace TS.Common.Enums
{
    public enum LogType
    {
        TS
    }
}

namespace TS.Common.Helper
{
    using TS.Common.Enums;

    public static class LogHelper
    {
        public static void WriteLog(LogType type, string message)
        {
            log4net.LogManager.GetLogger(type.ToString()).Info(message);
        }
    }

    public static class StringUtil
    {
        /// <summary>The number in text, or defaultValue when it is not one.</summary>
        public static int StrToInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

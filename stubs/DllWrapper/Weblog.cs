// Plain stand-in for the outside DllWrapper library (registration, licence and start-page
// service). Nothing is ever registered: IsRegsitered() is always false, no e-mail is known and
// no start page is asked for.
using System;

namespace DllWrapper.Register
{
    public enum WebPage
    {
        None,
        Buy,
        Register
    }

    public enum RegisterResult
    {
        ValidRegisterCode,
        InvalidRegisterCode,
        InvalidMail,
        ExpiredRegisterCode,
        ExceedPC,
        BlacklistCode,
        InvalidRequestRegisterCode
    }
}

namespace DllWrapper
{
    using DllWrapper.Register;

    public class Weblog
    {
        private static readonly Weblog instance = new Weblog();

        public static Weblog Instance()
        {
            return instance;
        }

        public event EventHandler<RegisterResult> CheckRegisterValidEvent;

        public bool IsRegsitered()
        {
            return false;
        }

        public string GetRegEmail()
        {
            return string.Empty;
        }

        public class WeblogManager
        {
            private static readonly WeblogManager instance = new WeblogManager();

            public static WeblogManager Instance()
            {
                return instance;
            }

            public WebPage CheckWebPageUrlOnStart()
            {
                return WebPage.None;
            }
        }

        public class AccessLogHelper
        {
            private static readonly AccessLogHelper instance = new AccessLogHelper();

            public static AccessLogHelper Instance()
            {
                return instance;
            }

            public bool IsRegsitered()
            {
                return false;
            }
        }

        public class __nabaa111dbbab812e2ffa3ab7
        {
            private static readonly __nabaa111dbbab812e2ffa3ab7 instance = new __nabaa111dbbab812e2ffa3ab7();

            public static __nabaa111dbbab812e2ffa3ab7 Instance()
            {
                return instance;
            }

            public string GetRegEmail()
            {
                return string.Empty;
            }
        }
    }
}

namespace DllWrapper.LogService
{
    public static class LogManager
    {
        public static log4net.ILog GetLog4logger(string name)
        {
            return log4net.LogManager.GetLogger(name);
        }
    }
}

// Plain stand-in for the outside TSCommon library (the product's web links). It knows no
// address: each jump is only logged.
using System.Globalization;

namespace TSCommon
{
    public enum ProductLinkType
    {
        OnlineBuy,
        ProductRegistration,
        BuyPopup,
        CustomerCenter,
        Support,
        RegisterQuery,
        OperationGuideline,
        DvdLink_WhatType
    }

    public enum LanguageType
    {
        US_English,
        Arabic,
        German,
        Spanish,
        French,
        Japanese,
        PortugueseBrazil,
        Russian,
        ZH_CN,
        ZH_TW
    }

    public class TSSinglePublicMemberManager
    {
        private static readonly TSSinglePublicMemberManager instance = new TSSinglePublicMemberManager();

        public static TSSinglePublicMemberManager Instance()
        {
            return instance;
        }

        public void JumpLink(ProductLinkType type, string from)
        {
            log4net.LogManager.GetLogger("TSCommon").Info(string.Format("JumpLink {0} {1}", type, from));
        }

        public void ChangedLanguage(CultureInfo culture)
        {
            log4net.LogManager.GetLogger("TSCommon").Info(string.Format("ChangedLanguage {0}", culture));
        }
    }

    public class ProductLinkManager
    {
        private static readonly ProductLinkManager instance = new ProductLinkManager();

        public static ProductLinkManager Instance()
        {
            return instance;
        }

        public void JumpLink(ProductLinkType type, string from)
        {
            log4net.LogManager.GetLogger("TSCommon").Info(string.Format("JumpLink {0} {1}", type, from));
        }
    }
}

namespace TSCommon.ekdmeMek
{
    public enum ProductLinkType
    {
        Upgrade,
        Buy,
        Feedback,
        Support,
        Help
    }

    public class ___nca5b25da1ca0d18ff8ad9751
    {
        private static readonly ___nca5b25da1ca0d18ff8ad9751 instance = new ___nca5b25da1ca0d18ff8ad9751();

        public static ___nca5b25da1ca0d18ff8ad9751 Instance()
        {
            return instance;
        }

        public void JumpLink(ProductLinkType type)
        {
            log4net.LogManager.GetLogger("TSCommon").Info(string.Format("JumpLink {0}", type));
        }

        public void ChangedLanguage(CultureInfo culture)
        {
            log4net.LogManager.GetLogger("TSCommon").Info(string.Format("ChangedLanguage {0}", culture));
        }
    }
}

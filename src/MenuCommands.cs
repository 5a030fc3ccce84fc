/*
 * Exposes the application's menu actions as static RelayCommand properties, plus two helpers that
 * turn the current UI language into values. Every property getter builds a new RelayCommand on
 * each read, and services are fetched through IoC.Get only when a command runs. The actions show
 * dialogs owned by the main window, switch the language, open folders through Process.Start, or
 * pass a ProductLinkType to JumpLink on ___nca5b25da1ca0d18ff8ad9751.Instance(). GetCurrentLan and
 * GetCurrentPid both key off ILanguageService.CurrentInfo.Name, and GetCurrentPid also branches on
 * the configured site.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using GarlaRel.Dialogs;
using GarlaRel.Helper;
using CommonRegister;
using GarlaRel.Models;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using TS.UI.Presentations;
using TSCommon;
namespace GarlaRel
{
    public static class MenuCommands
    {
        /// <summary>
        /// The dialog is modal, owned by and centred on whatever window is the main window when the
        /// command runs, and ShowDialog blocks until the user closes it.
        /// </summary>
        public static RelayCommand MenuAboutCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    var aboutDialog = new AboutDialog();
                    aboutDialog.Owner = System.Windows.Application.Current.MainWindow;
                    aboutDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    aboutDialog.ShowDialog();
                });
            }
        }
        /// <summary>
        /// Ignores the command parameter and hands ProductLinkType.Upgrade to JumpLink on the
        /// shared instance.
        /// </summary>
        public static RelayCommand MenuUpgradeCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                     TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().JumpLink(TSCommon.ekdmeMek.ProductLinkType.Upgrade);
                });
            }

        }
        public static RelayCommand MenuChangeLanguageCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    var langService = IoC.Get<ILanguageService>();                    
                    // The command parameter is used as the language name through ToString, so it
                    // must be non-null, for example a binding that passes "de".
                    langService.ChangeLanguage(p.ToString());
                    // Runs after ChangeLanguage, so it receives the culture from CurrentInfo as it
                    // stands after the switch.
                    TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().ChangedLanguage(langService.CurrentInfo.Culture);
                });
            }
        }
        public static RelayCommand MenuBuyCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // The report is wrapped so that a failure is only logged and the Buy link
                    // below still opens.
                    try
                    {
                        var imService = IoC.Get<IGAManager>();
                        imService.AsynSendGAReport("BuyFrom", "ShopCartToBuy");
                    }
                    catch (Exception ex)
                    {
                        string errMsg = $"MenuBuyCommand Exception: ShopCartToBuy {ex.Message}";
                        LogHelper.WriteLog("", errMsg);

                    }
                    TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().JumpLink(TSCommon.ekdmeMek.ProductLinkType.Buy);
                });
            }
        }
        public static RelayCommand MenuRegisterCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Builds a fresh CultureInfo from the LCID of the current language's culture
                    // and passes it to the register dialog.
                    CultureInfo culture = new CultureInfo(IoC.Get<ILanguageService>().CurrentInfo.Culture.LCID);
                    // The dialog gets the configured application name and the main window as its
                    // owner.
                    CommonRegister.RegisterHelper.Instance.ShowReigster(culture, AppService.TSApplication.appConfig.Name, System.Windows.Application.Current.MainWindow);
                });
            }
        }

        public static RelayCommand MenuFacebookCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    return;
                });
            }
        }
 
        public static RelayCommand MenuFeedbackCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().JumpLink(TSCommon.ekdmeMek.ProductLinkType.Feedback);
                });
            }
        }
 
        public static RelayCommand MenuLogFolderCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Resolves to a "logs" folder directly under the application's base directory,
                    // for example <base>\logs.
                    var logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                    try
                    {
                        // Opening a folder path this way hands it to the shell; if the folder is
                        // missing, Process.Start throws, and the exception is logged instead of
                        // reaching the UI.
                        Process.Start(logFolder);

                    }
                    catch (Exception ex)
                    {
                        string errMsg = $"MenuLogFolderCommand {ex.Message}";
                        LogHelper.WriteLog("", errMsg);
                    }
                });
            }
        }

        public static RelayCommand MenuOpenFolderCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    ConfigItemInfo configInfo = null;
                    // LoadConfigItemInfo fills configInfo through the ref argument.
                    FilePathHelper.GetInstance().LoadConfigItemInfo(ref configInfo);
                    try
                    {
                        // If configInfo is still null or DownloadPath cannot be opened, the
                        // exception is raised inside this try and is only logged.
                        Process.Start(configInfo.DownloadPath);

                    }
                    catch (Exception ex)
                    {
                        string errMsg = $"MenuOpenFolderCommand {ex.Message}";
                        LogHelper.WriteLog("", errMsg);
                    }
                });
            }
        }

        public static RelayCommand MenuSupportCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().JumpLink(TSCommon.ekdmeMek.ProductLinkType.Support);
                });
            }
        }

        public static RelayCommand MenuHelpCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    TSCommon.ekdmeMek.___nca5b25da1ca0d18ff8ad9751.Instance().JumpLink(TSCommon.ekdmeMek.ProductLinkType.Help);
                });
            }
        }

        public static RelayCommand SupportCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                });
            }
        }

        public static RelayCommand RegisterLineCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                });
            }
        }
        #region public static method
        /// <summary>
        /// Maps CurrentInfo.Name onto LanguageType through exact, case-sensitive string
        /// comparisons.
        /// </summary>
        public static LanguageType GetCurrentLan()
        {
            var langService = IoC.Get<ILanguageService>();

            LanguageType type = LanguageType.US_English;
            // With no language service registered, the default US_English is returned.
            if (langService != null)
            {
                // Names are matched exactly as written, so "zhcn" and "zhtw" have no hyphen; any
                // name outside these ten, such as "it", keeps the US_English default.
                if (langService.CurrentInfo.Name == "en")
                {
                    type = LanguageType.US_English;
                }
                else if (langService.CurrentInfo.Name == "ar")
                {
                    type = LanguageType.Arabic;
                }
                else if (langService.CurrentInfo.Name == "de")
                {
                    type = LanguageType.German;
                }
                else if (langService.CurrentInfo.Name == "es")
                {
                    type = LanguageType.Spanish;
                }
                else if (langService.CurrentInfo.Name == "fr")
                {
                    type = LanguageType.French;
                }
                else if (langService.CurrentInfo.Name == "ja")
                {
                    type = LanguageType.Japanese;
                }
                else if (langService.CurrentInfo.Name == "pt")
                {
                    type = LanguageType.PortugueseBrazil;
                }
                else if (langService.CurrentInfo.Name == "ru")
                {
                    type = LanguageType.Russian;
                }
                else if (langService.CurrentInfo.Name == "zhcn")
                {
                    type = LanguageType.ZH_CN;
                }
                else if (langService.CurrentInfo.Name == "zhtw")
                {
                    type = LanguageType.ZH_TW;
                }
            }

            return type;
        }

        /// <summary>
        /// Picks an int first by the configured site, then by the current language name. For
        /// example, site "NET" becomes "net", and with language "de" the result is 1286.
        /// </summary>
        public static int GetCurrentPid()
        {
            var langService = IoC.Get<ILanguageService>();

            // 1054 is returned unchanged when the language service is missing (the site is then
            // never read) or when no branch below matches.
            int type = 1054;
            var site = "ts";
            if (langService != null)
            {
                // Site must be non-null here because ToLower is called on it. Lowercasing lets
                // "TS" or "Bing" match the comparisons below.
                site = TSApplication.appConfig.Site.ToLower();
                if (site == "ts")
                {
                    if (langService.CurrentInfo.Name == "en")
                    {
                        type = 1054;//US_English
                    }
                    else if (langService.CurrentInfo.Name == "ar")
                    {
                        type = 1466;//Arabic
                    }
                    else if (langService.CurrentInfo.Name == "de")
                    {
                        type = 1266;//German
                    }
                    else if (langService.CurrentInfo.Name == "es")
                    {
                        type = 1264;//Spanish
                    }
                    else if (langService.CurrentInfo.Name == "fr")
                    {
                        type = 1275;//French
                    }
                    else if (langService.CurrentInfo.Name == "ja")
                    {
                        type = 1280;//Japanese
                    }
                    else if (langService.CurrentInfo.Name == "pt")
                    {
                        type = 1278;//PortugueseBrazil
                    }
                    else if (langService.CurrentInfo.Name == "ru")
                    {
                        type = 1281;//Russian
                    }
                    else if (langService.CurrentInfo.Name == "zhcn")
                    {
                        type = 1999;//ZH_CN
                    }
                    else if (langService.CurrentInfo.Name == "zhtw")
                    {
                        type = 2000;//ZH_TW
                    }
                }
                else if (site == "net")
                {
                    if (langService.CurrentInfo.Name == "en")
                    {
                        type = 1056;//US_English
                    }
                    else if (langService.CurrentInfo.Name == "ar")
                    {
                        type = 1996;//Arabic
                    }
                    else if (langService.CurrentInfo.Name == "de")
                    {
                        type = 1286;//German
                    }
                    else if (langService.CurrentInfo.Name == "es")
                    {
                        type = 1287;//Spanish
                    }
                    else if (langService.CurrentInfo.Name == "fr")
                    {
                        type = 1285;//French
                    }
                    else if (langService.CurrentInfo.Name == "ja")
                    {
                        type = 1283;//Japanese
                    }
                    else if (langService.CurrentInfo.Name == "pt")
                    {
                        type = 1284;//PortugueseBrazil
                    }
                    else if (langService.CurrentInfo.Name == "ru")
                    {
                        type = 1282;//Russian
                    }
                    else if (langService.CurrentInfo.Name == "zhcn")
                    {
                        type = 1056;//ZH_CN
                    }
                    else if (langService.CurrentInfo.Name == "zhtw")
                    {
                        type = 1056;//ZH_TW
                    }
                }
                else if (site == "any")
                {
                    type = 1056;
                }
                else if (site == "bing")
                {
                    if (langService.CurrentInfo.Name == "en")
                    {
                        type = 1672;//US_English
                    }
                    else if (langService.CurrentInfo.Name == "ar")
                    {
                        type = 2087;//Arabic
                    }
                    else if (langService.CurrentInfo.Name == "de")
                    {
                        type = 1678;//German
                    }
                    else if (langService.CurrentInfo.Name == "es")
                    {
                        type = 1676;//Spanish
                    }
                    else if (langService.CurrentInfo.Name == "fr")
                    {
                        type = 1673;//French
                    }
                    else if (langService.CurrentInfo.Name == "ja")
                    {
                        type = 1674;//Japanese
                    }
                    else if (langService.CurrentInfo.Name == "pt")
                    {
                        type = 1677;//PortugueseBrazil
                    }
                    else if (langService.CurrentInfo.Name == "ru")
                    {
                        type = 1675;//Russian
                    }
                    else if (langService.CurrentInfo.Name == "zhcn")
                    {
                        type = 1672;//ZH_CN
                    }
                    else if (langService.CurrentInfo.Name == "zhtw")
                    {
                        type = 1672;//ZH_TW
                    }
                }
                else
                {
                    if (langService.CurrentInfo.Name == "zhcn")
                    {
                        type = 2335;//ZH_CN
                    }
                    else if (langService.CurrentInfo.Name == "zhtw")
                    {
                        type = 2336;//ZH_TW
                    }
                }
            }

            return type;
        }
        #endregion

    }
}

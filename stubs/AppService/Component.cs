// Stand-in for the outside AppService library: the language service (a small working
// replacement) and plain stand-ins for analytics (IGAManager: logs each report, sends nothing)
// and crash reports (IBugSplat).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace AppService.Component
{
    public class LanguageInfo
    {
        public LanguageInfo(string name, CultureInfo culture)
        {
            Name = name;
            Culture = culture;
        }

        /// <summary>The language file's name, such as "de" or "zhcn".</summary>
        public string Name { get; private set; }
        public CultureInfo Culture { get; private set; }
    }

    public class LanguageChangedEventArgs : EventArgs
    {
    }

    public interface ILanguageService
    {
        void Init(object resources, List<Uri> uris);
        LanguageInfo CurrentInfo { get; }
        void ChangeLanguage(string name);
        event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;
        string GetString(string key, object element = null);
    }

    /// <summary>
    /// Keeps one language dictionary merged into the application's resources (or the dictionary
    /// handed to Init) and swaps it on ChangeLanguage.
    /// </summary>
    public class LanguageService : ILanguageService
    {
        private List<Uri> uris = new List<Uri>();
        private object resources;
        private object currentDictionary;

        public LanguageInfo CurrentInfo { get; private set; }
        public event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;

        /// <summary>
        /// Loads the language of the current culture, English when there is no file for it.
        /// </summary>
        public void Init(object resources, List<Uri> uris)
        {
            this.resources = resources;
            this.uris = uris ?? new List<Uri>();
            string name = NameOfCulture(CultureInfo.CurrentUICulture);
            if (FindUri(name) == null)
            {
                name = "en";
            }
            Apply(name);
        }

        public void ChangeLanguage(string name)
        {
            if (Apply(name))
            {
                LanguageChangedEvent?.Invoke(this, new LanguageChangedEventArgs());
            }
        }

        public string GetString(string key, object element = null)
        {
            object value = null;
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null)
            {
                value = fe.TryFindResource(key);
            }
            if (value == null && Application.Current != null)
            {
                value = Application.Current.TryFindResource(key);
            }
            return (value as string) ?? key;
        }

        private Uri FindUri(string name)
        {
            return uris.FirstOrDefault(u => Path.GetFileNameWithoutExtension(u.OriginalString) == name);
        }

        private bool Apply(string name)
        {
            Uri uri = FindUri(name);
            if (uri == null)
            {
                Trace.WriteLine(string.Format("LanguageService: no language file for {0}", name));
                return false;
            }
            ResourceDictionary target = (resources as ResourceDictionary) ?? Application.Current.Resources;
            ResourceDictionary dictionary = new ResourceDictionary() { Source = uri };
            if (currentDictionary != null)
            {
                target.MergedDictionaries.Remove((ResourceDictionary)currentDictionary);
            }
            target.MergedDictionaries.Add(dictionary);
            currentDictionary = dictionary;
            CurrentInfo = new LanguageInfo(name, CultureOfName(name));
            return true;
        }

        private static string NameOfCulture(CultureInfo culture)
        {
            if (culture.TwoLetterISOLanguageName == "zh")
            {
                string cultureName = culture.Name.ToLowerInvariant();
                return (cultureName.Contains("tw") || cultureName.Contains("hk") || cultureName.Contains("mo") || cultureName.Contains("hant")) ? "zhtw" : "zhcn";
            }
            return culture.TwoLetterISOLanguageName;
        }

        private static CultureInfo CultureOfName(string name)
        {
            switch (name)
            {
                case "zhcn": return new CultureInfo("zh-CN");
                case "zhtw": return new CultureInfo("zh-TW");
                case "pt": return new CultureInfo("pt-BR");
                default: return new CultureInfo(name);
            }
        }
    }

    public interface IGAManager
    {
        void AsynSendGAReport(string category, string action, string label = "");
        void SetGATrialState(bool isRegistered);
    }

    /// <summary>
    /// Analytics stand-in: every report is written to the trace output; nothing is sent.
    /// </summary>
    public class GAManager : IGAManager
    {
        public void AsynSendGAReport(string category, string action, string label = "")
        {
            Trace.WriteLine(string.Format("GA report: {0}/{1}/{2}", category, action, label));
        }

        public void SetGATrialState(bool isRegistered)
        {
            Trace.WriteLine(string.Format("GA trial state: registered = {0}", isRegistered));
        }
    }

    public interface IBugSplat
    {
        event EventHandler HappendBugSplateEvent;
    }

    /// <summary>
    /// Crash-report stand-in: raises its event when the application domain meets an unhandled
    /// exception; no report is sent anywhere.
    /// </summary>
    public class BugSplat : IBugSplat
    {
        public event EventHandler HappendBugSplateEvent;

        public BugSplat()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => HappendBugSplateEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}

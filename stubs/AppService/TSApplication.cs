// Stand-in for the outside AppService library: a small working replacement of the application
// base, its configuration, NotifyData and Components, written from GarlaRel's calls.
using AppService.Component;
using AppService.Core;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace AppService
{
    /// <summary>
    /// When the application implements ITSApplication, OnStartup replaces appConfig with
    /// InitConfig's result, then registers the language, analytics and crash-report services in IoC
    /// before base.OnStartup raises Startup, so Startup handlers can get them. AppConfig takes only
    /// Name and Site from Key=Value lines; NotifyData notifies on every set.
    /// </summary>
    public interface ITSApplication
    {
        AppConfig InitConfig();
        void OnCheckFilesBeModified();
        void OnExceptionExitMessage(Exception ex);
        void OnRestart();
    }

    /// <summary>
    /// Before Startup is raised, fills appConfig through ITSApplication.InitConfig() and makes the
    /// services that IoC hands out.
    /// </summary>
    public class TSApplication : Application
    {
        public static AppConfig appConfig = new AppConfig();

        protected override void OnStartup(StartupEventArgs e)
        {
            ITSApplication app = this as ITSApplication;
            if (app != null)
            {
                appConfig = app.InitConfig();
            }
            IoC.Set<ILanguageService>(new LanguageService());
            IoC.Set<IGAManager>(new GAManager());
            IoC.Set<IBugSplat>(new BugSplat());
            base.OnStartup(e);
        }
    }

    public class AppConfig
    {
        public string Name { get; set; } = string.Empty;
        public string Site { get; set; } = string.Empty;
        public Version Version { get; set; }
        public string BuildTime { get; set; } = string.Empty;

        /// <summary>
        /// Reads "Key=Value" lines (Name, Site); a missing file gives the defaults.
        /// </summary>
        public static AppConfig ReadFromBinaryFile(string path)
        {
            AppConfig cfg = new AppConfig();
            if (!File.Exists(path))
            {
                return cfg;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, split).Trim();
                string value = line.Substring(split + 1).Trim();
                if (key == "Name") cfg.Name = value;
                else if (key == "Site") cfg.Site = value;
            }
            return cfg;
        }
    }

    public class NotifyData<T> : INotifyPropertyChanged
    {
        private T value;
        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyData(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }

    public static class Components
    {
        public static ILanguageService LanSer
        {
            get { return IoC.Get<ILanguageService>(); }
        }
    }
}

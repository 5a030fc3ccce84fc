/*
 * Base WPF view that swaps its per-language resource dictionary, binds its DataContext to its
 * ViewModel once loaded, and carries a ribbon content slot. It also forwards back-to-main requests
 * to a BaseViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;

using AppService.VVM;
using AppService.VVM.Interface;
using GarlaRel.Helper;
using GarlaRel.ViewModels;

namespace GarlaRel.Views
{
    public class BaseView : AppService.VVM.BaseView, IBackToMain, AppService.VVM.Interface.IRibbonContent
    {
        private ResourceDictionary _currentRd;
        public BaseView()
        {
            // Removing the handler before adding it keeps at most one subscription of
            // BaseView_Loaded on this instance.
            Loaded -= BaseView_Loaded;
            Loaded += BaseView_Loaded;
        }

        public override void OnClosing(ref bool isCancel)
        {
            base.OnClosing(ref isCancel);
        }

        public virtual void OnLanguageChanged(string languageName)
        {
            Collection<ResourceDictionary> merges = Resources.MergedDictionaries;
            string langFile = $"/GarlaRel;component/Languages/{languageName}.xaml";

            // Takes the first merged dictionary whose Source contains "Languages". Its Source is
            // read directly, so every merged dictionary is expected to have one. For "de" the file
            // is /GarlaRel;component/Languages/de.xaml.
            _currentRd = merges.FirstOrDefault(p => p.Source.OriginalString.Contains("Languages"));
            if (_currentRd == null)
            {
                // The first call adds the language dictionary; later calls reload that same
                // dictionary rather than add another.
                _currentRd = new ResourceDictionary() { Source = new Uri(langFile, UriKind.RelativeOrAbsolute) };
                merges.Add(_currentRd);
            }
            else
            {
                //使用初始化新的Uri的方式来刷新MarkupExtension DynamicResource
                _currentRd.BeginInit();
                _currentRd.Source = new Uri(langFile, UriKind.RelativeOrAbsolute);
                _currentRd.EndInit();
            }
        }

        /// <summary>
        /// Loaded can fire more than once, and each time DataContext is set to ViewModel again.
        /// </summary>
        private void BaseView_Loaded(object sender, RoutedEventArgs e)
        {
            //此句要让IoC新建或者获取ViewModel对象
            this.DataContext = ViewModel;

        }

        #region Ribbon Part

        // Using a DependencyProperty as the backing store for RibbonContentProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RibbonContentPropertyProperty =
            DependencyProperty.Register("RibbonContentProperty", typeof(ContentControl), typeof(BaseView), new PropertyMetadata(null));

        public ContentControl RibbonContentProperty
        {
            get { return (ContentControl)GetValue(RibbonContentPropertyProperty); }
            set { SetValue(RibbonContentPropertyProperty, value); }
        }

        /// <summary>
        /// 是否显示ribbon内容
        /// </summary>
        public bool ShowRibbonContent { get; set; }

        #endregion

        public void OnBackToMain(ref bool isCancel)
        {
            // If ViewModel is not a BaseViewModel, isCancel is left as the caller passed it.
            BaseViewModel bvm = this.ViewModel as BaseViewModel;
            if (bvm != null)
            {
                bvm.OnBackToMain(ref isCancel);
            }
        }


    }
}

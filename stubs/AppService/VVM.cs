// Stand-in for the outside AppService library: a small working replacement of its view /
// view-model base (views find their view model by name through IoC, lifecycle calls, page
// navigation in a Frame).
using AppService.Core;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace AppService.VVM
{
    public interface IView
    {
        Frame NavigationFrame { get; }
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
        }

        public virtual void OnViewLoaded(IView view)
        {
        }

        public virtual void OnActivate()
        {
        }

        public virtual void OnDeactivate()
        {
        }

        public virtual void OnClosing(ref bool isCancel)
        {
        }
    }

    /// <summary>
    /// A page whose view model is the IoC instance of the type named after the view (XView gives
    /// XViewModel). Loaded calls OnViewLoaded and OnActivate, Unloaded calls OnDeactivate.
    /// </summary>
    public class BaseView : Page, IView
    {
        private object viewModel;
        private Frame navigationFrame;

        public BaseView()
        {
            Loaded += (s, e) =>
            {
                navigationFrame = FindFrame();
                ViewModelBase vm = ViewModel as ViewModelBase;
                if (vm != null)
                {
                    vm.OnViewLoaded(this);
                    vm.OnActivate();
                }
            };
            Unloaded += (s, e) =>
            {
                ViewModelBase vm = ViewModel as ViewModelBase;
                if (vm != null)
                {
                    vm.OnDeactivate();
                }
            };
        }

        public object ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    string name = GetType().Name + "Model";
                    Type type = GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
                    if (type != null)
                    {
                        viewModel = IoC.Get(type);
                    }
                }
                return viewModel;
            }
        }

        /// <summary>The Frame that shows this view, found when the view is loaded.</summary>
        public Frame NavigationFrame
        {
            get { return navigationFrame ?? FindFrame(); }
        }

        public virtual void OnClosing(ref bool isCancel)
        {
            ViewModelBase vm = ViewModel as ViewModelBase;
            if (vm != null)
            {
                vm.OnClosing(ref isCancel);
            }
        }

        private Frame FindFrame()
        {
            DependencyObject current = this;
            while (current != null && !(current is Frame))
            {
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            }
            return current as Frame;
        }
    }

    public static class NavigationHelper
    {
        public static void GoToPage(string uri, Frame frame)
        {
            Navigate(uri, frame);
        }

        /// <summary>
        /// Goes back to the page at uri: a new instance of it is shown, as pages are not kept alive.
        /// </summary>
        public static void BrowseBack(string uri, Frame frame)
        {
            Navigate(uri, frame);
        }

        private static void Navigate(string uri, Frame frame)
        {
            if (frame == null)
            {
                return;
            }
            frame.Dispatcher.Invoke(() =>
            {
                frame.LoadCompleted -= DropBackEntries;
                frame.LoadCompleted += DropBackEntries;
                frame.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));
            });
        }

        // Pages change only through GoToPage/BrowseBack: the Frame's own Backspace, Alt+Left/Right
        // and mouse back button would re-create a page from its journal entry and re-run its start.
        private static void DropBackEntries(object sender, NavigationEventArgs e)
        {
            Frame frame = (Frame)sender;
            while (frame.RemoveBackEntry() != null)
            {
            }
        }
    }
}

namespace AppService.VVM.Interface
{
    public interface IRibbonContent
    {
    }

    public interface IBackToMain
    {
        void OnBackToMain(ref bool isCancel);
    }
}

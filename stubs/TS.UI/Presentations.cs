// Stand-in for the outside TS.UI library: a small working replacement of its command, visual
// tree and collection helpers.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TS.UI.Presentations
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual (or else logical) tree, or null.
        /// </summary>
        public static T GetParentObject<T>(this DependencyObject obj) where T : DependencyObject
        {
            DependencyObject current = obj;
            while (current != null)
            {
                DependencyObject parent = (current is Visual) ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current is T)
                {
                    return (T)current;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// An observable collection that may be changed from worker threads: change notices are
    /// raised on the thread (synchronization context) that created it.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (context == null || SynchronizationContext.Current == context)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                context.Send(state => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (context == null || SynchronizationContext.Current == context)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                context.Send(state => base.OnPropertyChanged(e), null);
            }
        }
    }
}

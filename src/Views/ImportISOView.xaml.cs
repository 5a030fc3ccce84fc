/*
 * Forwards user input on the ISO import view to its view model. A dropped file's path goes to
 * DropISOCommand, a language selection runs the OS language filter, and a grid selection calls
 * DG_SelectionChanged. Every handler casts ViewModel to ImportISOViewModel, so the view must be
 * bound to that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarlaRel.Models;
using GarlaRel.ViewModel;
using GarlaRel.Manager;
using GarlaRel.Helper;
using AppService.VVM;

namespace GarlaRel.Views
{
    /// <summary>
    /// Interaction logic for ImportISOView.xaml
    /// </summary>
    public partial class ImportISOView : BaseView
    {
        public ImportISOView()
        {
            InitializeComponent();
        }

        #region Event Response

        private void Cb_change_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Border_DropEnter_Hander(object sender, DragEventArgs e)
        {
            string filePath = string.Empty;

            // Only the first of several dropped files is used. Drops without a file list leave the
            // path empty and are ignored below.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                filePath = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();

            if (string.IsNullOrEmpty(filePath))
                return;

            ((ImportISOViewModel)ViewModel).DropISOCommand.Execute(filePath);
        }

        private void Border_DragOver_Hander(object sender, DragEventArgs e)
        {
        }

        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Cb_iso_language_change_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ImportISOViewModel)this.ViewModel).OSLanguageFilterCommand.Execute(null);
        }

        /// <summary>
        /// Both arguments are passed as null, so the view model's handler cannot rely on a sender
        /// or event arguments.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ImportISOViewModel)ViewModel).DG_SelectionChanged(null, null);
        }

        #endregion
    }
}

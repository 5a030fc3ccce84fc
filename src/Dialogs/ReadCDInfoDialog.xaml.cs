using GarlaRel.Manager;
using GarlaRel.Models;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace GarlaRel.Dialogs
{
    /// <summary>
    /// Modal wait dialog that reads the disc of one drive on a worker thread and closes itself
    /// with the result. The caller reads the two public fields after ShowDialog returns.
    /// </summary>
    public partial class ReadCDInfoDialog : BaseWindow
    {
        /// <summary>
        /// The attributes read; null when the dialog was closed before the read finished.
        /// </summary>
        public CDDVDAttributes cdDvdAttributes;

        /// <summary>
        /// True when the user stopped the read: the cancel button, or closing the window before
        /// the result came.
        /// </summary>
        public bool terminationReadCdInfo;

        private readonly string root;
        private bool readFinished;

        public ReadCDInfoDialog(string root)
        {
            InitializeComponent();
            this.root = root;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Reading a disc can take seconds while the drive spins up, so it runs off the UI
            // thread. A result that comes after the dialog was cancelled is dropped.
            Thread readThread = new Thread(() =>
            {
                CDDVDAttributes attributes = CdDvdDriver.Instance().AnalysisCdDvdAttributes(root);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (terminationReadCdInfo || readFinished)
                    {
                        return;
                    }
                    cdDvdAttributes = attributes;
                    readFinished = true;
                    Close();
                }));
            });
            readThread.IsBackground = true;
            readThread.Start();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            terminationReadCdInfo = true;
            Close();
        }

        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!readFinished)
            {
                terminationReadCdInfo = true;
            }
        }
    }
}

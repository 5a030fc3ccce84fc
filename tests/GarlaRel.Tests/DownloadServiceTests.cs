using Downloader.Business.Contract.Enums;
using GarlaRel.Models;
using GarlaRel.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace GarlaRel.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own temporary folder and
    /// its own service.
    /// </summary>
    public class DownloadServiceTests : IDisposable
    {
        /// <summary>
        /// Milliseconds to wait for each event before the test fails.
        /// </summary>
        private const int Wait = 20000;
        private readonly string dir = TestData.TempDir();
        private readonly DownloadService service = new DownloadService();

        public DownloadServiceTests()
        {
            // The file is saved under the image's name, not the last part of the address.
            DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName = "win10.iso";
        }

        public void Dispose()
        {
            // Stops the service before its folder is deleted, because a running download is still
            // writing into it.
            service.Stop();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Download_SavesTheServedFile_WithStartedProgressAndCompletedEvents()
        {
            byte[] data = TestData.Image(200000, true);
            using (FileServer server = new FileServer(data, 0))
            {
                bool started = false;
                List<DownloadSpeedEventArgs> progress = new List<DownloadSpeedEventArgs>();
                ManualResetEvent completed = new ManualResetEvent(false);
                service.DownloadStartedEvent += a => started = true;
                service.DownloadProgressEvent += (s, a) => progress.Add(a);
                service.DownloadCompletedEvent += a => completed.Set();

                // The address ends in image.bin, yet the file is looked for as win10.iso, the name
                // set in the constructor.
                service.Start(dir, new Uri(server.Url + "files/image.bin"));

                Assert.True(completed.WaitOne(Wait));
                Assert.True(started);
                // The last progress report covers the whole file: 200000 bytes and 100 percent.
                Assert.Equal(data.Length, progress.Last().DownloadSize);
                Assert.Equal(100.0, progress.Last().Progress);
                Assert.True(data.SequenceEqual(File.ReadAllBytes(Path.Combine(dir, "win10.iso"))));
                Assert.Equal(DownloadState.Completed, service.State);
            }
        }

        [Fact]
        public void Download_StoppedThenStarted_ContinuesWithARangeRequest()
        {
            byte[] data = TestData.Image(512 * 1024, true);
            // A 25 ms pause after each 8 KB chunk: 512 KB is 64 chunks, so serving takes at least
            // 1.6 s, which leaves time to stop part way.
            using (FileServer server = new FileServer(data, 25))
            {
                ManualResetEvent progressed = new ManualResetEvent(false);
                ManualResetEvent stopped = new ManualResetEvent(false);
                ManualResetEvent completed = new ManualResetEvent(false);
                service.DownloadProgressEvent += (s, a) => progressed.Set();
                service.DownloadStoppedEvent += a => stopped.Set();
                service.DownloadCompletedEvent += a => completed.Set();
                Uri uri = new Uri(server.Url + "win10.iso");
                string path = Path.Combine(dir, "win10.iso");

                service.Start(dir, uri);
                Assert.True(progressed.WaitOne(Wait));
                service.Stop();
                Assert.True(stopped.WaitOne(Wait));
                long part = new FileInfo(path).Length;
                // The saved part must be neither empty nor whole, or the second start would not be
                // a resume.
                Assert.InRange(part, 1, data.Length - 1);

                service.Start(dir, uri);
                Assert.True(completed.WaitOne(Wait));
                // The second request starts exactly where the saved file ends.
                Assert.Contains("bytes=" + part + "-", server.Ranges);
                Assert.True(data.SequenceEqual(File.ReadAllBytes(path)));
            }
        }

        [Fact]
        public void Download_RefusedConnection_RaisesCancelledWithTheException()
        {
            Exception error = null;
            ManualResetEvent cancelled = new ManualResetEvent(false);
            service.DownloadCancelledEvent += a =>
            {
                error = a.Exception;
                cancelled.Set();
            };

            // The port was free a moment ago and nothing listens on it, so the connection is
            // refused.
            service.Start(dir, new Uri("http://127.0.0.1:" + TestData.FreePort() + "/win10.iso"));

            Assert.True(cancelled.WaitOne(Wait));
            Assert.IsType<WebException>(error);
            Assert.Equal(DownloadState.Cancelled, service.State);
        }
    }
}

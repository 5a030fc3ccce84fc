using AppService.Component;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GarlaRel.Tests
{
    /// <summary>
    /// Images, folders and ports the tests make for themselves.
    /// </summary>
    static class TestData
    {
        /// <summary>
        /// length bytes of a pattern; with pvd, the ISO 9660 primary volume descriptor header at
        /// 0x8000 (type 1, "CD001", version 1).
        /// </summary>
        public static byte[] Image(int length, bool pvd)
        {
            // length must be at least 0x8007 when pvd is set, or the header copy throws.
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // Bytes run 0..250 and repeat every 251 bytes, which does not divide 8192. A chunk
                // written at the wrong offset therefore gives different bytes.
                data[i] = (byte)(i % 251);
            }
            if (pvd)
            {
                byte[] header = { 0x01, (byte)'C', (byte)'D', (byte)'0', (byte)'0', (byte)'1', 0x01 };
                Array.Copy(header, 0, data, 0x8000, header.Length);
            }
            return data;
        }

        /// <summary>
        /// Key 0 returns an unchanged copy; applying the same key twice gives back the original.
        /// </summary>
        public static byte[] Xor(byte[] data, byte key)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key);
            }
            return result;
        }

        public static string TempDir()
        {
            // A new GUID for each folder, so tests running in parallel never share one.
            string dir = Path.Combine(Path.GetTempPath(), "GarlaRel.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. It is released again so the caller can
            // bind to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The language service with a fixed current language; a string reads as its key.
    /// </summary>
    class FakeLanguageService : ILanguageService
    {
        public FakeLanguageService(string name)
        {
            CurrentInfo = new LanguageInfo(name, CultureInfo.InvariantCulture);
        }

        public LanguageInfo CurrentInfo { get; private set; }

        /// <summary>
        /// Subscriptions are dropped, since the language never changes.
        /// </summary>
        public event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent { add { } remove { } }

        public void Init(object resources, List<Uri> uris) { }

        public void ChangeLanguage(string name) { }

        public string GetString(string key, object element = null) { return key; }
    }

    /// <summary>
    /// Serves one file on 127.0.0.1 in 8 KB chunks with a pause after each, answering
    /// "Range: bytes=N-" with 206 and the rest of the file. Keeps the Range header of each request.
    /// </summary>
    sealed class FileServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] data;
        private readonly int pauseMs;
        public readonly List<string> Ranges = new List<string>();

        public FileServer(byte[] data, int pauseMs)
        {
            this.data = data;
            this.pauseMs = pauseMs;
            // HttpListener prefixes must end with "/".
            Url = "http://127.0.0.1:" + TestData.FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and that ends the loop.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Each request is answered on the thread pool, so a resumed request is served
                // while an earlier one may still be sending.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string range = context.Request.Headers["Range"];
                // Answers run at the same time on pool threads.
                lock (Ranges)
                {
                    // A request without Range is recorded as null.
                    Ranges.Add(range);
                }
                int from = 0;
                if (range != null)
                {
                    // Only the "bytes=N-" form is read: "bytes=65536-" gives 65536. Without Range
                    // the answer is 200 with the whole file.
                    from = int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, data.Length - 1, data.Length));
                }
                // The remainder of the file: 524288 - 65536 = 458752 bytes.
                context.Response.ContentLength64 = data.Length - from;
                Stream output = context.Response.OutputStream;
                for (int i = from; i < data.Length; i += 8192)
                {
                    output.Write(data, i, Math.Min(8192, data.Length - i));
                    // Each chunk is flushed so the client sees it before the pause.
                    output.Flush();
                    Thread.Sleep(pauseMs);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away (a stopped download).
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

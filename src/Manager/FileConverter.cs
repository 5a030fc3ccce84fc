using GarlaRel.Helper;
using System;
using System.IO;

namespace GarlaRel.Manager
{
    // 変換進捗通知定義
    public delegate void ConverterProgressEventHandler(object sender, ConverterProgressEventArgs e);

    public class ConverterProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 0 to 100 while converting, -1 when the conversion failed or was stopped.
        /// </summary>
        public int Progress { get; set; }
    }

    /// <summary>
    /// Writes the XOR-decoded copy of an image that EncryptionDetectionHelper reports as
    /// encrypted. The key is recovered from the image itself by the same detection.
    /// </summary>
    public class FileConverter
    {
        private const int BufferSize = 1024 * 1024;
        private volatile bool stopConvert = false;

        public event ConverterProgressEventHandler ConverterProgressEvent;

        /// <summary>
        /// Runs on the calling thread until the copy is done. Progress goes up in whole percents
        /// and ends with 100. A failure, an image that is not XOR-encrypted, or StopConvert from
        /// another thread ends it early with -1; the partial target is left for the caller.
        /// Nothing is thrown.
        /// </summary>
        public void Convert(string source, string target)
        {
            stopConvert = false;
            bool finished = false;
            try
            {
                using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte key;
                    if (EncryptionDetectionHelper.DetectXorKey(input, out key) != ENCRYPT_DETECT.ED_ENCRYPT_ISO)
                    {
                        LogHelper.WriteLog("FileConverter", string.Format("Convert, {0} is not an XOR-encrypted image.", source));
                    }
                    else
                    {
                        finished = Decode(input, target, key);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("FileConverter", string.Format("Convert, {0} -> {1}: {2}", source, target, ex.Message));
                finished = false;
            }

            if (finished)
            {
                RaiseProgress(100);
            }
            else
            {
                RaiseProgress(-1);
            }
        }

        /// <summary>
        /// Asks a running Convert to end; it reports -1.
        /// </summary>
        public void StopConvert()
        {
            stopConvert = true;
        }

        private bool Decode(FileStream input, string target, byte key)
        {
            long length = input.Length;
            long done = 0;
            int lastProgress = 0;
            byte[] buffer = new byte[BufferSize];

            input.Seek(0, SeekOrigin.Begin);
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (stopConvert)
                    {
                        LogHelper.WriteLog("FileConverter", "Convert stopped.");
                        return false;
                    }

                    for (int i = 0; i < read; i++)
                    {
                        buffer[i] ^= key;
                    }
                    output.Write(buffer, 0, read);
                    done += read;

                    // 100 is kept for the end, after the file is closed.
                    int progress = (int)Math.Min(99, done * 100 / length);
                    if (progress > lastProgress)
                    {
                        lastProgress = progress;
                        RaiseProgress(progress);
                    }
                }
            }
            return !stopConvert;
        }

        private void RaiseProgress(int progress)
        {
            ConverterProgressEventHandler handler = ConverterProgressEvent;
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(this, new ConverterProgressEventArgs() { Progress = progress });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("FileConverter", string.Format("ConverterProgressEvent handler: {0}", ex.Message));
            }
        }
    }
}

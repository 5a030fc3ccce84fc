using DiscUtils.Iso9660;
using GarlaRel.Helper;
using GarlaRel.Manager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GarlaRel.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Config_CountsAreWrittenAndReadBack_MissingKeyReadsEmpty()
        {
            // GetTempFileName creates an empty file, which is then overwritten with the config.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"pingAddress\" value=\"203.0.113.10\" /></appSettings></configuration>");
            AppConfigHelper config = new AppConfigHelper(path);

            // A key missing from the file reads as an empty string, not null.
            Assert.Equal(string.Empty, config.ReadConfig("_DownloadTimes"));
            config.WriteConfig(new KeyValuePair<string, string>("_DownloadTimes", "0"));
            // Writing the same key a second time replaces the value.
            config.WriteConfig(new KeyValuePair<string, string>("_DownloadTimes", "1"));

            // A new helper rereads the file, which shows the value was saved and that the other
            // key was kept.
            AppConfigHelper reread = new AppConfigHelper(path);
            Assert.Equal("1", reread.ReadConfig("_DownloadTimes"));
            Assert.Equal("203.0.113.10", reread.ReadConfig("pingAddress"));
            File.Delete(path);
        }
    }

    public class EncryptedImageTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder.
        /// </summary>
        private readonly string dir = TestData.TempDir();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// 0x9000 bytes reach past the header at 0x8000. Key 0 leaves the image plain, while key
        /// 0x5A changes every byte, the header included. Without a header the result is unknown.
        /// 0x4000 bytes end before the place where the header would be.
        /// </summary>
        [Theory]
        [InlineData(0x9000, true, 0, ENCRYPT_DETECT.ED_UNENCRYPT_ISO)]
        [InlineData(0x9000, true, 0x5A, ENCRYPT_DETECT.ED_ENCRYPT_ISO)]
        [InlineData(0x9000, false, 0, ENCRYPT_DETECT.ED_UNKNOWN)]
        [InlineData(0x4000, false, 0, ENCRYPT_DETECT.ED_UNKNOWN)]
        public void IsXOREncryption_TellsPlainEncryptedAndNeither(int length, bool pvd, int key, ENCRYPT_DETECT expected)
        {
            string path = Path.Combine(dir, "image.iso");
            File.WriteAllBytes(path, TestData.Xor(TestData.Image(length, pvd), (byte)key));

            Assert.Equal(expected, EncryptionDetectionHelper.IsXOREncryption(path));
        }

        [Fact]
        public void Convert_DecodesTheEncryptedImage_WithProgressUpTo100()
        {
            // 3 << 20 is 3,145,728 bytes, enough for progress to be reported more than once.
            byte[] plain = TestData.Image(3 << 20, true);
            string source = Path.Combine(dir, "encrypted.iso");
            string target = Path.Combine(dir, "plain.iso");
            File.WriteAllBytes(source, TestData.Xor(plain, 0x5A));
            List<int> progress = new List<int>();
            FileConverter converter = new FileConverter();
            converter.ConverterProgressEvent += (s, e) => progress.Add(e.Progress);

            converter.Convert(source, target);

            Assert.True(plain.SequenceEqual(File.ReadAllBytes(target)));
            Assert.True(progress.Count > 1);
            // Progress never goes down: sorting it leaves it unchanged.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(100, progress.Last());
        }

        /// <summary>
        /// Both cases end with -1 and never 100: stopping at the first progress on an encrypted
        /// image, and converting a plain one (key 0).
        /// </summary>
        [Theory]
        [InlineData(0x5A, true)]
        [InlineData(0, false)]
        public void Convert_StoppedOrNotEncrypted_ReportsMinusOne(int key, bool stopOnFirstProgress)
        {
            string source = Path.Combine(dir, "image.iso");
            File.WriteAllBytes(source, TestData.Xor(TestData.Image(3 << 20, true), (byte)key));
            List<int> progress = new List<int>();
            FileConverter converter = new FileConverter();
            converter.ConverterProgressEvent += (s, e) =>
            {
                progress.Add(e.Progress);
                if (stopOnFirstProgress)
                {
                    // The stop is requested from inside the progress handler.
                    converter.StopConvert();
                }
            };

            converter.Convert(source, Path.Combine(dir, "plain.iso"));

            Assert.Equal(-1, progress.Last());
            Assert.DoesNotContain(100, progress);
        }
    }

    public class BurnDVDTests : IDisposable
    {
        private readonly string dir = TestData.TempDir();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BurnDVD_ExtractsTheImageIntoTheCacheFolder_MissingImageIs253()
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
            {
                { @"sources\setup.txt", TestData.Image(5000, false) },
                { @"boot\fonts\font.bin", TestData.Xor(TestData.Image(70000, false), 0x33) },
                { "readme.txt", new byte[] { 1, 2, 3 } }
            };
            CDBuilder builder = new CDBuilder() { UseJoliet = true, VolumeIdentifier = "TESTDISC" };
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                builder.AddFile(file.Key, file.Value);
            }
            string isoPath = Path.Combine(dir, "image.iso");
            builder.Build(isoPath);
            string cacheDir = Path.Combine(dir, "cache");
            List<BURN_PROGRESS_FLAG> flags = new List<BURN_PROGRESS_FLAG>();
            BurnProgressEventHandler handler = (s, e) => flags.Add(e.BurnProgressFlag);
            // BurnManager is one shared instance, so the handler is removed in finally, or later
            // tests would keep adding to this list.
            BurnManager.GetInstance().BurnProgressEvent += handler;
            try
            {
                // No drive: the write after the extraction fails, and is not looked at here.
                BurnManager.GetInstance().BurnDVD(null, isoPath, cacheDir);

                Assert.Equal(BURN_PROGRESS_FLAG.BPF_UNZIP, flags.First());
                string[] extracted = Directory.GetFiles(cacheDir, "*", SearchOption.AllDirectories);
                // Only the image's own files end up in the cache folder.
                Assert.Equal(files.Count, extracted.Length);
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    // The extraction names files as Windows does ("sources\setup.txt").
                    Assert.Equal(file.Value, File.ReadAllBytes(Path.Combine(cacheDir, file.Key)));
                }

                // A missing image returns 253, even though the same cache folder was just filled.
                Assert.Equal(253U, BurnManager.GetInstance().BurnDVD(null, Path.Combine(dir, "missing.iso"), cacheDir));
            }
            finally
            {
                BurnManager.GetInstance().BurnProgressEvent -= handler;
            }
        }
    }
}

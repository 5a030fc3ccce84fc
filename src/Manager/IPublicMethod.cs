/*
 * Declares licence tiers and shared helpers for running command-line tools and downloading files.
 */
namespace GarlaRel.Manager
{
    public enum enumLicenseVersion
    {
        LICENSE_Trial = 0,
        LICENSE_Standard = 1,
        LICENSE_Professional = 2,
        LICENSE_Enterprise = 3,
        LICENSE_Ultimate = 4,

        /// <summary>
        /// LICENSE_Count is 5, the number of tiers, not a tier itself.
        /// </summary>
        LICENSE_Count        
    }

    public interface IPublicMethod
    {
        // adb.exeを呼ぶ
        int AdbCmd(string strCmd, out string strOutput, out string strError);
        // fastboot.exeを呼ぶ
        int FastbootCmd(string strCmd, out string strOutput, out string strError);
        /// <summary>
        /// General counterpart of AdbCmd and FastbootCmd, with the same int result and output and
        /// error strings.
        /// </summary>
        int CallCmd(string strCmd, out string strOutput, out string strError);
        // curlでファイルをダウンロード
        void CurlDownload(string url, string outPath);

		//ライセンスバージョンを取得
		enumLicenseVersion GetCurLicenseVersion();
    }
}

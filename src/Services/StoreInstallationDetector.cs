using Windows.ApplicationModel;

namespace WingetReinstallTool.Services;

/// <summary>
/// アプリが Microsoft Store からインストールされた（パッケージ化された）バージョンかを検出する。
/// </summary>
public static class StoreInstallationDetector
{
    /// <summary>
    /// 現在のアプリが Microsoft Store からインストールされた（パッケージ化された）バージョンならtrue。
    /// 失敗時はfalseを返す。
    /// </summary>
    public static bool IsMicrosoftStoreInstall()
    {
        // Package.Current throws when the app runs unpackaged, so that case lands in the catch and
        // reports false.
        try
        {
            return Package.Current.SignatureKind == PackageSignatureKind.Store;
        }
        catch
        {
            return false;
        }
    }
}

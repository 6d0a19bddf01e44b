/*
 * Signals that winget could not be found, using a fixed Japanese message.
 */
namespace WingetReinstallTool.Services;

public class WingetNotFoundException : Exception
{
    public WingetNotFoundException() : base("winget が見つかりません。")
    {
    }
}

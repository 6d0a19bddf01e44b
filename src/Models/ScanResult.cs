/*
 * Holds a scan's apps split into compatible and unsupported lists.
 */
namespace WingetReinstallTool.Models;

public record ScanResult(
    List<AppInfo> Compatible,
    List<AppInfo> Unsupported
);

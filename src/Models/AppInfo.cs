using System.ComponentModel;

namespace WingetReinstallTool.Models;

/// <summary>
/// One installed app as a scan found it. The list's checkbox binds to IsSelected TwoWay, so a
/// change is announced for the window's "selected" counter.
/// </summary>
public class AppInfo : INotifyPropertyChanged
{
    private bool _isSelected;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The source column as winget shows it, or the provider's name for the other package managers.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Null for an app that no provider can reinstall.
    /// </summary>
    public RestoreProvider? Provider { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }
}

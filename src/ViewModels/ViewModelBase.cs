using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RENVENIA.ViewModels;

/// <summary>
/// The base of every view model: property change notification from the MVVM toolkit.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Other workstations change the data too: every few seconds the latest change time is read,
    /// and reload runs whenever it moved. A failed poll is skipped; the next tick tries again.
    /// </summary>
    protected static void WatchForChanges(Func<DateTime?> latest, Action reload)
    {
        DateTime? lastSeen = null;
        try { lastSeen = latest(); } catch { }
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        timer.Tick += (_, _) =>
        {
            try
            {
                var current = latest();
                if (current == lastSeen) return;
                lastSeen = current;
                reload();
            }
            catch
            {
            }
        };
        timer.Start();
    }
}

/*
 * Shows the repository's notifications as plain strings, loaded in the constructor and again by
 * the Refresh command. An empty result becomes a single «no news» line, so the list is never
 * blank.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;

namespace RENVENIA.ViewModels.Pages;

public partial class NotificationsViewModel : ViewModelBase
{
    private readonly DashboardRepository _repo;

    /// <summary>The message texts; with nothing to report it holds a single «no news» line.</summary>
    [ObservableProperty] private List<string> _messages = new();

    public NotificationsViewModel(string connectionString)
    {
        _repo = new DashboardRepository(connectionString);
        Refresh();
    }

    [RelayCommand]
    private void Refresh()
    {
        try
        {
            var list = _repo.GetNotifications().Select(n => n.Message).ToList();
            if (list.Count == 0) list.Add("Новых уведомлений нет");
            Messages = list;
        }
        catch (Exception ex)
        {
            // On failure Messages keeps its previous contents.
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

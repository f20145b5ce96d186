using System.Data;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;

namespace RENVENIA.ViewModels.Dialogs;

/// <summary>
/// Live statements whose documents have not been received, with a command that marks the
/// selected one's documents as received.
/// </summary>
public partial class UndocumentedStudentsViewModel : ViewModelBase
{
    private readonly MySqlStatementRepository _repository;

    [ObservableProperty]
    private DataView? _statements;

    [ObservableProperty]
    private DataRowView? _selectedRow;

    // DialogService passes AppState.ConnectionString, which is nullable.
    public UndocumentedStudentsViewModel(string? connectionString)
    {
        _repository = new MySqlStatementRepository(connectionString!);
        LoadStatements();
    }

    private void LoadStatements()
    {
        try
        {
            Statements = _repository.GetUndocumentedStatements().DefaultView;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void MarkDocsReceived()
    {
        if (SelectedRow == null)
        {
            MessageBox.Show("Выберите заявление из списка.", "Внимание",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        try
        {
            _repository.MarkDocsReceived(Convert.ToInt32(SelectedRow["IdStatement"]));
            // The marked statement leaves the list on reload.
            LoadStatements();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

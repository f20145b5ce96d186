using System;
using System.Data;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENVENIA.Data;

namespace RENVENIA.ViewModels.Dialogs
{
    public partial class CompetitionViewModel : ViewModelBase
    {
        private readonly MySqlStatementRepository _repo;

        public CompetitionViewModel(string? connectionString)
        {
            _repo = new MySqlStatementRepository(connectionString!);
            LoadEvents();
        }

        /// <summary>Columns IdEvent, TitleEvent, Quota, ПодалоЗаявлений.</summary>
        [ObservableProperty] private DataView? _events;
        [ObservableProperty] private DataRowView? _selectedEvent;
        /// <summary>The chosen event's applications, ranked by points.</summary>
        [ObservableProperty] private DataView? _statements;
        [ObservableProperty] private string _statusMessage = "";

        partial void OnSelectedEventChanged(DataRowView? value)
        {
            // No event, no ranking.
            if (value == null) { Statements = null; return; }
            LoadStatements(Convert.ToInt32(value["IdEvent"]));
        }

        /// <summary>
        /// Reloads the events and selects the one with eventId again, which reloads its ranking.
        /// </summary>
        private void LoadEvents(int eventId = 0)
        {
            try
            {
                // A new view holds new rows, so the selection is matched again by IdEvent rather
                // than kept.
                Events = _repo.GetEventsForCompetition().DefaultView;
                DataRowView? sel = null;
                // With the default eventId 0 no row is selected unless an event has IdEvent 0.
                foreach (DataRowView r in Events)
                    if (Convert.ToInt32(r["IdEvent"]) == eventId) { sel = r; break; }
                // Setting it reloads the ranking; no match clears it.
                SelectedEvent = sel;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void LoadStatements(int eventId)
        {
            try
            {
                Statements = _repo.GetStatementsForEvent(eventId).DefaultView;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка загрузки", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        [RelayCommand]
        private void Apply()
        {
            if (SelectedEvent == null) { MessageBox.Show("Выберите мероприятие.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            int eventId = Convert.ToInt32(SelectedEvent["IdEvent"]);
            // Quota comes from the row as loaded, not read again before applying.
            int quota = Convert.ToInt32(SelectedEvent["Quota"]);
            string title = SelectedEvent["TitleEvent"].ToString() ?? "";
            if (MessageBox.Show(
                    $"Подвести итоги конкурса по мероприятию «{title}»?\n" +
                    $"Квота: {quota}. Заявления сверх квоты (по убыванию баллов) получат отказ.",
                    "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                _repo.ApplyCompetitionResult(eventId, quota);
                StatusMessage = "Результаты конкурса применены.";
                // Reloads so the counts and the ranking show the applied result, with the same
                // event still selected.
                LoadEvents(eventId);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}

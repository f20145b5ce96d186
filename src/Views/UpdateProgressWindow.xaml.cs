/*
 * Window that shows update download progress as a bar and a percent label.
 */
using System.Windows;

namespace RENVENIA.Views
{
    public partial class UpdateProgressWindow : Window
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        public void SetProgress(int percent)
        {
            // Invoke runs the update on this window's UI thread and blocks the caller until it is
            // done, so any thread may report progress.
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = percent;
                PercentText.Text = $"{percent}%";
            });
        }
    }
}

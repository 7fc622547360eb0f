/*
 * Shows ScoreManager's ranked scores in a data grid, filtered by the board size picked in the
 * combo box, and passes Back clicks to OnBackAction. The grid is filled on Loaded and refilled on
 * each filter change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GoPuzz
{
    public partial class ScoreBoardUserControl : UserControl
    {
        public Action? OnBackAction { get; set; }

        /// <summary>
        /// Stays false until Loaded, so selection events raised while the XAML is still being built
        /// (the preselected All item) don't touch the grid before it exists.
        /// </summary>
        private bool isInitialized = false;
        private int filterSize = 0; // 0 = All sizes

        private ScoreManager scoreManager = new ScoreManager();

        public ScoreBoardUserControl()
        {
            InitializeComponent();
        }

        private void ScoreBoardUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isInitialized = true;
            UpdateDisplay();
        }

        public void SetImageColor(Brush brush)
        {
            if (ImageColorBorder != null)
            {
                ImageColorBorder.Background = brush;
            }
        }

        public void SetTitle(string title)
        {
            if (TxtTitle != null)
            {
                TxtTitle.Text = title;
            }
        }

        /// <summary>
        /// Only swaps the source; the grid shows it after the next Loaded or filter change.
        /// </summary>
        public void SetScoreManager(ScoreManager scoreManager)
        {
            this.scoreManager = scoreManager;
        }

        private void UpdateDisplay()
        {
            ScoreDataGrid.ItemsSource = scoreManager.GetRankedScores(filterSize);
        }

        private void CmbScoreSize_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!isInitialized) return;

            var comboBox = sender as System.Windows.Controls.ComboBox;
            // Tag "0" means all sizes and "5" to "11" one size; if the Tag doesn't parse, the
            // current filter stays.
            if (comboBox?.SelectedItem is System.Windows.Controls.ComboBoxItem item &&
                item.Tag != null &&
                int.TryParse(item.Tag.ToString(), out int newFilter))
            {
                filterSize = newFilter;
                UpdateDisplay();
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            OnBackAction?.Invoke();
        }
    }
}

/*
 * Menu screen whose buttons each hand off to the hosting main window to show one game or the help
 * page, or end the application. Every handler looks up the window that contains this control and
 * calls a method on it only when that window is a MainWindow, so the control does nothing when
 * hosted anywhere else.
 */
using System.Windows;
using System.Windows.Controls;

namespace GoPuzz
{
    /// <summary>
    /// MenuUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MenuUserControl : UserControl
    {
        public MenuUserControl()
        {
            InitializeComponent();
        }

        // カラーコネクトループボタン
        private void BtnColorConnect_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow walks up to the containing window; the pattern match skips the call
            // when there is none or it is another window type, the same guard every button below
            // uses.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowColorConnectLoop();
            }
        }

        // グラビティ・ナンバーボタン
        private void BtnGravityNumber_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowGravityNumber();
            }
        }

        // ライト・リフレクターボタン
        private void BtnLightReflector_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowLightReflector();
            }
        }

        // ワン・ストローク・チェンジボタン
        private void BtnOneStrokeChange_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowOneStrokeChange();
            }
        }

        // ダイス・マッチボタン
        private void BtnDiceMatch_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowDiceMatch();
            }
        }

        // 遊び方ボタン
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowHelp();
            }
        }

        // Exitボタン
        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole application instead of returning to an earlier screen.
            Application.Current.Shutdown();
        }
    }
}

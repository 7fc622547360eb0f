/*
 * Provides the shared shell for square-board mini-games. The constructor stores titles and colours
 * and loads saved scores. Loaded runs InitializeGame (which calls UIInitialize), then sets
 * isInitialized, sizes the grid and window, and calls StartNewGame. isInitialized gates
 * StartNewGame, resizing, size changes and the clear effect, so nothing touches the board or
 * window before Loaded. Derived games override StartNewGame, CalcScore and the input handlers, and
 * report a clear through OnGameCleared, which scores, shows the message and saves, in that order.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GoPuzz
{
    public abstract partial class GridGameBaseUserControl : UserControl
    {
        /// <summary>
        /// Random オブジェクト
        /// </summary>
        protected Random random = new Random();

        /// <summary>
        /// 変数 
        /// </summary>
        protected bool isInitialized = false;                                       // ゲーム初期化フラグ
        /// <summary>
        /// Set only by OnGameCleared and cleared by StartNewGame; derived handlers read it to block
        /// input after a win.
        /// </summary>
        protected bool isGameCleared = false;                                           // クリアフラグ

        /// <summary>
        /// After a change it always holds one of the combo's values 5, 7, 9 or 11; it sets the
        /// board dimensions and the score slot used by RegisterScore.
        /// </summary>
        protected int gridSize = 5;                                                     // 初期グリッドサイズを 5x5 とする
        /// <summary>
        /// tileSize, tileGap, gridMargin and gridOutsideHeight feed the pixel formula in
        /// UpdateScaleAndWindowSize.
        /// </summary>
        protected int tileSize = 40;                                                    // タイルサイズ
        protected int tileGap = 4;                                                      // タイル間の間隔
        protected int gridMargin = 20;                                                  // グリッドマージン
        protected int windowMinWidth = 700;                                             // ウィンドウの最小幅
        protected int gridOutsideHeight = 420;                                          // グリッド外の高さ

        /// <summary>
        /// Stays empty until StartNewGame allocates gridSize × gridSize. It is indexed [row, col],
        /// and the derived game treats 0 as an empty cell.
        /// </summary>
        protected int[,] board = new int[0, 0];                                         // ボード

        protected string gameTitle = "";                                                // 内部タイトル名
        protected string gameDisplayTitle = "";                                         // ゲーム画面に表示するタイトル名
        protected string rulesText = "";                                                // ルール説明
        protected string gameClearText = "";                                            // ゲームクリア表示用テキスト
        protected string imageColor = "";                                               // 背景色

        protected ScoreManager scoreManager = new ScoreManager();                       // スコア管理クラス

        // 変数：グリッドサイズ
        public static readonly int[] GridSizeList = [5, 7, 9, 11];

        /// <summary>
        /// 空コンストラクタ
        /// </summary>
        public GridGameBaseUserControl()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ミニゲーム名"></param>
        /// <param name="ミニゲームのタイトル"></param>
        /// <param name="コントロールの背景色"></param>
        /// <param name="ルールの説明"></param>
        public GridGameBaseUserControl(string _gameTitle, string _gameDisplayTitle, string _imageColor, string _rulesText, string _gameClearText, bool isAscending)
        {
            // Creates the named XAML elements; the UI methods that fill them run later from
            // Loaded.
            InitializeComponent();

            gameTitle = _gameTitle;
            gameDisplayTitle = _gameDisplayTitle;
            imageColor = _imageColor;
            rulesText = _rulesText;
            gameClearText = _gameClearText;

            // スコア管理初期化
            scoreManager.InitializeList(GridSizeList);
            // Score lists are prepared for every entry in GridSizeList, then named after the
            // internal title and given their sort direction, and only then loaded.
            scoreManager.SetFileName(_gameTitle);
            scoreManager.isAscending = isAscending;
            scoreManager.LoadScores();
        }

        /// <summary>
        /// Loaded イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void GridGameBaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // isInitialized is still false here, so the UI is built without triggering
            // StartNewGame. It is set before UpdateScaleAndWindowSize and StartNewGame because
            // both return immediately while it is false.
            InitializeGame();

            isInitialized = true;

            // UIの初期表示
            UpdateScaleAndWindowSize();

            StartNewGame();
        }

        /// <summary>
        /// Unloaded イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void GridGameBaseUserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// ゲーム初期化
        /// </summary>
        protected virtual void InitializeGame()
        {
            UIInitialize();
        }

        /// <summary>
        /// UIの初期化
        /// </summary>
        protected virtual void UIInitialize()
        {
            // The control and the grid container take the same colour code.
            UISetBackgroundColor(imageColor);
            UISetGameTitle(gameDisplayTitle);
            UISetGameGridContainerBackground(imageColor);
        }

        /// <summary>
        /// コントロールの背景色の設定
        /// </summary>
        /// <param name="colorCode"></param>
        protected void UISetBackgroundColor(string colorCode)
        {
            Background = ColorCodeToBrush(colorCode);
        }

        /// <summary>
        /// ミニゲームのタイトルの表示
        /// </summary>
        /// <param name="title"></param>
        protected void UISetGameTitle(string title)
        {
            TxtGameTitle.Text = title;
        }

        /// <summary>
        /// グリッド背景色の設定
        /// </summary>
        /// <param name="colorCode"></param>
        protected void UISetGameGridContainerBackground(string colorCode)
        {
            GrGameGridContainer.Background = ColorCodeToBrush(colorCode);
        }

        /// <summary>
        /// 新しいゲーム開始
        /// </summary>
        protected virtual void StartNewGame()
        {
            // Does nothing before Loaded; derived overrides call this first and then check
            // isInitialized themselves.
            if (!isInitialized) return;

            scoreManager.currentScore = 0; 

            // Resets the board to an all-zero array of the current size and shows the rules text
            // again in place of any clear message.
            board = new int[gridSize, gridSize];

            if (TxtMessage != null)
            {
                TxtMessage.Text = rulesText;
                if (Application.Current.TryFindResource("RulesMessage") is Style st)
                {
                    //一旦nullを設定してから改めて設定しないとスタイルが効かない
                    TxtMessage.Style = null;
                    TxtMessage.Style = st;
                }
            }

            if (UGrGameGrid != null)
            {
                // Drops the previous tiles; drawing new ones is left to the derived game.
                UGrGameGrid.Children.Clear();
            }

            // Cleared last, which re-enables input in derived handlers.
            isGameCleared = false;
        }

        /// <summary>
        /// グリッドサイズに合わせてUIサイズを計算
        /// </summary>
        protected void UpdateScaleAndWindowSize()
        {
            // Sizes the UniformGrid to gridSize × gridSize cells and derives pixel sizes from it.
            // Example: size 5 gives 5 × 40 + 4 × 4 + 2 × 20 = 256, so the window becomes max(700,
            // 256) = 700 wide and 256 + 420 = 676 high; size 11 gives 520 and 940.
            if (!isInitialized || UGrGameGrid == null) return;

            UGrGameGrid.Rows = gridSize;
            UGrGameGrid.Columns = gridSize;

            // 再計算
            double gridPixelSize = gridSize * tileSize + (gridSize - 1) * tileGap + (gridMargin * 2);

            UGrGameGrid.Width = gridPixelSize;
            UGrGameGrid.Height = gridPixelSize;

            var window = Window.GetWindow(this);
            if (window != null)
            {
                // WPF keeps Width and Height at or above MinWidth and MinHeight, so the minimums
                // are zeroed before the new size is set; otherwise the window could not shrink
                // when a smaller board is chosen. The new size then becomes the minimum.
                window.MinWidth = 0;
                window.MinHeight = 0;
                window.Width = Math.Max(windowMinWidth, gridPixelSize);
                window.Height = gridPixelSize + gridOutsideHeight;
                window.MinWidth = window.Width;
                window.MinHeight = window.Height;
            }
        }

        /// <summary>
        /// ゲームステータスの更新
        /// </summary>
        protected virtual void UpdateGameStatus()
        {

        }

        /// <summary>
        /// グリッド表示更新
        /// </summary>
        protected virtual void UpdateGameGridDisplay()
        {

        }

        /// <summary>
        /// スコア計算
        /// </summary>
        protected virtual void CalcScore()
        {
            // デフォルトでは任意（子コントローラで上書き）
        }

        /// <summary>
        /// クリア時処理
        /// </summary>
        protected virtual void OnGameCleared()
        {
            // The flag is set first. CalcScore must run before ClearEffect and RegisterScore
            // because both read scoreManager.currentScore.
            isGameCleared = true;

            // スコア計算
            CalcScore();

            // クリアエフェクト発動
            ClearEffect();

            // スコアの登録処理
            RegisterScore();
        }

        /// <summary>
        /// クリア演出
        /// </summary>
        protected virtual void ClearEffect()
        {
            if (!isInitialized) return;

            // クリアメッセージ
            if (TxtMessage != null)
            {
                // gameClearText holds a {0} placeholder that receives the score.
                TxtMessage.Text = string.Format(gameClearText, scoreManager.currentScore);
                if (Application.Current.TryFindResource("GameClearMessage") is Style st)
                {
                    TxtMessage.Style = null;
                    TxtMessage.Style = st;
                }
            }
        }

        /// <summary>
        /// ゲーム終了時のスコア登録
        /// </summary>
        protected virtual void RegisterScore()
        {
            // Adds the score under the current board size and writes the scores out immediately.
            scoreManager.AddScore(scoreManager.currentScore, gridSize);
            scoreManager.SaveScores();
        }

        /// <summary>
        /// スコアボード表示処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ShowScoreBoard(object sender, RoutedEventArgs e)
        {
            // A new scoreboard is built each time and given the game's colour, display title and
            // this scoreManager, plus the back action from the derived game; the screen switches
            // only inside MainWindow.
            ScoreBoardUserControl scoreBoardControl = new ScoreBoardUserControl();
            
            if (scoreManager != null)
            {
                scoreBoardControl.SetImageColor(GetImageColorBrush());
                scoreBoardControl.SetTitle(gameDisplayTitle);
                scoreBoardControl.SetScoreManager(scoreManager);
            }

            scoreBoardControl.OnBackAction = GetScoreBoardBackAction();

            if (Window.GetWindow(this) is MainWindow mainWin)
            {
                mainWin.SwitchScreen(scoreBoardControl);
            }
        }

        /// <summary>
        /// スコアボードから戻るアクションのデリゲートを取得
        /// </summary>
        /// <returns></returns>
        protected virtual Action? GetScoreBoardBackAction()
        {
            // The default offers no way back; derived games return their own screen action.
            return null;
        }

        /// <summary>
        /// カラーコードをブラシに変換
        /// </summary>
        /// <param name="colorCode"></param>
        /// <returns></returns>
        protected System.Windows.Media.Brush ColorCodeToBrush(string colorCode)
        {
            // Converts a colour string into a brush, falling back to black when the result is not
            // a Brush.
            var converter = new System.Windows.Media.BrushConverter();
            if (converter.ConvertFromString(colorCode) is System.Windows.Media.Brush brush)
            {
                return brush;
            }

            return System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// imageColorをブラシに変換
        /// </summary>
        /// <returns></returns>
        protected virtual System.Windows.Media.Brush GetImageColorBrush()
        {
            // Default scoreboard colour; derived games override this.
            return System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// 戻るボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void BtnBackToMenu_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the game by opening a fresh menu screen in MainWindow; nothing happens when
            // the control is hosted elsewhere.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.SwitchScreen(new MenuUserControl());
            }
        }

        /// <summary>
        /// グリッドサイズ（盤面サイズ）プルダウン変更時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void CmbGridSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes that arrive before Loaded has finished setup.
            if (!isInitialized) return;

            if (sender is ComboBox comboBox)
            {
                ComboBoxItem? selectedItem = comboBox.SelectedItem as ComboBoxItem;

                // The item's text is parsed as the new size. The board is restarted at that size
                // first, and then the grid and window are resized to it.
                if (selectedItem != null && int.TryParse(selectedItem.Content.ToString(), out int newSize))
                {
                    gridSize = newSize;
                    StartNewGame();
                    UpdateScaleAndWindowSize();
                }
            }
        }

        /// <summary>
        /// 矢印ボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void BtnArrow_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// キー入力処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void GridGameBaseUserControl_KeyDown(object? sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// リトライボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            // Restarts at the current size and reapplies the layout.
            StartNewGame();
            UpdateScaleAndWindowSize();
        }

        /// <summary>
        /// スコアボードボタンクリック時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void BtnShowScoreBoard_Click(object sender, RoutedEventArgs e)
        {
            ShowScoreBoard(sender, e);
        }
    }
}

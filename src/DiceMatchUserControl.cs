/*
 * Runs the dice-rolling match puzzle on a square board of gridSize by gridSize cells, where board
 * holds 0 for an empty cell and 1 to 6 for a tile. StartNewGame fills the board and places and
 * orients the die. Every key press or arrow button then goes through MoveDice, which rolls the
 * die, moves it, clears a tile whose value equals the bottom face, redraws and checks whether the
 * board is cleared. The die is tracked only by its top, front and right faces, and the other three
 * are always 7 minus these. UpdateGameGridDisplay rebuilds every cell from scratch on each call.
 * The two status TextBlocks made in UICreateAndAppendGameStatus show the remaining-tile count and
 * moveCount.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GoPuzz
{
    /// <summary>
    /// ダイス・マッチゲーム画面
    /// </summary>
    public partial class DiceMatchUserControl : GridGameBaseUserControl
    {
        /// <summary>
        /// Only three faces are stored because opposite faces sum to 7: the bottom is 7 - diceTop,
        /// the back 7 - diceFront and the left 7 - diceRight. Starting at 1, 2, 3 gives a
        /// consistent die, and every roll keeps it consistent.
        /// </summary>
        private int diceTop = 1;
        private int diceFront = 2;
        private int diceRight = 3;

        /// <summary>
        /// diceX is the first board index and the row in the drawn grid, and diceY is the second
        /// index and the column, so Up and Down change diceX.
        /// </summary>
        private int diceX;
        private int diceY;

        /// <summary>
        /// Counts only rolls that actually moved the die, since a blocked move off the board
        /// doesn't count; CalcScore uses it as the score.
        /// </summary>
        private int moveCount;

        /// <summary>
        /// Starts as detached TextBlocks so StartNewGame and UpdateGameStatus can set Text even if
        /// UICreateAndAppendGameStatus returned early; once that method runs, these are replaced by
        /// the TextBlocks shown on screen.
        /// </summary>
        private TextBlock _TargetCountValue = new();
        private TextBlock _ScoreTargetValue = new();

        #region 初期化

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DiceMatchUserControl() : base("DiceMatch", "ダイス・マッチ", "#FFDCC2C2", "サイコロを転がして、反対の目のタイルをすべて消そう！", "🎉 ステージクリア！ スコア（転がした回数）：{0}", true) { }

        /// <summary>
        /// 初期化処理
        /// </summary>
        override protected void UIInitialize()
        {
            base.UIInitialize();
            UICreateAndAppendGameStatus();

        }

        /// <summary>
        /// ゲーム状況UI作成
        /// </summary>
        protected void UICreateAndAppendGameStatus()
        {
            // Without the status grid this does nothing, and the value fields keep their detached
            // TextBlocks.
            if (GrGameStatus == null) return;

            // Clears earlier children; the two equal star columns hold the tile-count panel in
            // column 0 and the roll-count panel in column 1.
            GrGameStatus.Children.Clear();
            GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            var clearTargetPanel = new StackPanel();
            Grid.SetColumn(clearTargetPanel, 0);
            // Each style is looked up in the application resources and applied only if found, so a
            // missing key leaves the element with its default look instead of failing.
            if (Application.Current.TryFindResource("ClearTarget") is Style clearPanelStyle)
            {
                clearTargetPanel.Style = clearPanelStyle;
            }
            var clearTargetLabel = new TextBlock { Text = "残りのタイル：" };

            if (Application.Current.TryFindResource("ClearTargetLabel") is Style clearLabelStyle)
            {
                clearTargetLabel.Style = clearLabelStyle;
            }

            // Kept in a field so UpdateGameStatus can rewrite its text after every move.
            _TargetCountValue = new TextBlock { Name = "TxtTargetCount", Text = "0" };
            if (Application.Current.TryFindResource("ClearTargetValue") is Style clearValueStyle)
            {
                _TargetCountValue.Style = clearValueStyle;
            }

            clearTargetPanel.Children.Add(clearTargetLabel);
            clearTargetPanel.Children.Add(_TargetCountValue);

            var scoreTargetPanel = new StackPanel();
            Grid.SetColumn(scoreTargetPanel, 1);
            if (Application.Current.TryFindResource("ScoreTarget") is Style scorePanelStyle)
            {
                scoreTargetPanel.Style = scorePanelStyle;
            }
            var scoreTargetLabel = new TextBlock { Text = "転がした回数：" };
            if (Application.Current.TryFindResource("ScoreTargetLabel") is Style scoreLabelStyle)
            {
                scoreTargetLabel.Style = scoreLabelStyle;
            }

            _ScoreTargetValue = new TextBlock { Name = "TxtScoreTarget", Text = "0" };
            if (Application.Current.TryFindResource("ScoreTargetValue") is Style scoreValueStyle)
            {
                _ScoreTargetValue.Style = scoreValueStyle;
            }

            scoreTargetPanel.Children.Add(scoreTargetLabel);
            scoreTargetPanel.Children.Add(_ScoreTargetValue);

            GrGameStatus.Children.Add(clearTargetPanel);
            GrGameStatus.Children.Add(scoreTargetPanel);
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 新ゲームの開始
        /// </summary>
        protected override void StartNewGame()
        {
            base.StartNewGame();

            // Stops before touching the board if the control isn't initialized yet.
            if (!isInitialized) return;
            // ゲーム状態の初期化
            GenerateRandomMap();

            // Counted after GenerateRandomMap, so it reflects the new board.
            _TargetCountValue.Text = GetTargetCount().ToString();
            moveCount = 0;
            _ScoreTargetValue.Text = moveCount.ToString();

            // UI更新
            UpdateGameGridDisplay();
            // Takes keyboard focus so GridGameBaseUserControl_KeyDown receives arrow and WASD keys
            // right away.
            Focus();
        }

        /// <summary>
        /// プレイ情報更新
        /// </summary>
        protected override void UpdateGameStatus()
        {
            base.UpdateGameStatus();
            // Recounts the whole board each time instead of keeping a running count.
            _TargetCountValue.Text = GetTargetCount().ToString();
            _ScoreTargetValue.Text = moveCount.ToString();
        }

        /// <summary>
        /// ゲーム画面の描画
        /// </summary>
        protected override void UpdateGameGridDisplay()
        {
            if (UGrGameGrid == null) return;

            // Discards all previous cells, because the grid is rebuilt from board, diceX, diceY
            // and diceTop on every call.
            UGrGameGrid.Children.Clear();
            UGrGameGrid.Rows = gridSize;
            UGrGameGrid.Columns = gridSize;

            UpdateGameStatus();

            // x is the outer loop, and UniformGrid fills row by row, so board[x, y] appears at row
            // x and column y.
            for (int x = 0; x < gridSize; x++)
            {
                for (int y = 0; y < gridSize; y++)
                {
                    var cellBorder = new Border
                    {
                        Margin = new Thickness(tileGap / 2.0)
                    };
                    var cellPanel = new Grid { Background = Brushes.Transparent };
                    cellBorder.Child = cellPanel;


                    // Each cell is one of three kinds: the die's cell, a remaining tile, or an
                    // empty cell.
                    bool isDiceHere = (x == diceX && y == diceY);
                    int tileVal = board[x, y];
                    if (isDiceHere)
                    {
                        // サイコロを含むセルの場合、特別な枠線を表示する
                        cellBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF776666")); //サイコロ領域色
                        cellBorder.BorderBrush = Brushes.Black;
                        cellBorder.BorderThickness = new Thickness(2);
                        cellBorder.CornerRadius = new CornerRadius(6);

                        // The die shows its top face, but matching uses the bottom face, 7 -
                        // diceTop; for example, a top of 2 matches a tile of 5.
                        var diceValueText = new TextBlock
                        {
                            Text = diceTop.ToString(),
                            FontSize = 24,
                            FontWeight = FontWeights.Bold,
                            Foreground = Brushes.White,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        cellPanel.Children.Add(diceValueText);

                        // もしサイコロセルが対応するタイルを持っていたら重ねて表示
                        if (tileVal > 0)
                        {
                            // A tile under the die is one that didn't match when the die landed on
                            // it. Its value goes bottom-right in parentheses, and the die's number
                            // moves to the top-left so both fit.
                            var tileValText = new TextBlock
                            {
                                Text = $"({tileVal})",
                                FontSize = 16,
                                FontWeight = FontWeights.Bold,
                                Foreground = Brushes.White,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalAlignment = VerticalAlignment.Bottom,
                                Margin = new Thickness(0, 0, 4, 4)
                            };
                            cellPanel.Children.Add(tileValText);
                            diceValueText.HorizontalAlignment = HorizontalAlignment.Left;
                            diceValueText.VerticalAlignment = VerticalAlignment.Top;
                            diceValueText.Margin = new Thickness(4, -4, 0, 0);
                        }
                    }
                    else if (tileVal > 0)
                    {
                        // Remaining tiles get the optional target style and red numbers.
                        if (Application.Current.TryFindResource("DiceMatchTargetTileStyle") is Style style)
                        {
                            cellBorder.Style = style;
                        }
                        var targetText = new TextBlock
                        {
                            Text = tileVal.ToString(),
                            FontSize = 24,
                            FontWeight = FontWeights.Bold,
                            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCC5555")),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        cellPanel.Children.Add(targetText);
                    }
                    else
                    {
                        if (Application.Current.TryFindResource("DiceMatchNormalTileStyle") is Style normalTileStyle)
                        {
                            cellBorder.Style = normalTileStyle;
                        }
                    }

                    UGrGameGrid.Children.Add(cellBorder);
                }
            }
        }

        protected override void CalcScore()
        {
            // The score is the number of successful rolls.
            scoreManager.currentScore = moveCount;
        }

        protected override System.Action GetScoreBoardBackAction()
        {
            // Returns an action that reopens this game through MainWindow.ShowDiceMatch when the
            // control is hosted in a MainWindow, and null otherwise.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                return mainWindow.ShowDiceMatch;
            }
            return null;
        }

        protected override Brush GetImageColorBrush()
        {
            var bc = new BrushConverter();
            // A null conversion result falls back to a black brush.
            return bc.ConvertFromString(imageColor) as Brush ?? Brushes.Black;
        }

        #endregion
        #region ロジック

        /// <summary>
        /// マップ・サイコロ配置のランダム生成
        /// </summary>
        protected void GenerateRandomMap()
        {
            // Each cell gets a tile with a chance of about one in three (NextDouble at most
            // 0.333). The tile's value is drawn from 1 to 6, since Next excludes its upper bound.
            for (int x = 0; x < gridSize; x++)
            {
                for (int y = 0; y < gridSize; y++)
                {
                    // 約1/3の確率でターゲットタイルを配置
                    if (random.NextDouble() <= 0.333)
                    {
                        board[x, y] = random.Next(1, 7); // 1～6の目を配置
                    }
                    else
                    {
                        board[x, y] = 0;
                    }
                }
            }

            // Lists every (row, column) that stayed empty so the die starts on a cell without a
            // tile.
            var emptyCells = Enumerable.Range(0, board.GetLength(0))
                .SelectMany(r => Enumerable.Range(0, board.GetLength(1)).Where(c => board[r, c] == 0).Select(c => (r, c)))
                .ToArray();

            // If every cell got a tile, the die goes to a random cell and that tile is removed, so
            // the start cell is empty in both branches.
            if (emptyCells.Length == 0)
            {
                // 全部埋まっていたらランダムな位置に置いて最初のマスを開ける
                diceX = random.Next(gridSize);
                diceY = random.Next(gridSize);
                board[diceX, diceY] = 0;
            }
            else
            {
                var diceCell = emptyCells[random.Next(emptyCells.Length)];
                diceX = diceCell.r;
                diceY = diceCell.c;
            }

            // サイコロの向きもランダムに安定させておく
            for (int i = 0; i < 10; i++)
            {
                // Next(5) yields 0 to 4: values 0 to 3 roll the die and 4 leaves it as is, so any
                // of the ten steps may do nothing. The orientation isn't reset first, so it
                // continues from the previous game's die, and only the faces change, not diceX or
                // diceY.
                int choice = random.Next(5);
                switch (choice)
                {
                    case 0: RollLeft(); break;
                    case 1: RollUp(); break;
                    case 2: RollRight(); break;
                    case 3: RollDown(); break;
                }
            }
        }

        /// <summary>
        /// 上方向に転がす
        /// </summary>
        private void RollUp()
        {
            // The old front becomes the top, and the new front is the old bottom, 7 - oldTop. From
            // 1, 2, 3 this gives top 2, front 6, with right unchanged at 3.
            int oldTop = diceTop;
            int oldFront = diceFront;
            diceTop = oldFront;
            diceFront = 7 - oldTop;
        }

        /// <summary>
        /// 下方向に転がす
        /// </summary>
        private void RollDown()
        {
            // Undoes RollUp: the old back, 7 - oldFront, becomes the top, and the old top becomes
            // the front. From 1, 2, 3 this gives top 5, front 1.
            int oldTop = diceTop;
            int oldFront = diceFront;
            diceTop = 7 - oldFront;
            diceFront = oldTop;
        }

        /// <summary>
        /// 左方向に転がす
        /// </summary>
        private void RollLeft()
        {
            // Turns the die around its front-back axis: the right face comes to the top and the
            // old bottom, 7 - oldTop, becomes the right. From 1, 2, 3 this gives top 3, right 6,
            // with front unchanged at 2.
            int oldTop = diceTop;
            int oldRight = diceRight;
            diceTop = oldRight;
            diceRight = 7 - oldTop;
        }

        /// <summary>
        /// 右方向に転がす
        /// </summary>
        private void RollRight()
        {
            // Undoes RollLeft: the old left, 7 - oldRight, comes to the top, and the old top
            // becomes the right. From 1, 2, 3 this gives top 4, right 1.
            int oldTop = diceTop;
            int oldRight = diceRight;
            diceTop = 7 - oldRight;
            diceRight = oldTop;
        }

        /// <summary>
        /// ダイスの向きをランダムに安定させる
        /// </summary>
        /// <param name="random"></param>
        private void RandomizeDiceOrientation(System.Random random)
        {
            // Resets to the 1, 2, 3 start before 50 random rolls, so the result doesn't depend on
            // the previous orientation; the rolls are drawn from the Random passed in.
            diceTop = 1;
            diceFront = 2;
            diceRight = 3;

            for (int i = 0; i < 50; i++)
            {
                switch (random.Next(4))
                {
                    case 0: RollUp(); break;
                    case 1: RollDown(); break;
                    case 2: RollLeft(); break;
                    case 3: RollRight(); break;
                }
            }
        }

        /// <summary>
        /// ダイスの移動、書き換え、特別な判定
        /// </summary>
        /// <param name="direction">移動方向</param>
        private void MoveDice(string direction)
        {
            // Ignores input once the game is cleared.
            if (isGameCleared) return;

            int newX = diceX;
            int newY = diceY;

            // Up and Down change the row index x, and Left and Right change the column index y;
            // any other string is ignored.
            switch (direction)
            {
                case "Up": newX--; break;
                case "Down": newX++; break;
                case "Left": newY--; break;
                case "Right": newY++; break;
                default: return;
            }

            // 範囲外なら移動しない
            if (newX < 0 || newX >= gridSize || newY < 0 || newY >= gridSize)
            {
                // A move off the board returns before counting or rolling, so neither moveCount
                // nor the die's faces change.
                return;
            }

            // 移動
            moveCount++;
            // The roll is applied only after the bounds check and in the same direction as the
            // position change, so orientation and position stay in step.
            switch (direction)
            {
                case "Up": RollUp(); break;
                case "Down": RollDown(); break;
                case "Left": RollLeft(); break;
                case "Right": RollRight(); break;
            }
            diceX = newX;
            diceY = newY;

            // 判定：下の面 ＝ 7 - diceTop
            int bottomFace = 7 - diceTop;
            // After the roll the bottom face is 7 - diceTop, and a tile is cleared only when its
            // value equals it; a non-matching tile stays on the board under the die.
            if (board[diceX, diceY] > 0 && board[diceX, diceY] == bottomFace)
            {
                // 対応タイルを消す
                board[diceX, diceY] = 0;
            }

            // UI更新
            UpdateGameStatus();
            // The redraw also refreshes the status. CheckClearCondition runs last so it sees the
            // final board.
            UpdateGameGridDisplay();
            CheckClearCondition();
        }

        /// <summary>
        /// ゲームクリアの判定を行う
        /// </summary>
        private void CheckClearCondition()
        {
            // タイルが残っているか全探索
            for (int y = 0; y < gridSize; y++)
            {
                for (int x = 0; x < gridSize; x++)
                {
                    // Returns at the first remaining tile, so OnGameCleared is reached only when
                    // every cell is 0.
                    if (board[x, y] > 0)
                    {
                        return; // まだ残っている
                    }
                }
            }

            OnGameCleared();
        }

        /// <summary>
        /// 残っているタイルの数を取得
        /// </summary>
        /// <returns>数値</returns>
        private int GetTargetCount()
        {
            // Counts every cell above 0 over the whole square board.
            int count = 0;
            for (int y = 0; y < gridSize; y++)
                for (int x = 0; x < gridSize; x++)
                    if (board[y, x] > 0)
                        count++;

            return count;
        }

        #endregion

        #region イベント

        /// <summary>
        /// キー入力処理
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">キー情報</param>
        protected override void GridGameBaseUserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // WASD and the arrow keys map to the same four directions. Handled is set only for
            // these keys, so other keys keep their normal routing.
            switch (e.Key)
            {
                case Key.W:
                case Key.Up:
                    MoveDice("Up");
                    e.Handled = true;
                    break;
                case Key.S:
                case Key.Down:
                    MoveDice("Down");
                    e.Handled = true;
                    break;
                case Key.A:
                case Key.Left:
                    MoveDice("Left");
                    e.Handled = true;
                    break;
                case Key.D:
                case Key.Right:
                    MoveDice("Right");
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// 方向ボタンクリック時の処理
        /// </summary>
        protected override void BtnArrow_Click(object sender, RoutedEventArgs e)
        {
            if (isGameCleared) return;
            // The button's Tag holds the direction string passed to MoveDice; a Tag that isn't a
            // string is ignored.
            if (sender is Button btn && btn.Tag is string dir)
            {
                MoveDice(dir);
                // Gives keyboard focus back to the control after the click so the keys keep
                // working.
                Focus();
            }
        }

        #endregion
    }
}

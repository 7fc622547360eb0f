/*
 * Runs a sliding-tile merge game on the base control's square board. StartNewGame picks a target
 * from the board size, clears the move counter and seeds two 2-tiles. Every arrow key or button
 * press goes through MoveTiles, which calls one of four Slide methods that compact and merge each
 * row or column of the shared board array in place. When a tile moved or merged, MoveTiles then
 * bumps the move count, checks for a tile at or above the target, spawns new 2-tiles unless the
 * game was just cleared, and redraws the whole grid. On a clear, the base OnGameCleared pulls the
 * move count through CalcScore to show it and save it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GoPuzz
{
    public class GravityNumberUserControl : GridGameBaseUserControl
    {
        /// <summary>
        /// Moves made since the last StartNewGame; shown in the score TextBlock and copied into the
        /// score by CalcScore when the game is cleared.
        /// </summary>
        private int moveCount = 0;
        /// <summary>
        /// Value a tile must reach to clear the game; StartNewGame reassigns it from gridSize, and
        /// it also picks out the winning tile for colouring.
        /// </summary>
        private int targetNumber = 128;
        /// <summary>
        /// The field initializers keep both value TextBlocks non-null, so later Text updates work
        /// even when UICreateAndAppendGameStatus exits early; that method replaces them with the
        /// ones it puts on screen.
        /// </summary>
        private TextBlock _ClearTargetValue = new TextBlock();
        private TextBlock _ScoreTargetValue = new TextBlock();

        public GravityNumberUserControl() : base("GravityNumber", "グラビティ・ナンバー", "#FFDCBAD9", "矢印ボタンで重力を操作し、目標の数まで数字を合体させよう！", "🎉 クリア！ スコア（手数）: {0}", true)
        {

        }

        protected override void UIInitialize()
        {
            // Base setup (colours and title) runs first, then the status row is built; both run
            // from Loaded via InitializeGame, before isInitialized is set.
            base.UIInitialize();
            UICreateAndAppendGameStatus();
        }

        /// <summary>
        /// Builds the status row as two equal star columns: column 0 shows the target and column 1
        /// the move count, each as a label plus a value TextBlock held in a field. Each style is
        /// applied only when the named resource exists in the application, so a missing resource
        /// leaves default text styling.
        /// </summary>
        private void UICreateAndAppendGameStatus()
        {
            if (GrGameStatus == null) return;

            // スコア領域のカラム定義
            GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // クリア目標
            StackPanel spClearTarget = new StackPanel();
            Grid.SetColumn(spClearTarget, 0);

            if (Application.Current.TryFindResource("ClearTarget") is Style stClearTarget)
            {
                spClearTarget.Style = stClearTarget;
            }

            TextBlock txtbClearTargetLabel = new TextBlock { Text = "クリア目標：" };
            if (Application.Current.TryFindResource("ClearTargetLabel") is Style stClearTargetLabel)
            {
                txtbClearTargetLabel.Style = stClearTargetLabel;
            }

            // Shows 0 until StartNewGame writes the real target.
            _ClearTargetValue = new TextBlock { Name = "TxtClearTarget", Text = "0"};
            if (Application.Current.TryFindResource("ClearTargetValue") is Style stClearTargetValue)
            {
                _ClearTargetValue.Style = stClearTargetValue;
            }

            spClearTarget.Children.Add(txtbClearTargetLabel);
            spClearTarget.Children.Add(_ClearTargetValue);
            
            // スコア
            StackPanel spScoreTarget = new StackPanel();
            Grid.SetColumn(spScoreTarget, 1);
            if (Application.Current.TryFindResource("ScoreTarget") is Style stScoreTarget)
            {
                spScoreTarget.Style = stScoreTarget;
            }
            
            TextBlock txtbScoreTargetLabel = new TextBlock { Text = "手数：" };
            if (Application.Current.TryFindResource("ScoreTargetLabel") is Style stScoreTargetLabel)
            {
                txtbScoreTargetLabel.Style = stScoreTargetLabel;
            }
            
            _ScoreTargetValue = new TextBlock { Name = "TxtScoreTarget", Text="0"};
            if (Application.Current.TryFindResource("ScoreTargetValue") is Style stScoreTargetValue)
            {
                _ScoreTargetValue.Style = stScoreTargetValue;
            }

            spScoreTarget.Children.Add(txtbScoreTargetLabel);
            spScoreTarget.Children.Add(_ScoreTargetValue);

            GrGameStatus.Children.Add(spClearTarget);
            GrGameStatus.Children.Add(spScoreTarget);
        }

        protected override void StartNewGame()
        {
            base.StartNewGame();
            // Mirrors the base guard, so nothing below runs until Loaded has built the UI.
            if (!isInitialized) return;

            // Larger boards get higher targets: 5→128, 7→512, 9→1024, 11→2048; any other size
            // falls back to 128.
            switch (gridSize)
            {
                case 5:
                    targetNumber = 128;
                    break;
                case 7:
                    targetNumber = 512;
                    break;
                case 9:
                    targetNumber = 1024;
                    break;
                case 11:
                    targetNumber = 2048;
                    break;
                default:
                    targetNumber = 128;
                    break;
            }

            if (_ClearTargetValue != null) _ClearTargetValue.Text = targetNumber.ToString();

            moveCount = 0;
            if (_ScoreTargetValue != null) _ScoreTargetValue.Text = moveCount.ToString();
            // Starts from a fresh all-zero board of the current size, then places two 2-tiles on
            // two different random empty cells, because the second call only sees cells that are
            // still empty.
            board = new int[gridSize, gridSize];
            SpawnNewTile();
            SpawnNewTile();

            UpdateGameGridDisplay();
            // Takes keyboard focus so the KeyDown handler receives arrow and WASD keys right away.
            this.Focus();
        }

        /// <summary>
        /// Rebuilds every tile from scratch on each call, adding Borders in row-major order. The
        /// UniformGrid, whose Rows and Columns the base sets to gridSize, places child n at row n /
        /// gridSize and column n % gridSize.
        /// </summary>
        private void UpdateGameGridDisplay()
        {
            if (UGrGameGrid == null) return;

            UGrGameGrid.Children.Clear();

            for (int row = 0; row < gridSize; row++)
            {
                for (int col = 0; col < gridSize; col++)
                {
                    int value = board[row, col];

                    Border tileBorder = new Border
                    {
                        Margin = new Thickness(2),
                        CornerRadius = new CornerRadius(4),
                        Background = GetTileBackground(value),
                    };

                    // Base font per board size; 9 and any unlisted size share 16.
                    int baseFontSize;
                    switch (gridSize)
                    {
                        case 5: baseFontSize = 26; break;
                        case 7: baseFontSize = 20; break;
                        case 9: baseFontSize = 16; break;
                        case 11: baseFontSize = 12; break;
                        default: baseFontSize = 16; break;
                    }
                    double fontSize = baseFontSize;

                    if (value > 0)
                    {
                        string text = value.ToString();
                        // Three-digit values shrink to 85% and longer ones to 70%; on a 5×5 board,
                        // 128 gets 26 × 0.85 = 22.1.
                        if (text.Length == 3)
                        {
                            fontSize *= 0.85;
                        }
                        else if (text.Length >= 4)
                        {
                            fontSize *= 0.7; // 1024以上の場合は大幅縮小で枠から切れないようにする
                        }
                    }

                    // Empty cells (0) get an empty string, so only their background shows.
                    TextBlock valueText = new TextBlock
                    {
                        Text = value > 0 ? value.ToString() : "",
                        FontSize = fontSize,
                        FontWeight = FontWeights.Bold,
                        Foreground = GetTileForeground(value),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    tileBorder.Child = valueText;
                    UGrGameGrid.Children.Add(tileBorder);
                }
            }
        }


        protected override void CalcScore()
        {
            // The score is the move count. The base OnGameCleared calls this before ClearEffect
            // formats it into the clear message and RegisterScore saves it under the current
            // gridSize.
            scoreManager.currentScore = moveCount;
        }

        protected override Action? GetScoreBoardBackAction()
        {
            // Gives the scoreboard a way back to this game; it is null when the control is not
            // hosted in MainWindow.
            if (Window.GetWindow(this) is MainWindow mainWin)
            {
                return mainWin.ShowGravityNumber;
            }
            return null;
        }

        protected override System.Windows.Media.Brush GetImageColorBrush()
        {
            // Turns the constructor's colour code into a brush for the scoreboard, falling back to
            // black when the conversion does not give a Brush.
            BrushConverter bc = new BrushConverter();
            if (bc.ConvertFromString(imageColor) is System.Windows.Media.Brush brush)
            {
                return brush;
            }
            return System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// Collects every zero cell and puts a 2 on one of them, picked uniformly with
        /// Random.Shared. On a full board nothing happens, so spawning never overwrites a tile.
        /// </summary>
        private void SpawnNewTile()
        {
            List<(int r, int c)> emptyCells = new List<(int r, int c)>();
            for (int row = 0; row < gridSize; row++)
            {
                for (int col = 0; col < gridSize; col++)
                {
                    if (board[row, col] == 0) emptyCells.Add((row, col));
                }
            }

            if (emptyCells.Count > 0)
            {
                var pick = emptyCells[Random.Shared.Next(emptyCells.Count)];
                board[pick.r, pick.c] = 2;
            }
        }

        private Brush GetTileBackground(int value)
        {
            // Once the game is cleared, the tile equal to the target turns green. Tiles start at 2
            // and only double, so the first value to reach a power-of-two target equals it
            // exactly.
            if (isGameCleared && value == targetNumber)
            {
                return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2E7D32"));
            }

            // Values with no entry here, such as 4096, use the dark default.
            string colorCode = value switch
            {
                0 => "#4F4F4F",
                2 => "#EEE4DA",
                4 => "#EDE0C8",
                8 => "#F2B179",
                16 => "#F59563",
                32 => "#F67C5F",
                64 => "#F65E3B",
                128 => "#EDCF72",
                256 => "#EDCC61",
                512 => "#EDC850",
                1024 => "#EDC53F",
                2048 => "#EDC22E",
                _ => "#3C3A32"
            };
            return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorCode));
        }

        private Brush GetTileForeground(int value)
        {
            bool isClearBlock = isGameCleared && value == targetNumber;
            // White text goes on the winning tile and on values above 4; 2 and 4 get dark grey
            // text.
            if (isClearBlock || value > 4) return System.Windows.Media.Brushes.White;
            return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#776E65"));
        }

        /// <summary>
        /// Returns true if any cell changed. Each row is compacted toward column 0, and adjacent
        /// equal values merge starting from the leading edge. The i++ skips the partner, so a
        /// merged tile does not merge again in the same move. Example: [2,2,2,0,4] compacts to
        /// [2,2,2,4], merges to [4,2,4] and pads to [4,2,4,0,0]; [2,2,4] gives [4,4], not [8].
        /// </summary>
        private bool SlideLeft()
        {
            bool moved = false;
            for (int row = 0; row < gridSize; row++)
            {
                List<int> line = new List<int>();
                for (int col = 0; col < gridSize; col++) if (board[row, col] != 0) line.Add(board[row, col]);

                List<int> newLine = new List<int>();
                for (int i = 0; i < line.Count; i++)
                {
                    if (i + 1 < line.Count && line[i] == line[i + 1])
                    {
                        newLine.Add(line[i] * 2);
                        i++;
                    }
                    else
                    {
                        newLine.Add(line[i]);
                    }
                }
                while (newLine.Count < gridSize) newLine.Add(0);

                for (int col = 0; col < gridSize; col++)
                {
                    if (board[row, col] != newLine[col])
                    {
                        board[row, col] = newLine[col];
                        moved = true;
                    }
                }
            }
            return moved;
        }

        private bool SlideRight()
        {
            bool moved = false;
            for (int row = 0; row < gridSize; row++)
            {
                List<int> line = new List<int>();
                // Reading right to left makes column gridSize-1 the leading edge, so merges pair
                // up from the right.
                for (int col = gridSize - 1; col >= 0; col--) if (board[row, col] != 0) line.Add(board[row, col]);

                List<int> newLine = new List<int>();
                for (int i = 0; i < line.Count; i++)
                {
                    if (i + 1 < line.Count && line[i] == line[i + 1])
                    {
                        newLine.Add(line[i] * 2);
                        i++;
                    }
                    else
                    {
                        newLine.Add(line[i]);
                    }
                }
                while (newLine.Count < gridSize) newLine.Add(0);

                for (int col = gridSize - 1; col >= 0; col--)
                {
                    // newLine index k goes back to column gridSize-1-k. Example on 5×5:
                    // [2,0,2,4,4] reads as [4,4,2,2], merges to [8,4] and is written back as
                    // [0,0,0,4,8].
                    int val = newLine[gridSize - 1 - col];
                    if (board[row, col] != val)
                    {
                        board[row, col] = val;
                        moved = true;
                    }
                }
            }
            return moved;
        }

        /// <summary>
        /// Same compact-and-merge as SlideLeft, applied to each column toward row 0.
        /// </summary>
        private bool SlideUp()
        {
            bool moved = false;
            for (int col = 0; col < gridSize; col++)
            {
                List<int> line = new List<int>();
                for (int row = 0; row < gridSize; row++) if (board[row, col] != 0) line.Add(board[row, col]);

                List<int> newLine = new List<int>();
                for (int i = 0; i < line.Count; i++)
                {
                    if (i + 1 < line.Count && line[i] == line[i + 1])
                    {
                        newLine.Add(line[i] * 2);
                        i++;
                    }
                    else
                    {
                        newLine.Add(line[i]);
                    }
                }
                while (newLine.Count < gridSize) newLine.Add(0);

                for (int row = 0; row < gridSize; row++)
                {
                    if (board[row, col] != newLine[row])
                    {
                        board[row, col] = newLine[row];
                        moved = true;
                    }
                }
            }
            return moved;
        }

        private bool SlideDown()
        {
            bool moved = false;
            for (int col = 0; col < gridSize; col++)
            {
                List<int> line = new List<int>();
                // The bottom row is the leading edge; newLine index k is written back to row
                // gridSize-1-k, as in SlideRight.
                for (int row = gridSize - 1; row >= 0; row--) if (board[row, col] != 0) line.Add(board[row, col]);

                List<int> newLine = new List<int>();
                for (int i = 0; i < line.Count; i++)
                {
                    if (i + 1 < line.Count && line[i] == line[i + 1])
                    {
                        newLine.Add(line[i] * 2);
                        i++;
                    }
                    else
                    {
                        newLine.Add(line[i]);
                    }
                }
                while (newLine.Count < gridSize) newLine.Add(0);

                for (int row = gridSize - 1; row >= 0; row--)
                {
                    int val = newLine[gridSize - 1 - row];
                    if (board[row, col] != val)
                    {
                        board[row, col] = val;
                        moved = true;
                    }
                }
            }
            return moved;
        }

        /// <summary>
        /// Takes one of the direction strings that the arrow buttons use as Tag values and that the
        /// key handler passes. Any other string, or a direction in which no tile moves or merges,
        /// leaves moved false and changes nothing.
        /// </summary>
        private void MoveTiles(string direction)
        {
            bool moved = false;

            switch (direction)
            {
                case "Left":
                    moved = SlideLeft();
                    break;
                case "Right":
                    moved = SlideRight();
                    break;
                case "Up":
                    moved = SlideUp();
                    break;
                case "Down":
                    moved = SlideDown();
                    break;
            }

            if (moved)
            {
                moveCount++;
                _ScoreTargetValue.Text = moveCount.ToString();

                // The win check runs before spawning, so a cleared board is drawn exactly as the
                // winning move left it.
                CheckWinCondition();
                if (!isGameCleared)
                {
                    // New tiles per move grow with board size: 5→1, 7→2, 9→3, 11→4; for example,
                    // (9 - 5) / 2 + 1 = 3.
                    int cnt = (gridSize - 5) / 2 + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        SpawnNewTile();
                    }
                }
                UpdateGameGridDisplay();
            }
        }

        /// <summary>
        /// Stops at the first cell at or above the target, so OnGameCleared runs at most once per
        /// check; it sets isGameCleared, which blocks further input.
        /// </summary>
        private void CheckWinCondition()
        {
            for (int row = 0; row < gridSize; row++)
            {
                for (int col = 0; col < gridSize; col++)
                {
                    if (board[row, col] >= targetNumber)
                    {
                        OnGameCleared();
                        return;
                    }
                }
            }
        }

        protected override void BtnArrow_Click(object sender, RoutedEventArgs e)
        {
            // After a clear, the arrow buttons do nothing until StartNewGame resets the flag.
            if (isGameCleared) return;

            if (sender is Button btn && btn.Tag is string direction)
            {
                MoveTiles(direction);
                // Hands focus back from the button to this control so keyboard input keeps
                // reaching its KeyDown handler.
                this.Focus();
            }
        }

        protected override void GridGameBaseUserControl_KeyDown(object? sender, KeyEventArgs e)
        {
            // Ignores keys before Loaded has finished setup and after a clear.
            if (!isInitialized || isGameCleared) return;

            bool handled = true;
            switch (e.Key)
            {
                case Key.W:
                case Key.Up:
                    MoveTiles("Up");
                    break;
                case Key.S:
                case Key.Down:
                    MoveTiles("Down");
                    break;
                case Key.A:
                case Key.Left:
                    MoveTiles("Left");
                    break;
                case Key.D:
                case Key.Right:
                    MoveTiles("Right");
                    break;
                default:
                    handled = false;
                    break;
            }

            // Only the eight mapped keys are marked handled; other keys keep routing as usual.
            if (handled)
            {
                e.Handled = true;
            }
        }
    }
}

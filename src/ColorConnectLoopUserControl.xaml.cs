/*
 * Runs a tile-rotation loop puzzle on a square WPF grid. StartNewGame grows a random closed path
 * with BuildRandomLoop, gives each path cell a straight or corner shape in tileBoard and fills the
 * other cells with random shapes. UpdateGameGridDisplay then copies that board into the integer
 * tileTypes/tileAngles arrays, scrambles the angles and builds one button per cell. Each click
 * adds 90 degrees to a cell's angle and animates the turn; afterwards CheckClear searches the tile
 * connections for a closed cycle. The search stores the longest chain it walked in maxPathLength
 * for the status text, and a found cycle goes into loopTiles, which supplies the score and the
 * cells ClearEffect recolors. Generation indexes tileBoard as [x, y], while display, clicks and
 * the cycle search use [row, column].
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GoPuzz
{
    public class ColorConnectLoopUserControl : GridGameBaseUserControl
    {
        // ----- UIの要素 -----
        private TextBlock _ScoreTargetValue = new TextBlock();

        // ----- ゲーム専用変数 -----
        private int[,] tileAngles;
        /// <summary>
        /// tileAngles and tileTypes are both indexed [row, column] and are allocated only by
        /// MapTileBoardToLegacyArrays. Angles stay at 0, 90, 180 or 270 because every change adds
        /// multiples of 90 and wraps with % 360, and GetExits returns no exits for any other value.
        /// </summary>
        private int[,] tileTypes; // 0:Straight(|), 1:Corner(┐)
        /// <summary>
        /// Set while a rotation animation runs. Tile_Click ignores every click until the Completed
        /// handler clears it, so only one tile turns at a time and CheckClear sees settled angles.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Cells of the cycle CheckClear found, as Point(row, column); it stays null until a cycle
        /// is found, and CalcScore reports 0 in that case.
        /// </summary>
        private List<Point> loopTiles;
        /// <summary>
        /// Length of the longest chain of connected tiles walked by the last CheckClear, shown in
        /// the status panel; StartNewGame resets it to 0.
        /// </summary>
        private int maxPathLength = 0;

        // アルゴリズム
        private readonly int[] dx = { 0, 1, 0, -1 };
        /// <summary>
        /// Direction numbering shared with GetDirection, DetermineTileType, GetExits and FindLoop:
        /// 0 up, 1 right, 2 down, 3 left. (d + 1) % 4 turns clockwise, (d + 3) % 4 turns
        /// counter-clockwise and (d + 2) % 4 reverses.
        /// </summary>
        private readonly int[] dy = { -1, 0, 1, 0 };
        /// <summary>
        /// Chance that AdvancePath keeps going straight once its forced straight steps are used up;
        /// higher values give longer straight runs.
        /// </summary>
        private readonly double straightProbability = 0.7;
        /// <summary>
        /// Straight count AdvancePath needs before it may turn. The counter is 1 right after a
        /// turn, so each turn is followed by at least one forced straight step when that cell is
        /// free.
        /// </summary>
        private readonly int minStraightStepsAfterTurn = 2;

        // ループ生成用のタイル盤面
        // tileBoard から tileTypes・tileAngles にマッピングする。
        private Tile[,] tileBoard = new Tile[0,0];


        /// <summary>
        /// Shapes a generated cell can take, named by the sides a corner joins. None marks a cell
        /// no path touches; FillEmptyTilesWithDummy replaces it before display.
        /// </summary>
        private enum TileType
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 3,
            BottomRight = 4,
            Horizontal = 5,
            Vertical = 6
        }

        /// <summary>
        /// Mutable holder so ApplyPathToTiles and FillEmptyTilesWithDummy can set a cell's type in
        /// place; GenerateSolvablePuzzle creates one per cell before a loop is applied.
        /// </summary>
        private class Tile
        {
            public TileType Type { get; set; }
        }

        // ループ生成時の経路上の座標
        private class PathNode
        {
            public int X { get; set; }
            public int Y { get; set; }
            public PathNode(int x, int y) { X = x; Y = y; }
        }

        /// <summary>
        /// CORE Initialization
        /// GridGameBaseUserControl　の初期化前に基本値を上書きする
        /// </summary>
        public ColorConnectLoopUserControl() : base(
            _gameTitle: "ColorConnectLoop",
            _gameDisplayTitle: "カラー・コネクト・ループ",
            _imageColor: "#FFECC59F",
            _rulesText: "マスをクリックして回転させ、線を繋げて輪を作ろう！",
            _gameClearText: "🎉 クリア！ スコア（輪の長さ）: {0}",
            isAscending: false
        )
        {
            // 基底のgridOutsideHeightをここで調整
            this.gridOutsideHeight = 350;
        }

        /// <summary>
        /// UI Initialization
        /// CORE Initialization の後に実行される
        /// ボタン類を消して、上部ステータス画面を調整する
        /// </summary>
        protected override void UIInitialize()
        {
            // The base layout is built first, because the lines below change it.
            base.UIInitialize();

            GrGameButtonContainer.Visibility = Visibility.Collapsed;
            int butnRowIndex = Grid.GetRow(GrGameButtonContainer);
            // If the row has a fixed or star height, collapsing the container alone keeps the
            // space reserved; a zero height releases it to the other rows.
            MainContainer.RowDefinitions[butnRowIndex].Height = new GridLength(0);

            UICreateAndAppendGameStatus();
        }

        /// <summary>
        /// UI Initialization - Status
        /// GrGameStatus に行を追加する
        /// </summary>
        private void UICreateAndAppendGameStatus()
        {
            // Without a status grid nothing is added, but the field keeps its unattached
            // TextBlock, so UpdateGameStatus can still write to it.
            if (GrGameStatus == null) return;

            // 既存の子要素をクリアしてから列を追加する。
            GrGameStatus.Children.Clear();
            // A single star column holds the one panel built below, which is placed in column 0.
            GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });



            StackPanel SpScoreTarget = new StackPanel(); 
            Grid.SetColumn(SpScoreTarget, 0);

            TextBlock TxtScoreTargetLabel = new TextBlock() { Text = "繋がった線の最大長：" };
            _ScoreTargetValue = new TextBlock() { Name = "TxtScoreTargetValue", Text = "0" };




            // Each style is applied only when the application resources define it; otherwise the
            // element keeps its default look.
            if (Application.Current.TryFindResource("ScoreTarget") is Style scorePanelStyle)
                SpScoreTarget.Style = scorePanelStyle;
            if (Application.Current.TryFindResource("ScoreTargetLabel") is Style labelStyle)
                TxtScoreTargetLabel.Style = labelStyle;
            if (Application.Current.TryFindResource("ScoreTargetValue") is Style valueStyle)
                _ScoreTargetValue.Style = valueStyle;

            SpScoreTarget.Children.Add(TxtScoreTargetLabel);
            SpScoreTarget.Children.Add(_ScoreTargetValue);

            GrGameStatus.Children.Add(SpScoreTarget);
        }

        /// <summary>
        /// Game Initialization
        /// 新しいゲームを開始する
        /// </summary>
        protected override void StartNewGame()
        {
            // When the base call leaves isInitialized false, no puzzle is built.
            base.StartNewGame();
            if (!isInitialized) return;

            // The order matters: the puzzle is generated into tileBoard before
            // UpdateGameGridDisplay maps and draws it. The status shows 0 until the first click
            // runs CheckClear.
            maxPathLength = 0;
            GenerateSolvablePuzzle(); // ぐるぐるループ作成アルゴリズム
            UpdateGameStatus();
            UpdateGameGridDisplay();
        }

        /// <summary>
        /// Game Refresh
        /// 繋がった線の最大長の表示を更新する
        /// </summary>
        protected override void UpdateGameStatus()
        {
            _ScoreTargetValue.Text = maxPathLength.ToString();
        }

        protected override void UpdateGameGridDisplay()
        {
            base.UpdateGameGridDisplay();

            // Copies the Tile references into a fresh array of the current gridSize, so tileBoard
            // must already be at least gridSize by gridSize.
            Tile[,] incomingBoard = new Tile[gridSize, gridSize];
            for (int x = 0; x < gridSize; x++)
            {
                for (int y = 0; y < gridSize; y++)
                {
                    incomingBoard[x, y] = tileBoard[x, y];
                }
            }
            // After mapping, each cell holds its shape at the angle it had in the generated board.
            MapTileBoardToLegacyArrays(incomingBoard);

            // タイルのアングルを設定
            for (int y = 0; y < gridSize; y++)
            {
                for (int x = 0; x < gridSize; x++)
                {
                    // 開始時にランダムに回転を与える
                    int rotations = Random.Shared.Next(1, 4); // 90, 180, 270のどれか
                    // Adding 1 to 3 quarter turns means no tile starts at its mapped angle; for
                    // example, a corner at 270 plus 2 turns becomes (270 + 180) % 360 = 90. A
                    // straight tile turned by 180 still shows the same shape. Clicking reaches all
                    // four angles, so solvability depends only on which cells are straight and
                    // which are corners.
                    tileAngles[y, x] = (tileAngles[y, x] + rotations * 90) % 360;
                }
            }

            // タイルの表示セットを始める
            for (int y = 0; y < gridSize; y++)
            {
                for (int x = 0; x < gridSize; x++)
                {
                    // 角丸のスタイルを定義
                    Style btnStyle = new Style(typeof(Button));
                    btnStyle.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));


                    // The Tag stores Point(row, column); Tile_Click and ClearEffect read X as the
                    // row and Y as the column.
                    Button cellBtn = new Button
                    {
                        Margin = new Thickness(2),
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7ED")),
                        BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FED7AA")),
                        BorderThickness = new Thickness(1),
                        Tag = new Point(y, x),
                        Style = btnStyle
                    };

                    Grid cell = CreateTileImage(tileTypes[y, x], tileAngles[y, x]);
                    cellBtn.Content = cell;
                    cellBtn.Click += Tile_Click;
                    // Buttons are added row by row, so child index row * gridSize + column
                    // identifies a cell; ClearEffect relies on this order.
                    UGrGameGrid.Children.Add(cellBtn);
                }
            }
        }

        /// <summary>
        /// スコア（輪の長さ）を計算する
        /// </summary>
        protected override void CalcScore()
        {
            // The score is the number of cells in the found cycle; for example, a ring of 8 tiles
            // around one center cell scores 8.
            scoreManager.currentScore = loopTiles != null ? loopTiles.Count : 0;
        }

        protected override void ClearEffect()
        {
            base.ClearEffect();
            // Nothing is recolored before the grid exists.
            if (!isInitialized || UGrGameGrid == null) return;

            if (loopTiles != null)
            {
                // A set turns each per-cell membership test into a lookup instead of a scan of the
                // list.
                var hs = new HashSet<Point>(loopTiles);
                int i = 0;
                for (int y = 0; y < gridSize; y++)
                {
                    for (int x = 0; x < gridSize; x++)
                    {
                        // i walks the buttons in the same row-major order they were added, so it
                        // stays aligned with (y, x).
                        Button btn = (Button)UGrGameGrid.Children[i];
                        if (hs.Contains(new Point(y, x)))
                        {
                            if (btn.Content is Grid g)
                            {
                                foreach (var child in g.Children)
                                {
                                    // Only the line stroke changes; the button background and
                                    // border keep their colors.
                                    if (child is Path p) p.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#10B981")); // success
                                }
                            }
                        }
                        i++;
                    }
                }
            }
        }

        protected override Action? GetScoreBoardBackAction()
        {
            // Returns the MainWindow method that reopens this game, or null when the control is
            // hosted in any other window.
            if (Window.GetWindow(this) is MainWindow mw)
                return mw.ShowColorConnectLoop;
            return null;
        }

        protected override Brush GetImageColorBrush()
        {
            BrushConverter conv = new BrushConverter(); 
            // Falls back to black when the imageColor string does not convert to a Brush.
            if (conv.ConvertFromString(imageColor) is Brush b) return b;
            return Brushes.Black;
        }




        // ==============================================
        // 以下はすべてゲーム固有のロジックとアルゴリズム。
        // ==============================================
        private void GenerateSolvablePuzzle()
        {
            // Tries up to 100 random loops. A loop counts only with more than 4 cells, which rules
            // out the smallest 2 by 2 ring.
            bool validLoopFound = false;
            int maxRetries = 100;
            int retryCount = 0;

            while (!validLoopFound && retryCount < maxRetries)
            {
                retryCount++;
                // Every attempt starts from a fresh board of None tiles, so no shape from a failed
                // attempt carries over.
                tileBoard = new Tile[gridSize, gridSize];
                for (int y = 0; y < gridSize; y++)
                    for (int x = 0; x < gridSize; x++)
                        tileBoard[x, y] = new Tile();

                var loop = BuildRandomLoop();

                if (loop != null && loop.Count > 4)
                {
                    // Path cells get their shapes first; only cells still None then receive random
                    // shapes.
                    ApplyPathToTiles(loop);
                    FillEmptyTilesWithDummy();
                    validLoopFound = true;
                }
            }

            if (!validLoopFound)
            {
                // This runs only after all attempts fail. It writes a fixed ring into the cells of
                // tileBoard with indices 1 to 3, which every board size of 5 or more holds.
                GenerateFallbackPuzzle();
            }
        }

        private List<PathNode> BuildRandomLoop()
        {
            // 経路の占有状態を記憶する配列（0:空き, 1:経路A, 2:経路B, 3:始点）
            int[,] boardMap = new int[gridSize, gridSize];

            // スタートの決定
            int startX = random.Next(gridSize);
            // The start cell is uniform over the grid; boardMap and the paths use [x, y].
            int startY = random.Next(gridSize);

            // 始点から2本の経路（A・B）を逆回りに伸ばし、最後に合流させてループを作る
            int dTop = startY;
            int dBottom = (gridSize - 1) - startY;
            int dLeft = startX;
            int dRight = (gridSize - 1) - startX;
            // The nearest edge sets the starting direction, with ties resolved in the order top,
            // right, bottom, left. For example, start (1, 4) on a 6 by 6 grid gives top 4, bottom
            // 1, left 1 and right 4, so bottom wins (direction 2).
            int minDist = Math.Min(Math.Min(dTop, dBottom), Math.Min(dLeft, dRight));

            int initialDir; // 始点から最も近い外周の方向
            if (minDist == dTop) initialDir = 0;
            else if (minDist == dRight) initialDir = 1;
            else if (minDist == dBottom) initialDir = 2;
            else initialDir = 3;

            // The two paths leave at right angles to that direction and away from each other; for
            // direction 2, path A heads left (3) and path B heads right (1).
            int initialDirA = (initialDir + 1) % 4; // 経路Aの初期方向（時計回り）
            int initialDirB = (initialDir + 3) % 4; // 経路Bの初期方向（反時計回り）

            var pathA = new List<PathNode> { new PathNode(startX, startY) };
            var pathB = new List<PathNode> { new PathNode(startX, startY) };

            // Marking the start with 3 keeps both growing paths off it; the merge phase treats it
            // as a target.
            boardMap[startX, startY] = 3; // 始点
            bool aFinished = false, bFinished = false;
            // Both straight counters start at the threshold, so neither path is forced straight on
            // its first step.
            int dA = initialDirA, dB = initialDirB, sA = minStraightStepsAfterTurn, sB = minStraightStepsAfterTurn;

            while (!aFinished || !bFinished)
            {
                // The paths grow one cell each in turn, A then B, until each has no free neighbor.
                // A finished path stops while the other keeps growing, and both mark boardMap, so
                // they never overlap.
                if (!aFinished) aFinished = !AdvancePath(pathA, 1, ref dA, ref sA, boardMap, true);
                if (!bFinished) bFinished = !AdvancePath(pathB, 2, ref dB, ref sB, boardMap, false);
            }

            // 経路Aの終点を経路Bの終点に向けて進め、合流させるフェーズ

            bool merged = false;
            int merge_iter = 0;
            // Caps the merge walk; if path A neither reaches path B nor ends next to it within 500
            // steps, the attempt returns null.
            const int MERGE_LIMIT = 500;

            while (!merged && merge_iter < MERGE_LIMIT)
            {
                merge_iter++;
                PathNode a = pathA[pathA.Count - 1];
                // Success when the two path ends are orthogonal neighbors (Manhattan distance 1),
                // so the joined list has neighboring cells throughout.
                PathNode b = pathB[pathB.Count - 1];

                // 距離1 (隣接)チェック -> 完了
                if (Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) == 1)
                {
                    merged = true;
                    break;
                }

                // Candidates are all in-bounds neighbors, occupied or not; occupied cells are
                // handled after the choice.
                List<int> available = new List<int>();
                for (int i = 0; i < 4; i++)
                {
                    int nx = a.X + dx[i], ny = a.Y + dy[i];
                    if (nx >= 0 && nx < gridSize && ny >= 0 && ny < gridSize) // 範囲チェック
                    {
                        available.Add(i);
                    }
                }

                // 移動可能な隣接マスがゼロになってしまったらひとつ戻ってやり直し
                if (available.Count == 0)
                {
                    // Steps back one cell and frees it; if only the start remains, the attempt is
                    // abandoned.
                    if (pathA.Count > 1)
                    {
                        boardMap[a.X, a.Y] = 0;
                        pathA.RemoveAt(pathA.Count - 1);
                    }
                    else return null;
                }
                else
                {
                    int dir = available[0];//ここで初期方向を定義
                    int bestDist = int.MaxValue;

                    // 経路Bの終点に最も近づく方向を選ぶ
                    foreach (int d in available)
                    {
                        int nx = a.X + dx[d], ny = a.Y + dy[d];
                        int dist = Math.Abs(nx - b.X) + Math.Abs(ny - b.Y);//ここではA/Bで距離計算
                        // Picks the neighbor closest to B's end by Manhattan distance. Neighbors
                        // differ by at most 2, so the 100 penalty makes a path-A cell win only
                        // when every neighbor is on path A. Ties keep the earliest direction in 0
                        // to 3 order.
                        if (boardMap[nx, ny] == 1) dist += 100; // 自分の経路に戻る方向は避ける
                        if (dist < bestDist) { bestDist = dist; dir = d; }
                    }

                    int nextX = a.X + dx[dir], nextY = a.Y + dy[dir];
                    int neighborCell = boardMap[nextX, nextY];

                    if (neighborCell == 0) // 空きマス
                    {
                        // A free cell extends path A and is claimed with id 1.
                        pathA.Add(new PathNode(nextX, nextY));
                        boardMap[nextX, nextY] = 1;
                    }
                    else if (neighborCell == 1) // 自己衝突
                    {
                        // Walking into its own path cuts A back to the cell it hit and frees every
                        // later cell, dropping the detour; the next step continues from that cell.
                        int selfIndex = pathA.FindIndex(n => n.X == nextX && n.Y == nextY);//目の前の自己衝突Blockで判定
                        if (selfIndex >= 0)
                        {
                            for (int i = selfIndex + 1; i < pathA.Count; i++) boardMap[pathA[i].X, pathA[i].Y] = 0;
                            pathA.RemoveRange(selfIndex + 1, pathA.Count - (selfIndex + 1));
                        }
                    }
                    else if (neighborCell == 2 || neighborCell == 3) // 行先が経路Bか始点に当たったので合流処理
                    {
                        // Hitting path B or the start trims B back to the hit cell and frees the
                        // rest, so B's new end is next to A's end. Hitting the start leaves B as
                        // just the start, and the loop is path A alone.
                        int targetIndex = pathB.FindIndex(n => n.X == nextX && n.Y == nextY);
                        if (targetIndex >= 0)
                        {
                            // Triming処理
                            for (int i = targetIndex + 1; i < pathB.Count; i++)
                            {
                                boardMap[pathB[i].X, pathB[i].Y] = 0;
                            }
                            pathB.RemoveRange(targetIndex + 1, pathB.Count - (targetIndex + 1));
                            merged = true;
                            break;
                        }
                    }
                }
            }

            // ループの作成・合流完了チェック
            if (!merged) return null;

            var totalLoop = new List<PathNode>();
            for (int i = 0; i < pathA.Count; i++) totalLoop.Add(pathA[i]);
            // Joins A forward with B backward and skips B's first node, which is the start already
            // at the front. For example, A = S,a1,a2 and B = S,b1,b2 give S,a1,a2,b2,b1, where b1
            // is next to S, so the list wraps into a cycle.
            for (int i = pathB.Count - 1; i >= 1; i--) totalLoop.Add(pathB[i]);

            return totalLoop;
        }

        private bool AdvancePath(List<PathNode> path, int pathId, ref int currentDir, ref int straightCounter, int[,] boardMap, bool isPathA)
        {
            // Free neighbors are in-bounds cells with boardMap 0, so a path never revisits a cell
            // or crosses the other path.
            PathNode curr = path[path.Count - 1];
            List<int> available = new List<int>();

            for (int i = 0; i < 4; i++)
            {
                int nx = curr.X + dx[i], ny = curr.Y + dy[i];
                if (nx >= 0 && nx < gridSize && ny >= 0 && ny < gridSize && boardMap[nx, ny] == 0)
                    available.Add(i);
            }

            // False tells the caller this path is finished; nothing is added.
            if (available.Count == 0) return false;

            int nextD = -1;
            // Priority order: straight while the counter is below the minimum; then straight with
            // straightProbability; otherwise a turn to this path's side (A clockwise, B
            // counter-clockwise); and if that cell is taken, any free direction at random.
            if (straightCounter < minStraightStepsAfterTurn && available.Contains(currentDir)) nextD = currentDir;
            else if (available.Contains(currentDir) && random.NextDouble() < straightProbability) nextD = currentDir;
            else
            {
                int turnDir = isPathA ? ((currentDir + 1) % 4) : ((currentDir + 3) % 4);
                nextD = available.Contains(turnDir) ? turnDir : available[random.Next(available.Count)];
            }

            int nextX = curr.X + dx[nextD], nextY = curr.Y + dy[nextD];
            path.Add(new PathNode(nextX, nextY));
            boardMap[nextX, nextY] = pathId;
            // The counter counts cells moved in the current direction: a straight step adds 1 and
            // a turn restarts it at 1.
            straightCounter = (nextD == currentDir) ? straightCounter + 1 : 1;
            currentDir = nextD;
            return true;
        }

        private void ApplyPathToTiles(List<PathNode> loop)
        {
            int n = loop.Count;
            for (int i = 0; i < n; i++) // タイルの形状決定ループ
            {
                // Indices wrap, so the first cell's predecessor is the last cell and the last
                // cell's successor is the first, closing the loop.
                PathNode prev = loop[(i - 1 + n) % n];
                PathNode curr = loop[i];
                PathNode next = loop[(i + 1) % n];

                int inDir = GetDirection(prev.X, prev.Y, curr.X, curr.Y);
                int outDir = GetDirection(curr.X, curr.Y, next.X, next.Y);

                // For example, prev to the left of curr and next above it give inDir 1 and outDir
                // 0, which DetermineTileType maps to TopLeft.
                tileBoard[curr.X, curr.Y].Type = DetermineTileType(inDir, outDir);
            }
        }

        private int GetDirection(int fromX, int fromY, int toX, int toY)
        {
            // Returns the direction of one step to an orthogonal neighbor, or -1 for cells that
            // are not neighbors.
            if (toX - fromX == 1) return 1; if (fromX - toX == 1) return 3;
            if (toY - fromY == 1) return 2; if (fromY - toY == 1) return 0;
            return -1;
        }

        private TileType DetermineTileType(int inDir, int outDir)
        {
            if (inDir == outDir)
            {
                // The same in and out direction means the line runs straight through: vertical for
                // up or down, horizontal otherwise.
                return (inDir == 0 || inDir == 2) ? TileType.Vertical : TileType.Horizontal;
            }
            // The open sides are the one facing back toward prev (inDir reversed) and the one
            // toward next; moving right then up gives conn1 3 (west) and conn2 0 (north), which is
            // TopLeft.
            int conn1 = (inDir + 2) % 4;
            int conn2 = outDir;
            bool hasNorth = (conn1 == 0 || conn2 == 0);
            bool hasEast = (conn1 == 1 || conn2 == 1);
            bool hasSouth = (conn1 == 2 || conn2 == 2);
            bool hasWest = (conn1 == 3 || conn2 == 3);

            if (hasNorth && hasEast) return TileType.TopRight;
            if (hasEast && hasSouth) return TileType.BottomRight;
            if (hasSouth && hasWest) return TileType.BottomLeft;
            if (hasWest && hasNorth) return TileType.TopLeft;

            // Reached when the two sides form no corner, such as a reversal where both sides
            // coincide; the cell stays None and FillEmptyTilesWithDummy gives it a random shape.
            return TileType.None;
        }

        private void FillEmptyTilesWithDummy()
        {
            // Cells off the loop get one of the six shapes uniformly at random and remain as extra
            // tiles that can form other chains.
            TileType[] validTypes = { TileType.Vertical, TileType.Horizontal, TileType.TopRight, TileType.BottomRight, TileType.BottomLeft, TileType.TopLeft };
            for (int y = 0; y < gridSize; y++)
                for (int x = 0; x < gridSize; x++)
                    if (tileBoard[x, y].Type == TileType.None)
                        tileBoard[x, y].Type = validTypes[random.Next(validTypes.Length)];
        }

        private void GenerateFallbackPuzzle()
        {
            tileBoard[1, 2].Type = TileType.Horizontal; tileBoard[3, 2].Type = TileType.Horizontal;//右
            tileBoard[2, 1].Type = TileType.Vertical; tileBoard[2, 3].Type = TileType.Vertical;//左
            tileBoard[1, 1].Type = TileType.BottomRight; tileBoard[1, 3].Type = TileType.BottomLeft;//ここから角
            tileBoard[3, 3].Type = TileType.TopLeft; tileBoard[3, 1].Type = TileType.TopRight;//「□ ┐」
            FillEmptyTilesWithDummy();
        }

        private void MapTileBoardToLegacyArrays(Tile[,] board)//互換レイヤー：アルゴリズム終了後にtileTypesとtileAnglesに移植処理
        {
            // A null board leaves the arrays unchanged.
            if (board == null) return;
            int width = board.GetLength(0);
            int height = board.GetLength(1);

            // The arrays are reallocated only when the board size differs; otherwise the previous
            // game's arrays are overwritten in place.
            if (tileTypes == null || tileTypes.GetLength(0) != width || tileTypes.GetLength(1) != height)
            {
                tileTypes = new int[height, width];
                tileAngles = new int[height, width];
            }

            for (int r = 0; r < height; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    // Board cell [r, c] goes to array cell [r, c]. Because the board is indexed
                    // [x, y], generated cell (x, y) appears at row x, column y. This mirrors the
                    // layout across the main diagonal, and the mirrored loop is still a loop of
                    // the same straight and corner cells.
                    TileType t = board[r, c].Type;

                    // タイル種別を整数型（0:直線, 1:角）へ変換する
                    if (t == TileType.TopLeft || t == TileType.TopRight || t == TileType.BottomRight || t == TileType.BottomLeft)
                    {
                        // The four corner kinds become 1 and both straight kinds become 0;
                        // orientation survives only in the angle set below.
                        tileTypes[r, c] = 1;
                    }
                    else
                    {
                        tileTypes[r, c] = 0;
                    }

                    // These angles match CreateTileImage and GetExits. A straight at 0 runs top to
                    // bottom, a corner at 0 joins top and left, and each 90 degrees turns it
                    // clockwise, so TopRight is 90, BottomRight 180 and BottomLeft 270. None
                    // becomes a straight at 0.
                    switch (t)
                    {
                        case TileType.Vertical: tileAngles[r, c] = 0; break;
                        case TileType.Horizontal: tileAngles[r, c] = 90; break;

                        case TileType.TopLeft: tileAngles[r, c] = 0; break;
                        case TileType.TopRight: tileAngles[r, c] = 90; break;
                        case TileType.BottomRight: tileAngles[r, c] = 180; break;
                        case TileType.BottomLeft: tileAngles[r, c] = 270; break;
                        default: tileAngles[r, c] = 0; break;
                    }
                }
            }
        }

        private Grid CreateTileImage(int type, int angle)
        {
            // 空のグリッドを用意
            Grid grid = new Grid
            {
                Width = tileSize,
                Height = tileSize,
                Background = Brushes.Transparent
            };

            // タイルごとに独立した回転を行う変形部分
            RotateTransform rotateTransform = new RotateTransform(angle);
            // Rotating about the center keeps the tile inside its cell; Tile_Click animates this
            // same RotateTransform.
            grid.RenderTransformOrigin = new Point(0.5, 0.5);
            grid.RenderTransform = rotateTransform;


            // ブラシの設定
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F97316"));//pipelineColor
            double thickness = 10;
            double w = tileSize;
            double h = tileSize;
            double halfW = w / 2;
            double halfH = h / 2;

            // At angle 0 the straight runs from the midpoint of the top edge to the midpoint of
            // the bottom edge.
            if (type == 0) // 棒状（Straightタイル）
            {
                Path path = new Path
                {
                    Stroke = brush,
                    StrokeThickness = thickness,
                    StrokeStartLineCap = PenLineCap.Square,
                    StrokeEndLineCap = PenLineCap.Square,
                    Data = Geometry.Parse($"M {halfW},0 L {halfW},{h}")
                };
                grid.Children.Add(path);
            }
            else // 曲線状（Cornerタイル） 
            {
                // At angle 0 the corner is a quadratic curve from top-middle, bent toward the
                // center, to left-middle, matching GetExits' north and west exits for angle 0.
                Path path = new Path
                {
                    Stroke = brush,
                    StrokeThickness = thickness,
                    StrokeStartLineCap = PenLineCap.Square,
                    StrokeEndLineCap = PenLineCap.Square,
                    Data = Geometry.Parse($"M {halfW},0 Q {halfW},{halfH} 0,{halfH}")
                };
                grid.Children.Add(path);
            }
            return grid;
        }

        private void CheckClear()
        {
            // 探索済みのマスを記録する visited 配列の作成
            bool[,] visited = new bool[gridSize, gridSize];
            // Reset before the search, so the status shows only this board's longest chain.
            maxPathLength = 0;

            for (int r = 0; r < gridSize; r++)
            {
                for (int c = 0; c < gridSize; c++)
                {
                    // visited is never cleared between starts, so each cell is entered at most
                    // once across the whole scan.
                    if (!visited[r, c])
                    {
                        List<Point> path = new List<Point>();
                        if (FindLoop(r, c, -1, -1, visited, path, new Point(r, c)))
                        {
                            // When FindLoop returns true, path holds exactly the cycle's cells in
                            // order.
                            loopTiles = path;
                            UpdateGameStatus();
                            OnGameCleared();
                            return;
                        }
                    }
                }
            }
            // With no cycle, only the longest-chain display is refreshed.
            UpdateGameStatus();
        }

        private bool FindLoop(int r, int c, int pr, int pc, bool[,] visited, List<Point> path, Point start)
        {
            // Calls outside the grid end at once; exits pointing off the board are also filtered
            // below.
            if (r < 0 || r >= gridSize || c < 0 || c >= gridSize) return false;

            visited[r, c] = true;
            path.Add(new Point(r, c));

            bool[] exits = GetExits(tileTypes[r, c], tileAngles[r, c]);
            // These use the same numbering as GetExits (up, right, down, left) over [row, column].
            // opp gives the side a neighbor needs to connect back; going right (1) needs the
            // neighbor's left (3).
            int[] dr = { -1, 0, 1, 0 };
            int[] dc = { 0, 1, 0, -1 };
            int[] opp = { 2, 3, 0, 1 };

            for (int i = 0; i < 4; i++)
            {
                if (exits[i])
                {
                    int nr = r + dr[i], nc = c + dc[i];
                    // Skips the tile it came from, so a two-tile back-and-forth never counts as a
                    // loop.
                    if (nr != pr || nc != pc)
                    {
                        // The loop closes when the neighbor is the start and opens back toward
                        // this tile; for example, four corners in a 2 by 2 square close once path
                        // holds all four.
                        if (nr == start.X && nc == start.Y && GetExits(tileTypes[nr, nc], tileAngles[nr, nc])[opp[i]])
                        {
                            maxPathLength = Math.Max(maxPathLength, path.Count);
                            return true;
                        }
                        // Recurses only into in-grid, unvisited neighbors that open back toward
                        // this tile, so every step is a two-sided connection.
                        if (nr >= 0 && nr < gridSize && nc >= 0 && nc < gridSize && !visited[nr, nc] && GetExits(tileTypes[nr, nc], tileAngles[nr, nc])[opp[i]])
                        {
                            if (FindLoop(nr, nc, r, c, visited, path, start)) return true;
                        }
                    }
                }
            }

            // At a dead end, the chain length is recorded before this tile is popped, so
            // maxPathLength also covers open chains.
            maxPathLength = Math.Max(maxPathLength, path.Count);
            path.RemoveAt(path.Count - 1);
            return false;
        }

        private bool[] GetExits(int type, int angle)
        {
            bool[] e = new bool[4];
            // Exit indices are 0 top, 1 right, 2 bottom, 3 left. A straight has two opposite
            // exits, a corner two adjacent ones, and both turn clockwise with the angle.
            if (type == 0) // Straight
            {
                if (angle == 0 || angle == 180) { e[0] = true; e[2] = true; }
                else if (angle == 90 || angle == 270) { e[1] = true; e[3] = true; }
            }
            else // Corner
            {
                if (angle == 0) { e[0] = true; e[3] = true; }
                else if (angle == 90) { e[0] = true; e[1] = true; }
                else if (angle == 180) { e[1] = true; e[2] = true; }
                else if (angle == 270) { e[2] = true; e[3] = true; }
            }
            return e;
        }

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored during an animation and after the game is cleared.
            if (isAnimating || isGameCleared) return; 
            
            if (sender is Button b && b.Tag is Point p)
            {
                int r = (int)p.X;
                int c = (int)p.Y;

                // Logic update
                int oldAngle = tileAngles[r, c];
                int newAngle = oldAngle + 90;
                // The stored angle wraps to stay within 0 to 270 for GetExits. The animation runs
                // to the unwrapped value, for example 270 to 360, so the tile keeps turning
                // clockwise instead of spinning back.
                tileAngles[r, c] = newAngle % 360;

                // Visual update
                if (b.Content is Grid g && g.RenderTransform is RotateTransform rotate)
                {
                    isAnimating = true;
                    DoubleAnimation anim = new DoubleAnimation
                    {
                        From = oldAngle,
                        To = newAngle,
                        Duration = TimeSpan.FromSeconds(0.15),
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                    };
                    anim.Completed += (s, args) =>
                    {
                        // Clicks are re-enabled and the board is checked only after the animation
                        // ends.
                        rotate.Angle = tileAngles[r, c];
                        isAnimating = false;
                        CheckClear();
                    };
                    rotate.BeginAnimation(RotateTransform.AngleProperty, anim);
                }
            }
        }
    }
}

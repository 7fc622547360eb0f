/*
 * Runs the one-stroke tile game on a square board of gridSize cells taken from the base control.
 * StartNewGame builds a board by random walk, resets the move count and redraws. Every move,
 * whether from a key, an arrow button or a click on a neighbouring tile, goes through MovePlayer,
 * which flips the entered tile, records the path edges, refreshes the status panel and rebuilds
 * every tile, then checks for a clear on reaching the goal. The board, player position, target
 * colour and move count are fields shared by all these methods, and the status elements must be
 * created in UIInitialize before StartNewGame writes to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GoPuzz
{
	/// <summary>
	/// OneStrokeChangeUserControl.xaml の相互作用ロジック
	/// </summary>
	public partial class OneStrokeChangeUserControl : GridGameBaseUserControl
	{
		/// <summary>
		/// Background brush per tile kind; CreateTileButton and the target-colour swatch both index
		/// it, so every TileType needs an entry or the lookup throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<TileType, Brush> tileBrushes = new Dictionary<TileType, Brush>
		{
			{ TileType.NormalFace, Brushes.White },
			{ TileType.NormalBack, Brushes.LightSteelBlue },
			{ TileType.Start, Brushes.LightSkyBlue },
			{ TileType.Goal, Brushes.Pink }
		};

		/// <summary>
		/// Indexed [x, y] with the column first; starts empty and is replaced by a
		/// gridSize-by-gridSize array in GenerateSolvableMap.
		/// </summary>
		private Tile[,] tileBoard = new Tile[0, 0];
		private int currentX, currentY;
		private int startX, startY, goalX, goalY;
		/// <summary>
		/// Chosen per game as NormalFace or NormalBack; the board counts as cleared when every tile
		/// other than start and goal has this type.
		/// </summary>
		private TileType targetTileType;
		private Brush lineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Pink"));
		/// <summary>
		/// Incremented on every in-bounds move, including moves back onto visited tiles, and copied
		/// into the score by CalcScore.
		/// </summary>
		private int moveCount = 0;
		private string previousDirection = "";

		// 方向（上・右・下・左）
		private readonly int[] dx = { 0, 1, 0, -1 };
		/// <summary>
		/// Index i gives one step in direction dirNames[i]; y grows downward, so Up is -1. Opposite
		/// directions are two apart, so (i + 2) % 4 reverses one, e.g. Up (0) gives Down (2).
		/// </summary>
		private readonly int[] dy = { -1, 0, 1, 0 };
		private readonly string[] dirNames = { "Up", "Right", "Down", "Left" };

		// ゲーム状態表示用の要素
		private Border _TargetColorValue = new Border();
		/// <summary>
		/// Placeholders until UICreateAndAppendGameStatus replaces them with the elements actually
		/// shown, so writes made before that go to detached controls.
		/// </summary>
		private TextBlock _TargetCountValue = new TextBlock();
		private TextBlock _ScoreTargetValue = new TextBlock();

		public OneStrokeChangeUserControl() :
			base("OneStrokeChange", "ワン・ストローク・チェンジ", "#FFB2E7EC", "一筆書きで指定色に塗りつぶして、ゴールまでたどり着こう！", "🎉 クリア！ スコア（移動回数）: {0}", true)
		{
		}

		protected override void UIInitialize()
		{
			base.UIInitialize();			// 親クラスの処理
			// Runs after the base setup; without it the status fields keep their detached
			// placeholders and nothing appears in the status grid.
			UICreateAndAppendGameStatus();	// 個別のゲーム特有の処理（要素の取得・生成と、GrGameStatus へ追加）
		}

		// ゲーム特有の要素の取得と生成、GrGameStatus への追加
		protected void UICreateAndAppendGameStatus()
		{
			// Returns before creating anything when the status grid is missing, leaving the
			// placeholder fields in place.
			if (GrGameStatus == null) { return; }
			// Three equal star columns hold the colour swatch, the remaining count and the move
			// count in columns 0, 1 and 2.
			GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// 1列目
			StackPanel SpTargetColor = new StackPanel { Style = (Style)Application.Current.TryFindResource("TargetColor") };
			Grid.SetColumn(SpTargetColor, 0);
			TextBlock TxtTargetColorBlock = new TextBlock { Text = "クリア色：", Style = (Style)Application.Current.TryFindResource("TargetColorLabel") };
			// Kept in the field so StartNewGame paints the target colour into this exact border.
			_TargetColorValue = new Border { Name = "BdrTargetColorValue", Style = (Style)Application.Current.TryFindResource("TargetColorValue") };
			SpTargetColor.Children.Add(TxtTargetColorBlock);
			SpTargetColor.Children.Add(_TargetColorValue);
			// 2列目
			StackPanel SpClearTarget = new StackPanel{ Style = (Style)Application.Current.TryFindResource("ClearTarget") };
			Grid.SetColumn(SpClearTarget, 1);
			TextBlock TxtClearTargetBlock = new TextBlock { Text = "残りのタイル：", Style = (Style)Application.Current.TryFindResource("ClearTargetLabel") };
			_TargetCountValue = new TextBlock { Name = "TxtTargetCount", Text = "0", Style = (Style)Application.Current.TryFindResource("ClearTargetValue") };
			SpClearTarget.Children.Add(TxtClearTargetBlock);
			SpClearTarget.Children.Add(_TargetCountValue);
			// 3列目
			StackPanel SpScoreTarget = new StackPanel { Style = (Style)Application.Current.TryFindResource("ScoreTarget") };
			Grid.SetColumn(SpScoreTarget, 2);
			TextBlock TxtScoreTargetBlock = new TextBlock { Text = "移動回数：", Style = (Style)Application.Current.TryFindResource("ScoreTargetLabel") };
			_ScoreTargetValue = new TextBlock { Name = "TxtScoreTarget", Text = "0", Style = (Style)Application.Current.TryFindResource("ScoreTargetValue")  };
			SpScoreTarget.Children.Add(TxtScoreTargetBlock);
			SpScoreTarget.Children.Add(_ScoreTargetValue);
			// GrGameStatus　へ追加
			GrGameStatus.Children.Add(SpTargetColor);
			GrGameStatus.Children.Add(SpClearTarget);
			GrGameStatus.Children.Add(SpScoreTarget);
		}

        // ゲーム開始処理
        protected override void StartNewGame()
        {
			base.StartNewGame();	// 親クラスの処理
			// Stops here when the control is not initialized, leaving the previous board
			// untouched.
			if (!isInitialized) { return; }
			GenerateSolvableMap();									// マップ生成
			// The swatch and remaining count depend on targetTileType and tileBoard, so they must
			// follow map generation.
			_TargetColorValue.Background = tileBrushes[targetTileType];
			_TargetCountValue.Text = GetTargetCount().ToString();	// 残りタイル数の表示
			moveCount = 0;											// 手数の初期化
			_ScoreTargetValue.Text = moveCount.ToString();			// 手数表示の初期化
			UpdateGameGridDisplay();								// 盤面UI更新

			// Focus returns to the control so arrow and WASD keys reach
			// GridGameBaseUserControl_KeyDown.
			this.Focus();
		}

		// ゲーム状態を管理しているフィールドの値を、各 XAML 要素の表示要素に設定
		protected override void UpdateGameStatus()
		{
			_TargetCountValue.Text = GetTargetCount().ToString();
			// CalcScore runs before the count is shown so the score manager holds the same number
			// the player sees.
			CalcScore();
			_ScoreTargetValue.Text = moveCount.ToString();
		}

		// 盤面UI更新
		// UGrGameGrid の Rows = gridSize、Columns = gridSize とする、盤面表示
		protected override void UpdateGameGridDisplay()
        {
			if(UGrGameGrid == null) { return; }
			// The whole grid is rebuilt from tileBoard on every call rather than updated in place;
			// with gridSize 6 that is 36 new Border and Button pairs per move.
			UGrGameGrid.Children.Clear();
			// Tiles are added with y outer and x inner, so the UniformGrid places tile (x, y) at
			// column x, row y.
			UGrGameGrid.Columns = gridSize;
			UGrGameGrid.Rows = gridSize;
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					Border border = CreateTileButton(x, y);
					UGrGameGrid.Children.Add(border);
				}
			}
		}

		// 各ゲーム固有のスコア取得処理
		protected override void CalcScore()
		{
			scoreManager.currentScore = moveCount;
		}

		// スコアボードの戻るボタンのアクションデリゲートをゲームごとに返す
		protected override Action? GetScoreBoardBackAction()
		{
			if (Window.GetWindow(this) is MainWindow mainWindow)
			{
				// Returns the window's method itself, so the score board's back action reopens
				// this game.
				return mainWindow.ShowOneStrokeChange;
			}
			return null;
		}

		// クリア画像の縁色を返す
		protected override Brush GetImageColorBrush()
		{
			var brushConverter = new BrushConverter();
			// Falls back to black when the conversion gives no brush.
			return brushConverter.ConvertFromString(imageColor) as Brush ?? Brushes.Black;
		}

		// マップ生成
		private void GenerateSolvableMap()
		{
			// Randomクラスのインスタンスを生成
			Random rnd = new Random();

			// 直進を続ける確率と、必ず直進する最大回数を定義
			double straightChance = 0.7;
			// A new heading is followed by at least one forced straight step: after a turn
			// straightCount is 1, the next step continues while straightCount is below 2, and
			// after that it continues with probability 0.7.
			int maxStraight = 2;

			// 目的色の選択とマップ初期化
			targetTileType = rnd.Next(2) == 0 ? TileType.NormalFace : TileType.NormalBack;
			// The colour opposite the target; path tiles are flipped to it so the player must flip
			// them back.
			TileType markedTileType = targetTileType == TileType.NormalFace ? TileType.NormalBack : TileType.NormalFace;

			tileBoard = new Tile[gridSize, gridSize];
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					// Every cell starts in the target colour, so only tiles the walk touches can
					// differ.
					tileBoard[x, y] = new Tile { Type = targetTileType };
				}
			}

			// スタート地点決定
			startX = rnd.Next(gridSize);
			startY = rnd.Next(gridSize);
			tileBoard[startX, startY].Type = TileType.Start;

			// スタートからゴールまでの経路となるパスの長さを決定
			int minLen = gridSize * 5;
			int maxLen = gridSize * 9;
			// maxLen + 1 makes the upper bound inclusive; with gridSize 5 the walk takes 25 to 45
			// steps, so it usually revisits cells.
			int targetPathLen = rnd.Next(minLen, maxLen + 1);

			// --- ランダムウォークによる一筆書き経路の生成 ---
			int cx = startX;
			int cy = startY;

			// パスの順序を [Start, ..., Goal] にする
			List<(int x, int y)> path = new List<(int x, int y)> { (cx, cy) };

			int lastDirIndex = -1;
			int straightCount = 0;

			for (int step = 0; step < targetPathLen; step++)
			{
				// 直前の位置を始点とするランダムウォークを行う
				List<int> validDirs = new List<int>();
				// canContinue records whether the current heading stays on the board.
				bool canContinue = false;

				// Reversing is allowed, so any board of at least two cells always has an in-bounds
				// direction; only a 1×1 board leaves validDirs empty.
				for (int i = 0; i < 4; i++)
				{
					int nx = cx + dx[i];
					int ny = cy + dy[i];
					if (nx >= 0 && nx < gridSize && ny >= 0 && ny < gridSize)
					{
						validDirs.Add(i);
						if (i == lastDirIndex) canContinue = true;
					}
				}

				if (validDirs.Count == 0) break; // 行き止まり

				// 直進できる場合は「maxStraight回の直線」か「straightChance確率」を残して直進を通す
				int dirIdx = -1;
				// lastDirIndex is -1 on the first step, so the first heading is always random.
				if (lastDirIndex != -1)
				{
					if (straightCount < maxStraight && canContinue)
					{
						dirIdx = lastDirIndex;
					}
					else if (canContinue && rnd.NextDouble() < straightChance)
					{
						dirIdx = lastDirIndex;
					}
				}

				// 上記分岐でdirIdxが-1のままの場合はランダムな方向へ進む
				if (dirIdx == -1)
				{
					// A random pick among the in-bounds directions, which may repeat the previous
					// heading or reverse it.
					dirIdx = validDirs[rnd.Next(validDirs.Count)];
				}

				// 変数の値の整理
				if (dirIdx == lastDirIndex) straightCount++;
				else { lastDirIndex = dirIdx; straightCount = 1; }

				cx += dx[dirIdx];
				cy += dy[dirIdx];
				// The same cell can appear many times in path; each occurrence is one flip below.
				path.Add((cx, cy));
			}

			// 最終歩地点をゴールに設定（経路生成の容易さと視認性のための処置）
			goalX = cx;
			goalY = cy;
			if (goalX == startX && goalY == startY)
			{
				if (goalX + 1 < gridSize) goalX++;
				else goalX--;
			}
			tileBoard[goalX, goalY].Type = TileType.Goal;

			// Each occurrence flips the cell once, so a cell visited an odd number of times ends
			// in markedTileType and one visited an even number of times stays in the target
			// colour; walking the same route from the start flips each of them back. Start and
			// goal are never flipped.
			foreach (var p in path)
			{
				if (p.x != startX || p.y != startY)
				{
					if (p.x != goalX || p.y != goalY)
					{
						tileBoard[p.x, p.y].Type = tileBoard[p.x, p.y].Type == targetTileType ? markedTileType : targetTileType;
					}
				}
			}

			// プレイヤー初期位置の設定
			currentX = startX;
			currentY = startY;
			tileBoard[currentX, currentY].IsVisited = true;
			previousDirection = "";
		}

		// プレイヤーの移動処理
		private void MovePlayer(string direction)
		{
			// Input is ignored once the board has been cleared.
			if (isGameCleared) { return; }

			int dirIdx = Array.IndexOf(dirNames, direction);
			// Only the four names in dirNames are accepted; any other string does nothing.
			if (dirIdx == -1) { return; }

			int nextX = currentX + dx[dirIdx];
			int nextY = currentY + dy[dirIdx];

			// マスの外への移動を防止
			if (nextX < 0 || nextX >= gridSize || nextY < 0 || nextY >= gridSize) { return; }

			// 移動を許可
			moveCount++;

			// 離れるマスの「出口」を設定
			tileBoard[currentX, currentY].OutDirection = direction;

			// 入口方向（移動方向の逆）
			string inDir = dirNames[(dirIdx + 2) % 4];

			// プレイヤーを移動
			currentX = nextX;
			currentY = nextY;

			// 辿り着いたマスの「入口」を設定
			tileBoard[currentX, currentY].InDirection = inDir;
			tileBoard[currentX, currentY].IsVisited = true;

			// スタート・ゴール地点以外のタイル色を切り替え
			if (currentX != startX || currentY != startY)
			{
				if (currentX != goalX || currentY != goalY)
				{
					tileBoard[currentX, currentY].Type = (tileBoard[currentX, currentY].Type == TileType.NormalFace) ? TileType.NormalBack : TileType.NormalFace;
				}
			}

			previousDirection = direction;

			// UI更新
			UpdateGameStatus();
			UpdateGameGridDisplay();

			// ゴール判定
			if (currentX == goalX && currentY == goalY)
			{
                CheckGameClear();
            }
		}

		private void CheckGameClear()
		{
			// 目的色以外のタイルが残っていなければクリア
			bool isAllColorChanged = true;
			for (int x = 0; x < gridSize; x++)
			{
				for (int y = 0; y < gridSize; y++)
				{
					if (x != startX || y != startY)
					{
						if (x != goalX || y != goalY)
						{
							if (tileBoard[x, y].Type != targetTileType)
							{
								isAllColorChanged = false;
								// This break only leaves the inner loop; the outer check stops the
								// scan at the first off-colour tile.
								break;
							}
						}
					}
				}
				if (!isAllColorChanged) { break; }
			}

			if (isAllColorChanged)
			{
				OnGameCleared();
			}
		}

		// タイル(内部Border)の生成
		private Border CreateTileButton(int x, int y)
		{
			Tile tile = tileBoard[x, y];

			Border tileBorder = new Border
			{
				Margin = new Thickness(tileGap / 2),
				CornerRadius = new CornerRadius(6)
			};

			// Focusable is false so clicking a tile leaves keyboard focus on the control; Tag
			// holds Point(y, x), which Tile_Click reads back with X and Y swapped to recover the
			// cell.
			Button btn = new Button
			{
				Focusable = false,
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				Tag = new Point(y, x)
			};
			tileBorder.Child = btn;
			btn.Click += Tile_Click;

			btn.Background = tileBrushes[tile.Type];

			Grid innerGrid = new Grid();

			if (tile.Type == TileType.Start)
			{
				innerGrid.Children.Add(new TextBlock
				{
					Text = "S",
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					FontWeight = FontWeights.Bold
				});
			}
			else if (tile.Type == TileType.Goal)
			{
				innerGrid.Children.Add(new TextBlock
				{
					Text = "G",
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					FontWeight = FontWeights.Bold
				});
			}

			// Path lines are drawn only on visited ordinary tiles; start and goal show their S or
			// G letter instead.
			if (tile.IsVisited && tile.Type != TileType.Start && tile.Type != TileType.Goal)
			{
				DrawPathLines(innerGrid, tile);
			}

			// ボタンの内部コンテンツを配置
			btn.Content = innerGrid;

			// プレイヤー位置の枠線ハイライト
			if (x == currentX && y == currentY)
			{
				// The player's current tile gets a thick border in the line colour, every other
				// tile a thin grey one.
				tileBorder.BorderBrush = lineBrush;
				tileBorder.BorderThickness = new Thickness(3.5);
			}
			else
			{
				tileBorder.BorderBrush = Brushes.LightSlateGray;
				tileBorder.BorderThickness = new Thickness(1);
			}

			return tileBorder;
		}

		// 入口・出口の線を描画（丸端）
		private void DrawPathLines(Grid container, Tile tile)
		{
			// Clearing leaves the canvas as the only child; start and goal tiles never reach here,
			// so no letter is lost.
			container.Children.Clear();
			// A freshly created grid has not been laid out, so ActualWidth is 0 and Width is NaN,
			// and the canvas falls back to 60 by 60.
			double w = container.ActualWidth > 0 ? container.ActualWidth : container.Width;
			double h = container.ActualHeight > 0 ? container.ActualHeight : container.Height;
			if (double.IsNaN(w) || w <= 0) w = 60;
			if (double.IsNaN(h) || h <= 0) h = 60;

			Canvas lineCanvas = new Canvas
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Width = w,
				Height = h
			};

			// 入口から中心まで（IN方向）
			if (!string.IsNullOrEmpty(tile.InDirection))
			{
				lineCanvas.Children.Add(CreateCenterLine(tile.InDirection));
			}

			// 中心から出口まで（OUT方向）
			if (!string.IsNullOrEmpty(tile.OutDirection))
			{
				lineCanvas.Children.Add(CreateCenterLine(tile.OutDirection));
			}

			container.Children.Add(lineCanvas);
		}

		// タイル中央部よりの直線（4px幅、丸端）
		private Line CreateCenterLine(string direction)
		{
			double size = tileSize;
			double halfSize = size / 2.0;
			// Coordinates come from tileSize, not the canvas size, each line running from the tile
			// centre to the middle of one edge; for tileSize 60, Right goes from (30, 30) to (60,
			// 30).
			Line line = new Line
			{
				Stroke = lineBrush,
				StrokeThickness = 4,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round
			};

			// An unknown direction leaves every coordinate at 0, giving a zero-length line.
			switch (direction)
			{
				case "Left":
					line.X1 = halfSize;
					line.Y1 = halfSize;
					line.X2 = 0;
					line.Y2 = halfSize;
					break;
				case "Right":
					line.X1 = halfSize;
					line.Y1 = halfSize;
					line.X2 = size;
					line.Y2 = halfSize;
					break;
				case "Up":
					line.X1 = halfSize;
					line.Y1 = halfSize;
					line.X2 = halfSize;
					line.Y2 = 0;
					break;
				case "Down":
					line.X1 = halfSize;
					line.Y1 = halfSize;
					line.X2 = halfSize;
					line.Y2 = size;
					break;
			}
			line.Stretch = Stretch.None;
			return line;
		}

		// マップに残っている目的色以外のタイルの個数を返す
		private int GetTargetCount()
		{
			// Counts ordinary tiles not in the target colour, which is the number shown as
			// remaining tiles.
			int count = 0;
	
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					var tile = tileBoard[x, y];
					if (tile != null)
					{
						if (tile.Type != TileType.Start && tile.Type != TileType.Goal && tile.Type != targetTileType)
						{
							count++;
						}
					}
				}
			}

			return count;
		}

		// 盤面ボタン Clickイベント（座標を求め、MovePlayer(direction)へ処理を渡す。盤面ボタン用）
		private void Tile_Click(object sender, RoutedEventArgs e)
		{
			if (isGameCleared) { return; }

			if (sender is Button clickedButton)
			{
				if (clickedButton.Tag is Point pt)
				{
					// Tag was stored as Point(y, x), so X holds the row and Y the column.
					int clickedY = (int)pt.X;
					int clickedX = (int)pt.Y;

					int diffX = clickedX - currentX;
					int diffY = clickedY - currentY;

					bool isMove = false;
					string direction = "";

					// Only the four orthogonal neighbours count; a diagonal or distant tile, or
					// the current tile itself, shows an error message without spending a move.
					if (diffY == 0 && Math.Abs(diffX) == 1)
					{
						direction = diffX > 0 ? "Right" : "Left";
						isMove = true;
					}
					else if (diffX == 0 && Math.Abs(diffY) == 1)
					{
						direction = diffY > 0 ? "Down" : "Up";
						isMove = true;
					}

					if (isMove)
					{
						if (TxtMessage != null)
						{
							// A valid click restores the rules text in case an earlier invalid
							// click replaced it.
							TxtMessage.Text = rulesText;
						}
						MovePlayer(direction);
					}
					else
					{
						if (TxtMessage != null)
						{
							TxtMessage.Text = "そこには移動できません！";
						}
					}

					this.Focus();
				}
			}
		}

		// ユーザー操作イベント（矢印キー、WASDキー）
		// 基底クラスの GridGameBaseUserControl_KeyDown のオーバーライド
		protected override void GridGameBaseUserControl_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys not listed fall through with Handled left false, so other handlers still
			// receive them.
			switch (e.Key)
			{
				case Key.W:
				case Key.Up:
					MovePlayer("Up");
					e.Handled = true;
					break;
				case Key.S:
				case Key.Down:
					MovePlayer("Down");
					e.Handled = true;
					break;
				case Key.A:
				case Key.Left:
					MovePlayer("Left");
					e.Handled = true;
					break;
				case Key.D:
				case Key.Right:
					MovePlayer("Right");
					e.Handled = true;
					break;
			}
		}

		// 方向ボタン押下（UI上の矢印ボタン用）
		protected override void BtnArrow_Click(object sender, RoutedEventArgs e)
		{
			if (isGameCleared) { return; }
			if (sender is Button btn)
			{
				// The button's Tag string goes straight to MovePlayer, which ignores anything not
				// in dirNames.
				if (btn.Tag is string direction)
				{
					MovePlayer(direction);
					this.Focus();
				}
			}
		}

		// --- 内部データモデル ---
		public enum TileType { NormalFace, NormalBack, Start, Goal }

		/// <summary>
		/// Mutable per-cell state: Type holds the colour or the Start or Goal role, IsVisited turns
		/// on path drawing, and InDirection and OutDirection hold dirNames values, or an empty
		/// string when unset, for the two half-lines.
		/// </summary>
		public class Tile
		{
			public TileType Type { get; set; }
			public bool IsVisited { get; set; }
			public string InDirection { get; set; } = "";
			public string OutDirection { get; set; } = "";
		}
	}
}

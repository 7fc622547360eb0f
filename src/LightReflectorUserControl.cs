/*
 * Runs the mirror puzzle. GenerateSolvableMap walks a random beam path from the start, puts a
 * reflector at every bend and the goal at its end, then scatters extra reflectors and stars and
 * gives every reflector a random direction. RecalculateLaser traces the beam over tileBoard,
 * marking lit cells and collected stars, recounting them and clearing the game when the goal is
 * reached. UpdateGameGridDisplay rebuilds one button per cell from those flags, and each click on
 * a reflector rotates it and runs the trace and the rebuild again. StartNewGame must run
 * generation, trace and display in that order, because each step reads what the one before it
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GoPuzz
{
	public class LightReflectorUserControl : GridGameBaseUserControl
	{
		// ゲーム固有のタイル状態を記録
		private enum TileType { None, Start, Goal, Reflector, Star, DoubleStar }

		/// <summary>
		/// Per-cell state shared by generation, beam tracing and drawing; the same Tile objects
		/// stay in tileBoard for a whole game and only their fields change.
		/// </summary>
		private class Tile
		{
			public TileType Type { get; set; } = TileType.None;
			/// <summary>
			/// For Start this is the beam's launch direction; for Reflector only its parity
			/// matters, even meaning ／ and odd meaning ＼, so 0 and 2 behave the same.
			/// </summary>
			public int Direction { get; set; } = 0; // 0:上, 1:右, 2:下, 3:左
			public bool IsLit { get; set; } = false; // レーザーが照射されているか
			public bool IsCollected { get; set; } = false; // スターが回収済みか
			/// <summary>
			/// Set on every cell of the generated path and kept after generation, so the random
			/// reflector pass never puts a mirror on that path.
			/// </summary>
			public bool WorkIsTrajectory { get; set; } = false; // 生成時に軌道上にあったか（ループ・星回収の判定用）
		}

		/// <summary>
		/// Indexed [x, y] with x as the column; replaced by a new gridSize by gridSize array on
		/// each generation.
		/// </summary>
		private Tile[,] tileBoard = new Tile[0, 0];
		/// <summary>
		/// Start position chosen by the generator; RecalculateLaser finds the start by scanning the
		/// board instead of reading these.
		/// </summary>
		private int startX;
		private int startY;
		private int goalX;
		private int goalY;
		/// <summary>
		/// Counts of collected ☆ and ★ cells, rebuilt by CountItems after every trace and used for
		/// the score.
		/// </summary>
		private int shiroHoshiCount;
		private int kuroHoshiCount;

		// 上, 右, 下, 左の移動量
		private readonly int[] dx = { 0, 1, 0, -1 };
		/// <summary>
		/// Indexed by direction 0 up, 1 right, 2 down, 3 left; up is dy -1, so the code treats y 0
		/// as the top row.
		/// </summary>
		private readonly int[] dy = { -1, 0, 1, 0 };

		// ゲームステータス表示用
		private TextBlock _ShiroHoshiValue = new TextBlock();   // 白いスター獲得数
		private TextBlock _KuroHoshiValue = new TextBlock();    // 黒いスター獲得数
		private TextBlock _ScoreTargetValue = new TextBlock();  // 目標スコア


		public LightReflectorUserControl()
			: base("LightReflector", "ライト・リフレクター", "#FFB7F3C2", "鏡を回転させ、より多くの星を回収して、月を照らそう！", "🎉 クリア！ スコア（星の数）: {0}", false)
		{
			this.gridOutsideHeight = 350;
		}

		/// <summary>
		/// ユーザーコントロールの初期化
		/// 固有なUI初期化処理のみをここでおこなう
		/// </summary>
		protected override void UIInitialize()
		{
			base.UIInitialize();

			// このゲームではゲームボタンを利用しないので非表示にする
			this.GrGameButtonContainer.Visibility = Visibility.Hidden;
			// In WPF, Hidden alone still reserves layout space, so the container's grid row is
			// also set to zero height.
			int r = Grid.GetRow(this.GrGameButtonContainer);
			this.MainContainer.RowDefinitions[r].Height = new GridLength(0);

			// ゲームステータスを動的に作って追加
			UICreateAndAppendGameStatus();
		}

		/// <summary>
		/// ゲームステータスを動的に作って追加
		/// </summary>
		private void UICreateAndAppendGameStatus()
		{
			// Without the status grid there is nowhere to attach the labels, and the value
			// TextBlocks keep their placeholder instances.
			if (this.GrGameStatus == null)
			{
				return;
			}

			this.GrGameStatus.Children.Clear();
			// Three equal star-sized columns hold the ☆ count, the ★ count and the score, placed
			// below with Grid.SetColumn 0, 1 and 2.
			this.GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			this.GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			this.GrGameStatus.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			// ゲームステータス左側（☆：）
			StackPanel gameStatus_Left = new StackPanel();
			Grid.SetColumn(gameStatus_Left, 0);
			TextBlock txtShiroLabel = new TextBlock() { Text = "☆：" };
			this._ShiroHoshiValue = new TextBlock() { Name = "TxtShiroHoshiValue", Text = "0" };

			// ゲームステータス途中（★：）
			StackPanel gameStatus_Mid = new StackPanel();
			Grid.SetColumn(gameStatus_Mid, 1);
			TextBlock txtKuroLabel = new TextBlock() { Text = "★：" };
			this._KuroHoshiValue = new TextBlock() { Name = "TxtKuroHoshiValue", Text = "0" };

			// XAMLに定義したスタイルを動的に適用
			Style? styleTarget = System.Windows.Application.Current.TryFindResource("ClearTarget") as Style;
			Style? styleLabel = System.Windows.Application.Current.TryFindResource("ClearTargetLabel") as Style;
			Style? styleValue = System.Windows.Application.Current.TryFindResource("ClearTargetValue") as Style;

			// Each style is applied only when it is found in application resources, so a missing
			// resource leaves the default look instead of failing.
			if (styleTarget != null)
			{
				gameStatus_Left.Style = styleTarget;
				gameStatus_Mid.Style = styleTarget;
			}
			if (styleLabel != null)
			{
				txtShiroLabel.Style = styleLabel;
				txtKuroLabel.Style = styleLabel;
			}
			if (styleValue != null)
			{
				_ShiroHoshiValue.Style = styleValue;
				_KuroHoshiValue.Style = styleValue;
			}

			gameStatus_Left.Children.Add(txtShiroLabel);
			gameStatus_Left.Children.Add(_ShiroHoshiValue);
			gameStatus_Mid.Children.Add(txtKuroLabel);
			gameStatus_Mid.Children.Add(_KuroHoshiValue);

			//目標スコア
			StackPanel gameStatus_Right = new StackPanel();
			Grid.SetColumn(gameStatus_Right, 2);

			Style? styleScoreTarget = System.Windows.Application.Current.TryFindResource("ScoreTarget") as Style;
			if (styleScoreTarget != null)
			{
				gameStatus_Right.Style = styleScoreTarget;
			}
			TextBlock txtScoreTargetLabel = new TextBlock() { Text = "スコア：" };
			Style? styleScoreTargetLabel = System.Windows.Application.Current.TryFindResource("ScoreTargetLabel") as Style;
			if (styleScoreTargetLabel != null)
			{
				txtScoreTargetLabel.Style = styleScoreTargetLabel;
			}
			this._ScoreTargetValue = new TextBlock() { Name = "TxtScoreTarget", Text = "0" };
			Style? styleScoreTargetValue = System.Windows.Application.Current.TryFindResource("ScoreTargetValue") as Style;
			if (styleScoreTargetValue != null)
			{
				_ScoreTargetValue.Style = styleScoreTargetValue;
			}
			gameStatus_Right.Children.Add(txtScoreTargetLabel);
			gameStatus_Right.Children.Add(_ScoreTargetValue);

			// 左側と右側をステータス表示領域に入れる
			this.GrGameStatus.Children.Add(gameStatus_Left);
			this.GrGameStatus.Children.Add(gameStatus_Mid);
			this.GrGameStatus.Children.Add(gameStatus_Right);
		}

		/// <summary>
		/// 新規にゲームを開始する時の共通初期化処理
		/// 新規にゲームを開始するボタンがあれば ButtonStartNewGame_Click()から呼び出す
		/// このメソッド内から派生クラスの UpdateGameStatus() , UpdateGameGridDisplay() を呼び出す
		/// </summary>
		protected override void StartNewGame()
		{
			// 共通処理
			base.StartNewGame();

			// Counters and texts are reset before the isInitialized check, so the status shows
			// zeros even after an early return.
			shiroHoshiCount = 0;
			kuroHoshiCount = 0;
			_ShiroHoshiValue.Text = "0";
			_KuroHoshiValue.Text = "0";
			_ScoreTargetValue.Text = "0";

			// ユーザーコントロールの初期化がまだの場合はここまで
			if (isInitialized == false)
			{
				return;
			}

			// 派生クラス固有処理
			GenerateSolvableMap();
			// The trace must come after generation because it reads tileBoard, and before the
			// display so lit colours and collected stars are already set; if the random directions
			// already form a route, it can clear the game at once.
			RecalculateLaser();
			UpdateGameGridDisplay();
		}

		/// <summary>
		/// ゲームエリアとゲームステータスの表示更新処理
		/// </summary>
		protected override void UpdateGameStatus()
		{
			//スターの数
			this._ShiroHoshiValue.Text = shiroHoshiCount.ToString();
			this._KuroHoshiValue.Text = kuroHoshiCount.ToString();

			//スコアの計算と表示
			CalcScore();
			// CalcScore has just set currentScore to white × 2^black. For example, 3 ☆ and 2 ★
			// give 3 × 4 = 12, while 0 ☆ gives 0 however many ★ were collected.
			this._ScoreTargetValue.Text = scoreManager.currentScore.ToString();
		}

		/// <summary>
		/// ゲームエリアの表示更新処理
		/// </summary>
		protected override void UpdateGameGridDisplay()
		{
			// ゲームエリアがロードされていない場合は抜ける
			if (this.UGrGameGrid == null)
			{
				return;
			}
			// ゲームエリアをクリア
			this.UGrGameGrid.Children.Clear();
			// Every call throws away all buttons and creates them again, so their look always
			// matches the current tile flags.
			this.UGrGameGrid.Background = Brushes.CadetBlue;

			// 光っていない時の色
			var offBorder = new SolidColorBrush(Color.FromRgb(205, 205, 215));
			var offBg = new SolidColorBrush(Color.FromRgb(245, 245, 255));

			var startBrush = new SolidColorBrush(Color.FromRgb(250, 200, 190));
			var goalBrush = new SolidColorBrush(Color.FromRgb(190, 200, 250));

			var style = new Style(typeof(Button));
			style.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));

			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					// The loops run y outer and x inner over tileBoard[x, y], so buttons are added
					// one row at a time.
					Tile tile = tileBoard[x, y];

					// The Tag keeps the cell position so Tile_Click can find its tile.
					Button btn = new Button
					{
						Tag = new Point(x, y),
						Margin = new Thickness(2),
						FontSize = 20,
						FontWeight = FontWeights.Bold,
						BorderThickness = new Thickness(2),
						Style = style,
					};
					btn.Click += Tile_Click;

					// Lit colours are set first; the switch below replaces them for Start and Goal
					// and changes only the foreground for lit reflectors and for ★.
					if (tile.IsLit)
					{
						// 😊 発光中（レーザーが当たっている）
						var borderBrush = new SolidColorBrush(Color.FromRgb(195, 215, 160));
						var bgBrush = new SolidColorBrush(Color.FromRgb(245, 255, 200));

						btn.BorderBrush = borderBrush;
						btn.Background = bgBrush;
						btn.Foreground = Brushes.DarkGreen;
					}
					else
					{
						// ✨ 消灯中
						btn.BorderBrush = offBorder;
						btn.Background = offBg;
						btn.Foreground = Brushes.Black;
					}

					switch (tile.Type)
					{
						case TileType.Start:
							// ☀ レーザー発射口
							var dirText = new TextBlock
							{
								Text = "日\n" + GetArrowChar(tile.Direction),
								LineHeight = 20,
								LineStackingStrategy = LineStackingStrategy.BlockLineHeight
							};
							btn.Content = dirText;
							btn.Foreground = Brushes.Black;
							btn.Background = startBrush;
							btn.BorderBrush = startBrush;
							break;

						case TileType.Goal:
							// 🌙 ゴール（クリア済みなら◎）
							btn.Content = this.isGameCleared ? "◎" : "月";
							btn.Background = goalBrush;
							btn.BorderBrush = goalBrush;
							break;

						case TileType.Reflector:
							// 🪞 回転可能なミラー
							btn.Content = (tile.Direction % 2 == 0) ? "／" : "＼";
							btn.FontSize = 18;
							if (tile.IsLit)
							{
								btn.Foreground = Brushes.DarkOrange;
							}
							break;

						// A collected star is drawn as a dot but stays a Star, so the next trace
						// judges it again.
						case TileType.Star:
							// ☆ 白いスター
							btn.Content = tile.IsCollected ? "・" : "☆";
							break;

						case TileType.DoubleStar:
							// ★ 黒いスター
							btn.Content = tile.IsCollected ? "・" : "★";
							btn.Foreground = Brushes.DarkOrange;
							break;

						default:
							// 空きマス
							btn.Content = "";
							break;
					}

					UGrGameGrid.Children.Add(btn);
				}
			}
			// ゲームエリアにボタンが配置されてからでないとサイズが取れないので、最後にスケールと画面サイズを調整する
			this.UpdateScaleAndWindowSize();
		}

		/// <summary>
		/// ゴールに到達した時の最終スコア計算
		/// </summary>
		protected override void CalcScore()
		{
			// 白星 * 2^黒星
			scoreManager.currentScore = shiroHoshiCount * (int)Math.Pow(2, kuroHoshiCount);
		}

		/// <summary>
		/// Sends the score board back to a new LightReflector screen through MainWindow; returns
		/// null when the control is not hosted in a MainWindow.
		/// </summary>
		protected override Action GetScoreBoardBackAction()
		{
			// ゲーム固有の戻る先
			if (Window.GetWindow(this) is MainWindow main)
			{
				return main.ShowLightReflector;
			}
			return null;
		}

		/// <summary>
		/// Turns the imageColor string into a brush and falls back to black when the converted
		/// value is not a Brush.
		/// </summary>
		protected override Brush GetImageColorBrush()
		{
			// ゲーム固有の色を返す
			var converter = new BrushConverter();
			if (converter.ConvertFromString(imageColor) is Brush brush)
			{
				return brush;
			}
			return Brushes.Black;
		}

		// 必ず解けるマップを生成するメソッド
		private void GenerateSolvableMap()
		{
			// Random walk with retries. Each try places a start, steps forward, turns only where a
			// reflector could stand, and stops when no move is left. A try succeeds only if the
			// walk made enough bends and the goal is off the start's row or column; only then are
			// extra reflectors and stars added.
			tileBoard = new Tile[gridSize, gridSize];

			// 1. 空のマップを初期化
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					tileBoard[x, y] = new Tile();
				}
			}

			// Declared outside the retry loop so the check after the loop sees the result of the
			// last try.
			bool mapGenerated = false;
			int maxRetries = 300;

			// 曲がるまでに必要な最小直進マス数
			int minTurnInterval = 2;

			for (int retry = 0; retry < maxRetries; retry++)
			{
				// マップをクリアして初期化
				for (int y = 0; y < gridSize; y++)
				{
					for (int x = 0; x < gridSize; x++)
					{
						// Tile objects are reused across tries, so each try first wipes the
						// previous try's start, reflectors and path marks.
						tileBoard[x, y].Type = TileType.None;
						tileBoard[x, y].Direction = 0;
						tileBoard[x, y].WorkIsTrajectory = false;
					}
				}

				// One entry per step. IsCrossing records that the cell was already on the path (a
				// crossing), and IsBend that the beam turned there. A crossed cell appears once
				// for each visit.
				var currentTrajectory = new List<(int X, int Y, int Dir, bool IsCrossing, bool IsBend)>();

				// 2. ランダムにスタートを配置し、向きをランダムに決める
				startX = random.Next(gridSize);
				startY = random.Next(gridSize);

				// Keeps only directions whose first cell is on the board: a corner start offers
				// two, an edge start three.
				var initialDirs = new List<int>();
				for (int d = 0; d < 4; d++)
				{
					int nextX = startX + dx[d];
					int nextY = startY + dy[d];
					// 範囲内（上下左右）なら有効
					if ((0 <= nextX && nextX < gridSize) && (0 <= nextY && nextY < gridSize))
					{
						initialDirs.Add(d);
					}
				}

				if (initialDirs.Count == 0)
				{
					// スタートがこのマップ境界設定に対し配置できない確率は0だが安全対策として念のため
					continue;
				}

				// 初期向きがランダムで決定
				int initialDir = initialDirs[random.Next(initialDirs.Count)];
				// initialDir is kept apart from currentDir for the row or column check at the end
				// and for the Start tile's Direction.
				int currentDir = initialDir;

				// スタートマスを配置
				tileBoard[startX, startY].Type = TileType.Start;

				int currentX = startX;
				int currentY = startY;
				// Counts cells moved since the start or the last bend. Turns are offered only once
				// it reaches minTurnInterval, so with 2 there is at least one straight cell
				// between reflectors: bend, straight, bend.
				int stepsInCurrentBlock = 0;

				while (true)
				{
					// The beam enters the cell first, so all checks below are about the cell it
					// has just reached.
					currentX = currentX + dx[currentDir];
					currentY = currentY + dy[currentDir];
					stepsInCurrentBlock++;

					// 盤面外か、スタート・反射器に当たった場合は生成失敗
					if (currentX < 0 || currentX >= gridSize || currentY < 0 || currentY >= gridSize ||
						tileBoard[currentX, currentY].Type == TileType.Start ||
						tileBoard[currentX, currentY].Type == TileType.Reflector)
					{
						break;
					}

					// 既に軌道上にあったマスかどうか
					bool WorkIsTrajectory = tileBoard[currentX, currentY].WorkIsTrajectory;
					tileBoard[currentX, currentY].WorkIsTrajectory = true; // 軌道上にあるマスを記録

					var availableMoves = new List<int>();
					// 直進が可能なら候補に追加
					if (CanMove(currentX, currentY, currentDir)) availableMoves.Add(currentDir);

					// 曲がり候補の抽出
					if (WorkIsTrajectory == false && stepsInCurrentBlock >= minTurnInterval)
					{
						// (currentDir+1)%4 is the clockwise neighbour and +3 the counterclockwise
						// one; from up (0) they give right (1) and left (3).
						int rightDir = (currentDir + 1) % 4;
						int leftDir = (currentDir + 3) % 4;

						// ⚠重要⚠：currentX, currentY は直前の進行で既に次のマス移動後の座標になっているため、
						// その位置から直角に曲がる方向の空きマス（曲がる先の1歩先）をチェックする。
						// 曲がる先が空いていれば候補に追加
						if (CanMove(currentX, currentY, rightDir)) availableMoves.Add(rightDir);
						if (CanMove(currentX, currentY, leftDir)) availableMoves.Add(leftDir);
					}

					// 軌道を記録
					currentTrajectory.Add((currentX, currentY, currentDir, WorkIsTrajectory, false));

					// With no move left the walk ends. Trailing crossing entries are dropped so
					// the goal is never on a cell the beam passes earlier, which would end the
					// trace too soon.
					if (availableMoves.Count == 0)
					{
						// 進める方向が無い場合は、既に軌道上だった末尾のマスを取り除き、最後のマスをゴールとする
						while (currentTrajectory.Count > 0 && currentTrajectory.Last().IsCrossing)
						{
							currentTrajectory.RemoveAt(currentTrajectory.Count - 1);
						}
						// すべて戻っても解けない場合
						if(currentTrajectory.Count == 0)
						{
							// Only crossing entries were left, so this try fails.
							mapGenerated = false;
							break;
						}

						// 末尾のマスに戻る
						var prev = currentTrajectory.Last();
						currentX = prev.X;
						currentY = prev.Y;

						// ゴールがスタートの初期方向の直線上にある場合はリトライさせる
						bool isGoalOnStartLine = false;
						// Rejects a goal in the start's column when the beam is launched up or
						// down, or in the start's row when it is launched left or right, whether
						// the goal lies ahead of the start or behind it.
						if (initialDir == 0 || initialDir == 2)
						{
							// 上下方向に発射する時はX座標がスタートと同じならリトライ
							if (currentX == startX) isGoalOnStartLine = true;
						}
						else
						{
							// 左右方向に発射する時はY座標がスタートと同じならリトライ
							if (currentY == startY) isGoalOnStartLine = true;
						}

						// 曲がり回数が最小値以上なら生成成功
						int minBendCount = Math.Max(2, (gridSize / 3) + 1);
						// The required number of bends grows with the grid: gridSize 6 needs
						// max(2, 3) = 3, gridSize 3 needs 2 and gridSize 9 needs 4. The last entry
						// is left out of the count.
						int currentBendCount = 0;
						for (int i = 0; i < currentTrajectory.Count - 1; i++)
						{
							if (currentTrajectory[i].IsBend)
							{
								currentBendCount++;
							}
						}

						mapGenerated = (isGoalOnStartLine == false && currentBendCount >= minBendCount);
						break;
					}

					// 次に進む方向を決める
					int nextActualDir = currentDir;
					// turnDirs holds the turn options only when going straight is also possible;
					// otherwise availableMoves is used as it is.
					var turnDirs = availableMoves.Contains(currentDir) == true
									? availableMoves.Where(dir => dir != currentDir).ToList()
									: new List<int>();
					if (availableMoves.Contains(currentDir) == true && turnDirs.Count > 0)
					{
						// 直進と曲がりの両方が可能な場合は、一定確率で直進して長いルートを生み出す
						double goStraightProb = 0.75;
						// When both straight and a turn are open, the beam goes straight three
						// times in four, which makes the path longer. If only turns remain, one is
						// picked at random; if only straight remains, it is taken.
						if (random.NextDouble() < goStraightProb)
						{
							// 75%の確率で直進
							nextActualDir = currentDir;
						}
						else
						{
							// ランダムに左右に曲がる
							nextActualDir = turnDirs[random.Next(turnDirs.Count)];
						}
					}
					else
					{
						nextActualDir = availableMoves[random.Next(availableMoves.Count)];
					}

					// 新しい向きに曲がる場合は曲がりとして記録し、反射器を配置する
					if (nextActualDir != currentDir)
					{
						// The list holds value tuples, so the last entry is copied, changed and
						// written back; changing IsBend on the copy alone would be lost.
						var confirmStep = currentTrajectory.Last();
						confirmStep.IsBend = true;
						currentTrajectory[currentTrajectory.Count - 1] = confirmStep;
						// Marking the bend as Reflector during the walk makes CanMove treat it as
						// a wall, so the path never passes through a mirror cell later.
						tileBoard[currentX, currentY].Type = TileType.Reflector;
						stepsInCurrentBlock = 0;// 折返しのみカウントをクリア
					}

					currentDir = nextActualDir;
				}// End While

				// The board is wiped and rebuilt from the kept trajectory so it holds only the
				// final start, goal and bend reflectors.
				if (mapGenerated == true)
				{
					// マップをクリアして元の状態に戻す
					for (int y = 0; y < gridSize; y++)
					{
						for (int x = 0; x < gridSize; x++)
						{
							tileBoard[x, y].Type = TileType.None;
							tileBoard[x, y].Direction = 0;
							tileBoard[x, y].WorkIsTrajectory = false;
						}
					}

					// スタート・ゴール・反射器を軌道から配置
					tileBoard[startX, startY].Type = TileType.Start;
					// Start gets the launch direction the walk used, and WorkIsTrajectory keeps
					// the random reflector pass off this cell.
					tileBoard[startX, startY].Direction = initialDir;
					tileBoard[startX, startY].WorkIsTrajectory = true;

					// An entry is the goal when every field equals the last entry. This check
					// comes first, so a bend entry left last after trimming becomes the goal
					// rather than a reflector.
					foreach (var t in currentTrajectory)
					{
						// ゴールと判定されたマスの動作
						if (t.X == currentTrajectory.Last().X &&
							t.Y == currentTrajectory.Last().Y &&
							t.Dir == currentTrajectory.Last().Dir &&
							t.IsCrossing == currentTrajectory.Last().IsCrossing &&
							t.IsBend == currentTrajectory.Last().IsBend
							)
						{
							tileBoard[t.X, t.Y].Type = TileType.Goal;
							this.goalX = t.X;
							this.goalY = t.Y;
						}
						else if(t.IsBend == true)
						{
							tileBoard[t.X, t.Y].Type = TileType.Reflector;
						}
						tileBoard[t.X, t.Y].WorkIsTrajectory = true;
					}

					break; // 生成成功！ループを抜ける
				}
			}// End For

			// maxRetries 回試行しても見つからなかった場合は何も配置しない
			if (!mapGenerated)
			{
				// If every retry failed, the method returns here without adding extra reflectors
				// or stars.
				return;
			}

			// 3. 軌道外の空きマスにランダムで反射器を配置
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					// Each empty cell off the path becomes a reflector with chance 0.35; path
					// cells are never chosen, so the generated route gets no extra mirrors.
					if (tileBoard[x, y].Type == TileType.None &&
						tileBoard[x, y].WorkIsTrajectory == false &&
						random.NextDouble() < 0.35)
					{
						tileBoard[x, y].Type = TileType.Reflector;
						tileBoard[x, y].Direction = random.Next(4);
					}
				}
			}

			// スター（白）と隕石（黒）を配置
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					if (tileBoard[x, y].Type == TileType.None)
					{
						double r = random.NextDouble();
						// One draw r per remaining empty cell, path cells included: r < 0.15 gives
						// ★ (15%), 0.15 ≤ r < 0.594 gives ☆ (44.4%), and the other 40.6% stay
						// empty. Stars never turn the beam.
						if (r < 0.15)
						{
							tileBoard[x, y].Type = TileType.DoubleStar; // 黒星（15%の確率）
						}
						else if (r < 0.594)
						{
							tileBoard[x, y].Type = TileType.Star; // 白星（約44%の確率）
						}
					}
				}
			}

			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					// Every reflector, including the path's bends, gets a random direction, so the
					// route's mirrors start in random orientations.
					if (tileBoard[x, y].Type == TileType.Reflector)
					{
						// 反射器は向きを4方向ランダムに決める
						tileBoard[x, y].Direction = random.Next(4);
					}
				}
			}
		}

		/// <summary>
		/// 指定位置から指定方向へ進めるか判定
		/// </summary>
		private bool CanMove(int x, int y, int dir)
		{
			// True when the neighbour in dir is on the board and is neither the start nor a
			// reflector; the cell at x, y itself is not checked.
			int nx = x + dx[dir], ny = y + dy[dir];
			// 範囲内で、スタートと反射器以外なら有効
			return (0 <= nx && nx < gridSize) && (0 <= ny && ny < gridSize) &&
				   tileBoard[nx, ny].Type != TileType.Start &&
				   tileBoard[nx, ny].Type != TileType.Reflector;
		}

		// レーザー経路を計算するメソッド
		private void RecalculateLaser()
		{
			// 全マスの光と回収状態をリセット
			for (int y = 0; y < gridSize; y++)
			{
				// Lit and collected flags are cleared and rebuilt on every call, so rotating a
				// mirror that moves the beam away also uncollects the stars it had reached.
				for (int x = 0; x < gridSize; x++)
				{
					tileBoard[x, y].IsLit = false;
					tileBoard[x, y].IsCollected = false;
				}
			}

			// スタート位置を探す
			int curX = -1, curY = -1;
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					if (tileBoard[x, y].Type == TileType.Start)
					{
						curX = x;
						curY = y;
						// This break leaves only the inner loop; the outer scan keeps going, and
						// with a single start the result is the same.
						break;
					}
				}
			}
			// With no start nothing is traced and the status is not updated.
			if (curX == -1) return;

			// The beam leaves in the start's stored Direction; the start cell itself never turns
			// it.
			int curDir = tileBoard[curX, curY].Direction;
			tileBoard[curX, curY].IsLit = true; // スタート位置の光

			// 無限ループ防止用の通過記録（X, Y, 進行方向）
			var visited = new HashSet<(int X, int Y, int Dir)>();
			int steps = 0;
			// 4 × gridSize² is the number of distinct (x, y, direction) states, so visited catches
			// a closed loop before this limit is reached.
			int maxSteps = gridSize * gridSize * 4; // 永久ループ保険

			while (steps < maxSteps)
			{
				steps++;
				var state = (curX, curY, curDir);

				// 同じ場所・同じ向きを通ってきたら終了（閉じたループ）
				if (visited.Contains(state)) break;
				// A repeated position with the same direction means the beam is in a closed loop
				// and would repeat forever.
				visited.Add(state);

				// 進める
				int nextX = curX + dx[curDir];
				int nextY = curY + dy[curDir];

				// 画面外なら終了
				if (nextX < 0 || nextX >= gridSize || nextY < 0 || nextY >= gridSize)
				{
					// Leaving the board ends the beam; cells lit and stars collected up to here
					// still count.
					break;
				}

				// 移動して移動先のマスを照射
				curX = nextX;
				curY = nextY;

				Tile curTile = tileBoard[curX, curY];
				// Entering a cell lights it. A reflector then turns the beam by parity: ／ applies
				// XOR 1 (up 0 ↔ right 1, down 2 ↔ left 3), and ＼ applies XOR 3 (up 0 ↔ left 3,
				// right 1 ↔ down 2).
				curTile.IsLit = true;

				// ゴールに到達した場合！！
				if (curTile.Type == TileType.Goal)
				{
					// Reaching the goal recounts, shows the final score and clears the game, then
					// returns before the update at the end of the method.
					CountItems();
					UpdateGameStatus();
					OnGameCleared(); // クリア判定
					return;
				}

				// 鏡にあたった場合
				if (curTile.Type == TileType.Reflector)
				{
					// 仕様：最初は／または＼。鏡は回転できる。
					// Direction 0,2 は「／」、Direction 1,3 は「＼」
					if (curTile.Direction % 2 == 0)
					{
						// ／ の向き (上下左右が入れ替わる XOR 1)
						curDir = curDir ^ 1;
					}
					else
					{
						// ＼ の向き (上下左右が入れ替わる XOR 3)
						curDir = curDir ^ 3;
					}
				}

				// スターや隕石を通過したら回収済みにする
				if (curTile.Type == TileType.Star || curTile.Type == TileType.DoubleStar)
				{
					// Passing a star only sets its flag; counting happens in CountItems after the
					// trace ends.
					curTile.IsCollected = true;
				}
			}

			// A beam that hits a wall or loops still updates the counts and score, so the status
			// shows partial progress.
			CountItems();
			CalcScore();
			UpdateGameStatus();
		}

		// 回収したアイテム数を数え直すメソッド
		private void CountItems()
		{
			// Counts flagged cells from scratch, so a star the beam crosses twice is still counted
			// once.
			shiroHoshiCount = 0;
			kuroHoshiCount = 0;
			for (int y = 0; y < gridSize; y++)
			{
				for (int x = 0; x < gridSize; x++)
				{
					if (tileBoard[x, y].IsCollected)
					{
						if (tileBoard[x, y].Type == TileType.Star) shiroHoshiCount++;
						if (tileBoard[x, y].Type == TileType.DoubleStar) kuroHoshiCount++;
					}
				}
			}
		}

		/// <summary>
		/// Arrow for the start tile's launch direction, in the same 0–3 order as dx and dy; any
		/// other value shows nothing.
		/// </summary>
		private string GetArrowChar(int dir) => dir switch
		{
			0 => "▲",
			1 => "▶",
			2 => "▼",
			3 => "◀",
			_ => ""
		};

		// 鏡をクリックした時の回転動作処理
		private void Tile_Click(object sender, RoutedEventArgs e)
		{
			// ゲーム終了後などは操作不可に
			if (this.isGameCleared == true)
			{
				// After a clear, clicks do nothing, so the cleared board stays as it is shown.
				return;
			}

			// The Tag Point set in UpdateGameGridDisplay gives the tile indices; clicks on cells
			// that are not reflectors change nothing.
			if (sender is Button btn &&
				btn.Tag is Point posTile &&
				this.tileBoard[(int)posTile.X, (int)posTile.Y] is Tile workTile)
			{
				if (workTile.Type == TileType.Reflector)
				{
					// 方向を回転（0 -> 1 -> 2 -> 3 -> 0）
					workTile.Direction = (workTile.Direction + 1) % 4;
					// Each click adds 1 mod 4, which flips between ／ and ＼, so two clicks bring
					// back the same mirror behaviour. The beam is traced again, which may clear
					// the game, and then the buttons are rebuilt.
					RecalculateLaser(); // レーザー照射経路を再計算
					UpdateGameGridDisplay(); // 複数箇所があるので、全セルを総入れ替えする（変化範囲が大きい時の更新処理）
				}
			}
		}

	}
}

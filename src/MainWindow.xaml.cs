/*
 * Shows one screen at a time in MainContent. Each Show method builds a new control, so a screen
 * starts over every time it is shown; SwitchScreen restores the window's initial size, and the
 * SizeChanged handler then centres the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace GoPuzz
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Window size read from XAML right after InitializeComponent; ResetWindowSize uses it to
		/// undo any size a screen set.
		/// </summary>
		private readonly double _defaultWidth;
		private readonly double _defaultHeight;

		public MainWindow()
		{
			InitializeComponent();

			// XAMLの初期サイズを保持
			_defaultWidth = this.Width;
			_defaultHeight = this.Height;

			ShowMenu();
		}

		// メニュー画面
		public void ShowMenu()
		{
			SwitchScreen(new MenuUserControl());
		}

		// ゲーム1：ColorConnectLoop
		public void ShowColorConnectLoop()
		{
			SwitchScreen(new ColorConnectLoopUserControl());
		}

		// ゲーム2：GravityNumber
		public void ShowGravityNumber()
		{
			SwitchScreen(new GravityNumberUserControl());
		}

		// ゲーム3：LightReflector
		public void ShowLightReflector()
		{
			SwitchScreen(new LightReflectorUserControl());
		}

		// ゲーム4：OneStrokeChange
		public void ShowOneStrokeChange()
		{
			SwitchScreen(new OneStrokeChangeUserControl());
		}

		// ゲーム5：DiceMatch
		public void ShowDiceMatch()
		{
			SwitchScreen(new DiceMatchUserControl());
		}

		// 遊び方画面
		public void ShowHelp()
		{
			SwitchScreen(new HelpUserControl());
		}

		/// <summary>
		/// UserControlを切り替え
		/// </summary>
		public void SwitchScreen(UserControl newScreen)
		{
			MainContent.Content = newScreen;

			// 既存のサイズ調整ロジックに委譲
			ResetWindowSize();
		}

		/// <summary>
		/// Limits are lifted before the size is restored, so min or max values left by the previous
		/// screen cannot clamp the default size.
		/// </summary>
		public void ResetWindowSize()
		{
			// 制限解除
			this.MinWidth = 0;
			this.MinHeight = 0;
			this.MaxWidth = double.PositiveInfinity;
			this.MaxHeight = double.PositiveInfinity;

			// デフォルトサイズに戻す
			this.Width = _defaultWidth;
			this.Height = _defaultHeight;
		}

		private void MainWindow_SizeChanged(object sender, System.EventArgs e)
		{
			// サイズ変更後に中央配置
			try
			{
				// Centres the window by its Width and Height inside the desktop work area, which
				// excludes the taskbar.
				var workArea = SystemParameters.WorkArea;
				this.Left = workArea.Left + (workArea.Width - this.Width) / 2;
				this.Top = workArea.Top + (workArea.Height - this.Height) / 2;
			}
			catch (System.Exception)
			{
			}
		}
	}
}

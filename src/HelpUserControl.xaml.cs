/*
 * Help panel for the five games. When it loads, it resizes its host window to a fixed 900×650,
 * makes that the minimum size and shows the first game's section. Each side-menu button carries a
 * game key in its Tag, which the click handler passes to ShowHelp. ShowHelp rebuilds the content
 * pane from scratch each time as one StackPanel of TextBlocks made by CreateTextBlock. The back
 * button hands control to the main window's ShowMenu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GoPuzz
{
    public partial class HelpUserControl : UserControl
    {
        public HelpUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on Loaded rather than in the constructor because Window.GetWindow only finds a
        /// window once the control is in a window's tree. Before then it returns null, and the
        /// resize is skipped.
        /// </summary>
        private void HelpUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                // Minimums are cleared first so that a larger minimum left on the window cannot
                // hold it above the 900×650 set next.
                win.MinWidth = 0;
                win.MinHeight = 0;
                win.Width = 900;
                win.Height = 650;
                // The new size then becomes the floor, so the user can enlarge the window but not
                // shrink it below 900×650.
                win.MinWidth = win.Width;
                win.MinHeight = win.Height;
            }
            // Opening on the first game's key means the content pane is never blank on entry.
            ShowHelp("ColorConnect");
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a Button with a string Tag gets through. The key must match a case label in
            // ShowHelp exactly. Any other string produces an empty pane.
            if (sender is Button btn && btn.Tag is string gameKey)
            {
                ShowHelp(gameKey);
            }
        }

        private void BtnBackToMenu_Click(object sender, RoutedEventArgs e)
        {
            // Navigation happens only when the application's main window is a MainWindow.
            // Otherwise the click does nothing.
            if (Application.Current.MainWindow is MainWindow mw)
            {
                mw.ShowMenu();
            }
        }

        private void ShowHelp(string gameKey)
        {
            // ContentGrid is a single-cell Grid, so without clearing it each new panel would be
            // drawn on top of the previous one.
            ContentGrid.Children.Clear();
            StackPanel sp = new StackPanel();

            // Every case uses the same layout: a 28pt title with a 20-unit gap, then bold headers
            // in that game's accent colour alternating with white body text, all at 20pt. There is
            // no default branch, so an unmatched key adds an empty StackPanel.
            switch (gameKey)
            {
                case "ColorConnect":
                    sp.Children.Add(CreateTextBlock("1. カラー・コネクト・ループ", 28, true, "#FFFFF8B7", 20));
                    sp.Children.Add(CreateTextBlock("【ゲーム概要】", 20, true, "#FFFFF8B7", 10));
                    sp.Children.Add(CreateTextBlock("盤面のマスを回転させ、バラバラになった同じ色の線を繋げて、閉じられたひとつの輪（ループ）を完成させるパズルゲームです。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【ルール】", 20, true, "#FFFFF8B7", 10));
                    sp.Children.Add(CreateTextBlock("マスに描かれた直線やカーブを繋げて行き、綺麗に閉じられた輪になればクリアとなります。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【操作方法】", 20, true, "#FFFFF8B7", 10));
                    sp.Children.Add(CreateTextBlock("マウス操作：回したいマスを「クリック」すると、そのマスが時計回りに90度回転します。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【スコア管理】", 20, true, "#FFFFF8B7", 10));
                    sp.Children.Add(CreateTextBlock("ループを構成するマスの数（パスの長さ）がスコアとなります。", 20, false, "#FFFFFF", 10));
                    break;

                case "GravityNumber":
                    sp.Children.Add(CreateTextBlock("2. グラビティ・ナンバー", 28, true, "#FFDCBAD9", 20));
                    sp.Children.Add(CreateTextBlock("【ゲーム概要】", 20, true, "#FFDCBAD9", 10));
                    sp.Children.Add(CreateTextBlock("数字ブロックを上下左右の重力で一斉にスライドさせ、同じ数字を合体させて大きな数字を作っていくパズル（2048ベース）です。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【ルール】", 20, true, "#FFDCBAD9", 10));
                    sp.Children.Add(CreateTextBlock("ブロックを動かすたびに、空きマスへ新しい数字が出現します。出現数は盤面サイズが大きくなると増えます。合体を繰り返し、設定された目標の数に到達すればクリアとなります。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【操作方法】", 20, true, "#FFDCBAD9", 10));
                    sp.Children.Add(CreateTextBlock("画面上の矢印ボタンをクリック、またはキーボードの「矢印キー（Up, Down, Left, Right）、またはWASDキー」でブロックをスライドさせます。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【スコア管理】", 20, true, "#FFDCBAD9", 10));
                    sp.Children.Add(CreateTextBlock("クリアまでにかかった「手数」がスコアとなります。手数が少ないほど順位が高くなります。", 20, false, "#FFFFFF", 10));
                    break;

                case "LightReflector":
                    sp.Children.Add(CreateTextBlock("3. ライト・リフレクター", 28, true, "#FFB7F3C2", 20));
                    sp.Children.Add(CreateTextBlock("【ゲーム概要】", 20, true, "#FFB7F3C2", 10));
                    sp.Children.Add(CreateTextBlock("スタートの「日」から発射される光を、鏡（リフレクター）を回転させて反射させ、ゴールの「月」まで導きながら星を回収するパズルです。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【ルール】", 20, true, "#FFB7F3C2", 10));
                    sp.Children.Add(CreateTextBlock("日の光が最終的に月に到達し照らすことができればクリアです。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【アイテム】", 20, true, "#FFB7F3C2", 10));
                    // The \n escapes break this block into separate lines inside one TextBlock,
                    // and each line still wraps on its own.
                    sp.Children.Add(CreateTextBlock("白抜きの星：回収するとスコア +1\n塗りつぶしの星：回収するとスコアを「2倍」します。回収した数だけ効果があります。\n※星は残っていても月に光が届けばクリア可能です。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【操作方法】", 20, true, "#FFB7F3C2", 10));
                    sp.Children.Add(CreateTextBlock("鏡のマスを「クリック」すると、時計回りに90度回転します。（日と月は回転不可）", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【スコア管理】", 20, true, "#FFB7F3C2", 10));
                    sp.Children.Add(CreateTextBlock("回収できた星の数に応じた獲得スコア。スコアが高いほど高い順位になります。", 20, false, "#FFFFFF", 10));
                    break;

                case "OneStroke":
                    sp.Children.Add(CreateTextBlock("4. ワン・ストローク・チェンジ", 28, true, "#FFB2E7EC", 20));
                    sp.Children.Add(CreateTextBlock("【ゲーム概要】", 20, true, "#FFB2E7EC", 10));
                    sp.Children.Add(CreateTextBlock("一筆書きの要領でマスを反転させながらゴールに向かい、盤面の色を統一するパズルゲームです。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【ルール】", 20, true, "#FFB2E7EC", 10));
                    sp.Children.Add(CreateTextBlock("ゴールにたどり着いたときに、スタートとゴールを除くすべてのマスが、クリア色で統一されていればクリアとなります。一度通ったマスでも何回でも重複して通ることができます。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【操作方法】", 20, true, "#FFB2E7EC", 10));
                    sp.Children.Add(CreateTextBlock("現在位置から上下左右に隣接するマスを「クリック」して進むか、画面上の矢印ボタン、またはキーボードの「矢印キー／WASDキー」で移動します。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【スコア管理】", 20, true, "#FFB2E7EC", 10));
                    sp.Children.Add(CreateTextBlock("クリアまでの移動回数がスコアとなります。移動回数が少ないほど高順位となります。", 20, false, "#FFFFFF", 10));
                    break;

                case "DiceMatch":
                    sp.Children.Add(CreateTextBlock("5. ダイス・マッチ", 28, true, "#FFDCC2C2", 20));
                    sp.Children.Add(CreateTextBlock("【ゲーム概要】", 20, true, "#FFDCC2C2", 10));
                    sp.Children.Add(CreateTextBlock("サイコロ（ダイス）を上下左右に転がし、床（マス）に描かれたターゲットの数値と、サイコロの「底面」の数値を一致させて消していくパズル。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【ルール】", 20, true, "#FFDCC2C2", 10));
                    sp.Children.Add(CreateTextBlock("盤面内にあるすべてのターゲットマスを正しい底面の目で踏んで消去すればクリアとなります。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【操作方法】", 20, true, "#FFDCC2C2", 10));
                    sp.Children.Add(CreateTextBlock("画面上の「上・下・左・右」の矢印ボタン、またはキーボードの「矢印キー／WASDキー」でサイコロを各方向に転がします。", 20, false, "#FFFFFF", 10));
                    sp.Children.Add(CreateTextBlock("【スコア管理】", 20, true, "#FFDCC2C2", 10));
                    sp.Children.Add(CreateTextBlock("サイコロを転がした総回数がスコアとなります。回数が少ないほど高順位となります。", 20, false, "#FFFFFF", 10));
                    break;
            }

            // The panel is added only after it is fully built, so the grid gains one child per
            // call.
            ContentGrid.Children.Add(sp);
        }

        /// <summary>
        /// Internal and static, so other classes in the assembly can build text the same way
        /// without an instance. Only the bottom margin is set, which spaces blocks that are stacked
        /// vertically.
        /// </summary>
        internal static TextBlock CreateTextBlock(string text, double fontSize, bool isBold, string hexColor = "#FFFFFF", double bottomMargin = 10)
        {
            // BrushConverter parses the hex string, for example "#FFFFFF", into a SolidColorBrush,
            // which the cast relies on. A string the converter cannot parse makes it throw. Wrap
            // works here because the enclosing ScrollViewer scrolls only vertically, which keeps
            // the width bounded so long sentences break onto new lines.
            TextBlock tb = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal,
                Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(hexColor),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, bottomMargin)
            };
            return tb;
        }
    }
}

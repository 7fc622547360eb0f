/*
 * These tests check how ScoreManager saves, reloads, ranks and trims scores. Each one builds a
 * manager the way the game does, with a JSON file per title under a Scores folder in the base
 * directory. NewScores deletes that file first so a test starts empty. OpenScores is called a
 * second time on the same title to read back what AddScore wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GoPuzz.Tests
{
    public class ScoreManagerTests
    {
        /// <summary>
        /// This is the path the tests expect ScoreManager to use, so they can delete or corrupt its
        /// file directly.
        /// </summary>
        private static string ScoreFile(string title) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scores", title + "_Scores.json");

        // Sets up the scores as GridGameBaseUserControl's constructor does.
        private static ScoreManager OpenScores(string title, bool isAscending = false)
        {
            var scores = new ScoreManager();
            scores.InitializeList([5, 7, 9, 11]);
            scores.SetFileName(title);
            scores.isAscending = isAscending;
            scores.LoadScores();
            return scores;
        }

        // Removes a file left by an earlier test run.
        private static void DeleteScoreFile(string title)
        {
            string path = ScoreFile(title);
            if (File.Exists(path)) File.Delete(path);
        }

        // A first game run.
        private static ScoreManager NewScores(string title, bool isAscending = false)
        {
            DeleteScoreFile(title);
            return OpenScores(title, isAscending);
        }

        /// <summary>
        /// Rows are projected to value tuples so that Assert.Equal compares their contents.
        /// </summary>
        private static List<(int Rank, int Score, int GridSize, string Label, DateTime Date)> Rows(ScoreManager scores, int gridSize) =>
            scores.GetRankedScores(gridSize).Select(r => (r.Rank, r.Score, r.GridSize, r.GridSizeLabel, r.Date)).ToList();

        [Fact]
        public void RegisteredScoresLoadBackInTheSameRankingForTheNextGame()
        {
            var game = NewScores("JobGame", isAscending: true);
            game.AddScore(12, 5);
            game.AddScore(8, 5);
            game.AddScore(30, 9);

            // A new manager reads only the file, so matching rows here show that AddScore saved
            // them.
            var nextGame = OpenScores("JobGame", isAscending: true);

            // Ascending order puts 8 before 12, and the size-9 score stays out of the 5x5 list.
            Assert.Equal([(1, 8, 5, "5x5"), (2, 12, 5, "5x5")], Rows(nextGame, 5).Select(r => (r.Rank, r.Score, r.GridSize, r.Label)));
            // Size 0 is the merged list; the others are the sizes passed to InitializeList.
            foreach (int size in new[] { 0, 5, 7, 9, 11 })
                Assert.Equal(Rows(game, size), Rows(nextGame, size));
        }

        [Fact]
        public void TrimmingKeepsTheBestScoresAndTheNewerAmongTies()
        {
            var scores = NewScores("Trim");
            scores.maxScoresPerSize = 2;
            scores.AddScore(30, 7);
            // The sleep keeps the first 30 older than the second one. With a limit of two, the 10
            // is dropped and the newer 30 is listed first.
            Thread.Sleep(20);
            scores.AddScore(10, 7);
            scores.AddScore(30, 7);

            var rows = Rows(OpenScores("Trim"), 7);

            Assert.Equal([30, 30], rows.Select(r => r.Score));
            Assert.True(rows[0].Date > rows[1].Date);
        }

        [Theory]
        [InlineData(true, new[] { 3, 5, 9 })]
        [InlineData(false, new[] { 9, 5, 3 })]
        public void IsAscendingDecidesWhetherLowOrHighScoresComeFirst(bool isAscending, int[] expected)
        {
            var scores = NewScores("Order" + isAscending, isAscending);
            scores.maxScoresPerSize = 3;
            // The fourth score is the worst for the chosen order, so the limit of three trims it.
            foreach (int score in new[] { 5, 9, 3, isAscending ? 10 : 1 })
                scores.AddScore(score, 5);

            Assert.Equal(expected, Rows(scores, 5).Select(r => r.Score));
            // With only size 5 used, the merged list equals the 5x5 list.
            Assert.Equal(expected, Rows(scores, 0).Select(r => r.Score));
        }

        [Fact]
        public void RankingMergesAllSizesForZeroAndRanksEachSizeOnItsOwnOtherwise()
        {
            var scores = NewScores("Ranking");
            scores.AddScore(10, 5);
            scores.AddScore(40, 5);
            scores.AddScore(20, 7);
            scores.AddScore(30, 7);

            Assert.Equal([(1, 40, "5x5"), (2, 30, "7x7"), (3, 20, "7x7"), (4, 10, "5x5")],
                Rows(scores, 0).Select(r => (r.Rank, r.Score, r.Label)));
            Assert.Equal([(1, 30, "7x7"), (2, 20, "7x7")],
                Rows(scores, 7).Select(r => (r.Rank, r.Score, r.Label)));
            // Size 3 is not in the list, so every size is returned, each ranked from 1 in its own
            // group.
            Assert.Equal([(1, 40, "5x5"), (2, 10, "5x5"), (1, 30, "7x7"), (2, 20, "7x7")],
                Rows(scores, 3).Select(r => (r.Rank, r.Score, r.Label)));
        }

        [Fact]
        public void LoadingKeepsTheListsWithoutAFileAndSurvivesABrokenOne()
        {
            var scores = NewScores("Load");
            scores.AddScore(15, 9);
            var before = Rows(scores, 0);

            // Loading a missing file leaves the lists in memory unchanged.
            DeleteScoreFile("LoadMissing");
            scores.SetFileName("LoadMissing");
            scores.LoadScores();
            Assert.Equal(before, Rows(scores, 0));

            // Truncated JSON makes the load come back with no scores.
            File.WriteAllText(ScoreFile("Load"), "[{ \"Score\": 1,");
            var broken = OpenScores("Load");
            Assert.Empty(broken.GetRankedScores(0));
            broken.AddScore(20, 9);
            // The broken file is still unchanged after a score is added.
            Assert.Equal("[{ \"Score\": 1,", File.ReadAllText(ScoreFile("Load")));
        }
    }
}

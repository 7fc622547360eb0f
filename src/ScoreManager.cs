/*
 * Keeps score records grouped by board size, caps each group at maxScoresPerSize, and saves all
 * groups as one flat JSON array in a file under the app folder. SetFileName supplies the path
 * before LoadScores or SaveScores use it. InitializeList can add sizes that should exist even with
 * no scores. AddScore trims and saves at once. GetRankedScores turns the groups into numbered
 * rows. isAscending decides whether lower or higher scores come first, both for trimming and for
 * ranking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GoPuzz
{
    public class ScoreRecord
    {
        public int Score { get; set; }
        public int GridSize { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A flat display row; GridSizeLabel repeats the size twice, so 4 becomes "4x4".
    /// </summary>
    public class RankedScoreRecord
    {
        public int Rank { get; set; }
        public int Score { get; set; }
        public int GridSize { get; set; }
        public string GridSizeLabel { get; set; }
        public DateTime Date { get; set; }
    }

    public class ScoreManager
    {
        public bool isAscending = false;                        // Maintain high scores
        public int maxScoresPerSize = 20;                    // Max number of scores saved each grid size.
        public int currentScore = 0;

        /// <summary>
        /// Key is the board size. Every record in a list has that same GridSize, which lets
        /// SaveScores flatten and LoadScores regroup.
        /// </summary>
        private readonly Dictionary<int, List<ScoreRecord>> _scoresPerSize = new Dictionary<int, List<ScoreRecord>>();
        private string _filePath = "";                   // json file name

        public ScoreManager()
        {
        }

        // Initialize scoreList array 
        public void InitializeList(int[] sizeList)
        {
            for (int i = 0; i < sizeList.Length; i++)
            {
                // A size listed twice, or one that already has scores, is reset to an empty list.
                _scoresPerSize[sizeList[i]] = new List<ScoreRecord>();
            }
        }

        // Initialize file name
        public void SetFileName(string _fileName)
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string scoresFolder = System.IO.Path.Combine(basePath, "Scores");

            if (!Directory.Exists(scoresFolder))
            {
                Directory.CreateDirectory(scoresFolder);
            }

            // For example, "Easy" gives Scores\Easy_Scores.json under the application base
            // directory.
            _filePath = System.IO.Path.Combine(scoresFolder, _fileName + "_Scores.json");
        }

        // Add a new score
        public void AddScore(int score, int gridSize)
        {
            // Unknown sizes get a list on first use, so any size can be added without
            // InitializeList.
            if (!_scoresPerSize.ContainsKey(gridSize))
            {
                _scoresPerSize[gridSize] = new List<ScoreRecord>();
            }

            _scoresPerSize[gridSize].Add(new ScoreRecord
            {
                Score = score,
                GridSize = gridSize,
                Date = DateTime.Now
            });

            // Trims before saving, so the file never holds more than maxScoresPerSize records per
            // size.
            TrimScores(gridSize);
            SaveScores();
        }

        // Keep only top N scores for a specific grid size
        private void TrimScores(int gridSize)
        {
            if (_scoresPerSize.ContainsKey(gridSize))
            {
                // With maxScoresPerSize 20 and descending order, adding a 21st score drops the
                // lowest one. Equal scores put the newer date first, so among ties the oldest is
                // dropped. The result also stays sorted.
                _scoresPerSize[gridSize] = (isAscending
                    ? _scoresPerSize[gridSize].OrderBy(s => s.Score)
                    : _scoresPerSize[gridSize].OrderByDescending(s => s.Score))
                    .ThenByDescending(s => s.Date)
                    .Take(maxScoresPerSize)
                    .ToList();
            }
        }

        // Keep all grid sizes to max scores
        public void TrimAllScores()
        {
            // Keys are copied first because TrimScores replaces dictionary values while the loop
            // runs.
            foreach (int gridSize in _scoresPerSize.Keys.ToList())
            {
                TrimScores(gridSize);
            }
        }

        // Sort scores for one specific grid size
        public void SortScores(int gridSize)
        {
            if (_scoresPerSize.ContainsKey(gridSize))
            {
                // Same order as TrimScores but without the cap, so no records are removed.
                _scoresPerSize[gridSize] = (isAscending
                    ? _scoresPerSize[gridSize].OrderBy(s => s.Score)
                    : _scoresPerSize[gridSize].OrderByDescending(s => s.Score))
                    .ThenByDescending(s => s.Date)
                    .ToList();
            }
        }

        // Sort all grid sizes
        public void SortAllScores()
        {
            foreach (int gridSize in _scoresPerSize.Keys.ToList())
            {
                SortScores(gridSize);
            }
        }

        // Get all of the scores
        public List<ScoreRecord> GetAllScores()
        {
            List<ScoreRecord> allScores = new List<ScoreRecord>();
            foreach (var gridList in _scoresPerSize.Values)
            {
                allScores.AddRange(gridList);
            }

            return allScores;
        }

        // Get scores ordered by rank, optionally filtered by grid size
        public List<RankedScoreRecord> GetRankedScores(int gridSize = 0)
        {
            List<RankedScoreRecord> rankedScores = new List<RankedScoreRecord>();

            // Size 0 merges every size into one ranking, so a 3x3 score and a 5x5 score share one
            // rank sequence.
            if (gridSize == 0)
            {
                // Combine all sizes, sorted by Score descending/ascending
                List<ScoreRecord> allScores = new List<ScoreRecord>();
                foreach (int size in _scoresPerSize.Keys)
                {
                    allScores.AddRange(_scoresPerSize[size]);
                }

                // LINQ ordering is stable, so equal scores keep their merged order and are not
                // ordered by date here.
                if (isAscending)
                    allScores = allScores.OrderBy(r => r.Score).ToList();
                else
                    allScores = allScores.OrderByDescending(r => r.Score).ToList();

                for (int i = 0; i < allScores.Count; i++)
                {
                    rankedScores.Add(new RankedScoreRecord
                    {
                        Rank = i + 1,
                        Score = allScores[i].Score,
                        GridSize = allScores[i].GridSize,
                        GridSizeLabel = $"{allScores[i].GridSize}x{allScores[i].GridSize}",
                        Date = allScores[i].Date
                    });
                }
            }
            else if (gridSize < 0 || !_scoresPerSize.ContainsKey(gridSize))
            {
                // Every grid size, each ranked within its own size
                foreach (int size in _scoresPerSize.Keys)
                {
                    List<ScoreRecord> scores = _scoresPerSize[size];
                    for (int i = 0; i < scores.Count; i++)
                    {
                        rankedScores.Add(new RankedScoreRecord
                        {
                            Rank = i + 1,
                            Score = scores[i].Score,
                            GridSize = scores[i].GridSize,
                            GridSizeLabel = $"{scores[i].GridSize}x{scores[i].GridSize}",
                            Date = scores[i].Date
                        });
                    }
                }
            }
            else
            {
                // Only one specific grid size with ranking within that size
                List<ScoreRecord> scores = _scoresPerSize[gridSize];
                List<ScoreRecord> sorted;
                // Sorts by score only; ties keep the stored order, which TrimScores leaves newest
                // first.
                if (isAscending)
                    sorted = scores.OrderBy(r => r.Score).ToList();
                else
                    sorted = scores.OrderByDescending(r => r.Score).ToList();

                for (int i = 0; i < sorted.Count; i++)
                {
                    rankedScores.Add(new RankedScoreRecord
                    {
                        Rank = i + 1,
                        Score = sorted[i].Score,
                        GridSize = sorted[i].GridSize,
                        GridSizeLabel = $"{sorted[i].GridSize}x{sorted[i].GridSize}",
                        Date = sorted[i].Date
                    });
                }
            }

            return rankedScores;
        }

        // Save Scores
        public void SaveScores()
        {
            try
            {
                // Records are written as one flat array; their GridSize fields carry the grouping.
                var allScores = _scoresPerSize.Values.SelectMany(list => list).ToList();
                string json = JsonSerializer.Serialize(allScores, new JsonSerializerOptions { WriteIndented = true });
                // Any serialization or I/O exception is caught and ignored, so callers get no
                // signal of failure.
                File.WriteAllText(_filePath, json);
            }
            catch (Exception)
            {
            }
        }

        // Load Scores
        public void LoadScores()
        {
            // With no file, the existing lists are left unchanged.
            if (!File.Exists(_filePath))
                return;

            // Existing sizes are emptied but kept, so sizes from InitializeList still show up with
            // no records. Keys are copied first because the loop replaces dictionary values.
            foreach (int gridSize in _scoresPerSize.Keys.ToList())
            {
                _scoresPerSize[gridSize] = new List<ScoreRecord>();
            }

            try
            {
                string json = File.ReadAllText(_filePath);
                var loadedScores = JsonSerializer.Deserialize<List<ScoreRecord>>(json);

                if (loadedScores != null)
                {
                    foreach (var score in loadedScores)
                    {
                        // Sizes found only in the file get new lists. Loaded records are not
                        // trimmed or sorted here; TrimAllScores or SortAllScores do that.
                        if (!_scoresPerSize.ContainsKey(score.GridSize))
                        {
                            _scoresPerSize[score.GridSize] = new List<ScoreRecord>();
                        }
                        _scoresPerSize[score.GridSize].Add(score);
                    }
                }
            }
            catch (Exception)
            {
                // The unreadable file is kept: with no path, SaveScores cannot write over it.
                _filePath = "";
            }
        }
    }
}

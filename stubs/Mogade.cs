// Stand-in for Mogade, the online leaderboard service. The game's server is not rebuilt: this
// client keeps a real leaderboard in memory for the run, one per leaderboard key, and answers
// every call at once, with Success true, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mogade
{
    public enum LeaderboardScope
    {
        Overall
    }

    public class Score
    {
        public string UserName { get; set; }
        public int Points { get; set; }
    }

    public class SavedScore
    {
    }

    public class LeaderboardScores
    {
        public int Page { get; set; }
        public IList<Score> Scores { get; set; }
    }

    public class Response<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
    }
}

namespace Mogade.WindowsPhone
{
    public enum UniqueIdStrategy
    {
        MacAddress
    }

    public class MogadeConfiguration
    {
        public static void Configuration(Action<MogadeConfiguration> configure)
        {
            // The configuration object is thrown away after the callback, so nothing configured
            // here is kept.
            configure(new MogadeConfiguration());
        }

        /// <summary>
        /// Empty here; the real Mogade client uses this to choose how the device's unique id is
        /// made.
        /// </summary>
        public void UsingUniqueIdStrategy(UniqueIdStrategy strategy)
        {
        }
    }

    public interface IMogadeClient
    {
        void LogApplicationStart();
        void SaveScore(string leaderboardKey, Score score, Action<Response<SavedScore>> callback);
        void GetLeaderboard(string leaderboardKey, LeaderboardScope scope, int page, int records, Action<Response<LeaderboardScores>> callback);
        void GetRank(string leaderboardKey, string userName, LeaderboardScope scope, Action<Response<int>> callback);
    }

    public class MogadeClient : IMogadeClient
    {
        /// <summary>
        /// Each leaderboard holds every user name's best score, best first.
        /// </summary>
        Dictionary<string, List<Score>> m_leaderboards = new Dictionary<string, List<Score>>();

        /// <summary>
        /// The game key and secret are ignored; the real client uses them to sign its calls to the
        /// Mogade server.
        /// </summary>
        public static IMogadeClient Initialize(string gameKey, string secret)
        {
            return new MogadeClient();
        }

        /// <summary>
        /// Does nothing here, where the real client reports the start to the server.
        /// </summary>
        public void LogApplicationStart()
        {
        }

        List<Score> Ranked(string leaderboardKey)
        {
            List<Score> scores;
            if (!m_leaderboards.TryGetValue(leaderboardKey, out scores))
            {
                scores = new List<Score>();
                m_leaderboards[leaderboardKey] = scores;
            }
            return scores;
        }

        public void SaveScore(string leaderboardKey, Score score, Action<Response<SavedScore>> callback)
        {
            lock (m_leaderboards)
            {
                List<Score> scores = Ranked(leaderboardKey);
                Score best = scores.FirstOrDefault(s => s.UserName == score.UserName);
                if (best == null || score.Points > best.Points)
                {
                    scores.Remove(best);
                    // A new score goes below the equal ones already held.
                    int rank = scores.Count(s => s.Points >= score.Points);
                    scores.Insert(rank, new Score { UserName = score.UserName, Points = score.Points });
                }
            }
            callback(new Response<SavedScore> { Success = true, Data = new SavedScore() });
        }

        public void GetLeaderboard(string leaderboardKey, LeaderboardScope scope, int page, int records, Action<Response<LeaderboardScores>> callback)
        {
            List<Score> pageScores = new List<Score>();
            lock (m_leaderboards)
            {
                if (page > 0)
                {
                    pageScores.AddRange(Ranked(leaderboardKey).Skip((page - 1) * records).Take(records));
                }
            }
            callback(new Response<LeaderboardScores> { Success = true, Data = new LeaderboardScores { Page = page, Scores = pageScores } });
        }

        public void GetRank(string leaderboardKey, string userName, LeaderboardScope scope, Action<Response<int>> callback)
        {
            int rank;
            lock (m_leaderboards)
            {
                rank = Ranked(leaderboardKey).FindIndex(s => s.UserName == userName) + 1;
            }
            callback(new Response<int> { Success = true, Data = rank });
        }
    }
}

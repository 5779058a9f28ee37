/*
 * Keeps one scoring wrapper per song id and routes loading, move scoring and closing to it. Load
 * must run for a song before ScoreMove, which otherwise throws on the missing key. Close leaves
 * the wrapper in the map, so a later Load reuses it.
 */
using System.Collections.Generic;

namespace WelsaRix {
    public class JDCScoringManager : Manager {
        private Dictionary<string, JDCScoringWrapper> _scorings;

        private static JDCScoringManager s_instance;
        public static JDCScoringManager Instance { get { return s_instance; } }

        public override void Init() {
            if (s_instance != null) {
                return;
            }

            s_instance = this;

            _scorings = new Dictionary<string, JDCScoringWrapper>();
        }

        /// <summary>
        /// Always returns true; the native load result is only logged by the wrapper.
        /// </summary>
        public bool Load(string songId, string moveName) {
            if (!_scorings.ContainsKey(songId)) {
                _scorings.Add(songId, new JDCScoringWrapper());
            }

            JDCScoringWrapper scoring = _scorings[songId];
            scoring.loadClassifier(songId, moveName);

            return true;
        }

        public ScoreResult ScoreMove(string songId, string moveName, double startTime, int duration, List<BufferedMove> moveData) {
            JDCScoringWrapper scoring = _scorings[songId];
            return scoring.scoreMoveWrapper(moveName, startTime, duration, moveData);
        }

        /// <summary>
        /// Returns true for songs that were never loaded.
        /// </summary>
        public bool Close(string songId) {
            JDCScoringWrapper scoring;
            if (_scorings.TryGetValue(songId, out scoring)) {
                UnityEngine.Debug.Log("=v= close score songid = " + songId);
                return scoring.CloseScore();
            } else {
                // Already closed
                return true;
            }
        }
    }
}

/*
 * Calls the native jdScoring library to load a move classifier from a downloaded binary resource,
 * score buffered moves against it, and close scoring. The native functions take no instance
 * argument, only the move name and data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace WelsaRix {
    public class JDCScoringWrapper: MonoBehaviour {
        [DllImport("jdScoring")]
        private static extern bool load(
            [MarshalAs(UnmanagedType.LPArray)] byte[] move, int moveLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] source, int sourceLength);

        [DllImport("jdScoring")]
        private static extern void scoreMove(
            [MarshalAs(UnmanagedType.LPArray)] byte[] move, int moveLength, double startTime, int duration,
            BufferedMove[] moveBuf, int bufLen, ref ScoreResult info);

        [DllImport("jdScoring")]
        private static extern bool closeScoreWrapper();

        public void loadClassifier(string songName, string moveName) {
            byte[] contentBuf = DownloadContentManager.Instance.LoadBinaryResource(BasicFunc.getSongClassfierSource(songName, moveName));
            // The move name is passed as bytes in the default encoding, together with its
            // character count.
            bool read = load(Encoding.Default.GetBytes(moveName), moveName.Length, contentBuf, contentBuf.Length);
            UnityEngine.Debug.Log("read reuslt = " + read + " length = " + contentBuf.Length);
        }

        public ScoreResult scoreMoveWrapper(string moveName, double startTime, int duration, List<BufferedMove> moves) {
            ScoreResult fake = new ScoreResult();
            // The list is copied into an array because the native call takes a marshalled array
            // plus its length.
            BufferedMove[] buf = new BufferedMove[moves.Count];
            for (int i = 0; i < moves.Count; ++i) {
                buf[i] = moves[i];
            }

            // Locking the wrapper stops two threads from scoring through the same wrapper at once.
            // The native call fills the result through the ref argument.
            lock (this) {
                scoreMove(Encoding.Default.GetBytes(moveName), moveName.Length, startTime, duration, buf, moves.Count, ref fake);
            }

            UnityEngine.Debug.Log(fake.rawScore + " " + fake.energyAmount + " " + fake.energyFactor + " " + fake.rating + " moveCount[" + moves.Count + "].");
            return fake;
        }

        /// <summary>
        /// Ends native scoring and returns the native result.
        /// </summary>
        public bool CloseScore() {
            UnityEngine.Debug.Log("closeScore");
            return closeScoreWrapper();
        }
    }
}

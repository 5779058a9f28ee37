using System.Runtime.InteropServices;

namespace WelsaRix
{
    /// <summary>
    /// What the native scoring engine writes back for one move: its raw score, its rating (see
    /// DanceRatingType) and the energy it measured.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScoreResult
    {
        public float rawScore;
        public int rating;
        public float energyAmount;
        public float energyFactor;
    }
}

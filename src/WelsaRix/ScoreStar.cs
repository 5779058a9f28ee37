/*
 * Empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

namespace WelsaRix
{
    public class ScoreStar : MonoBehaviour {
    }
}

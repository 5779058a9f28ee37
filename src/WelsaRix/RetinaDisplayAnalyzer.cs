/*
 * Reports a display scale factor that is fixed at 1 for every device.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class RetinaDisplayAnalyzer
    {
        public static int scaleFactor
        {
            get
            {
                int res = 1;
                return res;
            }
        }
    }
}

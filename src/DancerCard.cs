/*
 * Abstract base for dancer card panels; each subclass refills its displayed values every time the
 * panel is enabled.
 */
using WelsaRix;
using UnityEngine;


public abstract class DancerCard : MonoBehaviour
{
    public abstract void DancerCardLoadDatas();

    public void OnEnable()
    {
        DancerCardLoadDatas();
    }
}

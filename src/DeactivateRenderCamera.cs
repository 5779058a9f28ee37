/*
 * Hides its own GameObject one second after Start; WaitForSeconds uses scaled time, so a time
 * scale of zero delays this indefinitely.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeactivateRenderCamera : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(DeactivateBackground());
    }

    IEnumerator DeactivateBackground()
    {
        yield return new WaitForSeconds(1.0f);

        gameObject.SetActive(false);
    }
}

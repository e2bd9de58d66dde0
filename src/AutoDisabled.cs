/*
 * Deactivates its GameObject a set time after each enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDisabled : MonoBehaviour
{
    public float disabledDuration = 0.5f;

    private void OnEnable()
    {
        StartCoroutine(DsiabledSelf());
    }

    IEnumerator DsiabledSelf()
    {
        yield return new WaitForSeconds(disabledDuration);
        this.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        // Cancels a pending timer so that re-enabling starts a fresh full countdown.
        StopAllCoroutines();
    }
}

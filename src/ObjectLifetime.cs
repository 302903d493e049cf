/*
 * Runs a timed lifetime for an effect. On enable it plays its sound when sounds are on, resets any
 * child LineRenderer to startSize, and after maxLifeTime seconds either disables itself or returns
 * to the pool. While alive it can scale the object up over the first second and down over the
 * last, and it narrows the line over all but the last second.
 */
using System.Collections;
using UnityEngine;

public class ObjectLifetime : MonoBehaviour
{
    public float maxLifeTime = 0.75f;
    public bool justDisablie;
    public bool collapse;
    public float startSize = 2;

    private AudioSource audioEffect;

    private float collapseCoef;

    private float currentWidth;
    private float lifetime;
    private float maxBeamPower;
    private LineRenderer lr;
    private Transform myTransform;

    private void Awake()
    {
        audioEffect = GetComponent<AudioSource>();
        lr = GetComponentInChildren<LineRenderer>();
        // The prefab's start width, read once before OnEnable overwrites it, is the full beam
        // width that the fade scales from.
        maxBeamPower = lr == null ? 0 : lr.startWidth;
        myTransform = transform;
    }

    private void OnEnable()
    {
        StartCoroutine(LifeTime());
        if (SettingsManager.enableSounds && audioEffect != null)
        {
            audioEffect.Play();
        }
        if (lr != null)
        {
            lr.startWidth = startSize;
            lr.endWidth = startSize;
        }
    }

    private void OnDisable()
    {
        // Stopping the coroutine means every re-enable starts a fresh lifetime.
        StopAllCoroutines();
    }

    private IEnumerator LifeTime()
    {
        lifetime = 0;
           
        while (lifetime < maxLifeTime)
        {
            lifetime += Time.deltaTime;
            yield return null;

            if (collapse)
            {
                if (lifetime < 1)
                {
                    collapseCoef = lifetime;
                    myTransform.localScale = new Vector3(startSize * collapseCoef, startSize * collapseCoef, startSize * collapseCoef);
                }
                if (lifetime > maxLifeTime - 1)
                {
                    // Example: with startSize 2 and maxLifeTime 3, the scale is 1 at 0.5 s and
                    // again 2 × 0.5 = 1 at 2.5 s.
                    collapseCoef = maxLifeTime - lifetime;
                    myTransform.localScale = new Vector3(startSize * collapseCoef, startSize * collapseCoef, startSize * collapseCoef);
                }
            }
            if (lr != null && lifetime < maxLifeTime - 1)
            {
                // Width falls linearly from maxBeamPower toward zero over the first maxLifeTime −
                // 1 seconds. Example: maxLifeTime 3 at 1 s gives half width, and widths under 0.05
                // become zero.
                currentWidth = (maxLifeTime - 1 - lifetime) / (maxLifeTime - 1) * maxBeamPower;
                if (currentWidth < 0.05f) currentWidth = 0f;
                lr.startWidth = currentWidth;
                lr.endWidth = currentWidth;
            }
        }

        if (justDisablie)
        {
            gameObject.SetActive(false);
        }
        else
        {
            ObjectPoolExtensions.Recycle(gameObject);
        }
    }
}

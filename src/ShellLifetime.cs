/*
 * Throws a shell casing when enabled. It clears its velocities, applies a random local impulse one
 * frame later and, after maxLifeTime seconds, passes itself to Recycle.
 */
using UnityEngine;
using System.Collections;

public class ShellLifetime : MonoBehaviour 
{
    Rigidbody rb;
    Vector3 dir;
    float lifetime;

    public float maxLifeTime = 1f;
    public float force = 0.2f;
    
	void Awake ()
    {
        rb = GetComponent<Rigidbody>();
	}

    void OnEnable()
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        
        StartCoroutine(LifeTime());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator LifeTime()
    {
        yield return null;

        // With force 0.2, the x and y impulses each fall between 0.16 and 0.24, and z is a fixed
        // 0.02, all in local space.
        dir = new Vector3(force * Random.Range(0.8f, 1.2f), force * Random.Range(0.8f, 1.2f), force * 0.1f);
        rb.AddRelativeForce(dir, ForceMode.Impulse);

        lifetime = 0;       

        while (lifetime < maxLifeTime)
        {
            lifetime += Time.deltaTime;

            yield return null;
        }

        this.gameObject.Recycle();
    }   
}

using UnityEngine;

// A shell that is only seen: it flies forward fast for its distance and goes back to the pool.
public class FakeFastBullet : MonoBehaviour
{
    public float speed = 250f;
    public float distance = 100f;

    private float travelled;

    public void SetDistance(float newDistance)
    {
        distance = newDistance;
        travelled = 0f;
    }

    void OnEnable()
    {
        travelled = 0f;
    }

    void Update()
    {
        float step = speed * Time.deltaTime;
        transform.Translate(0f, 0f, step, Space.Self);
        travelled += step;
        if (travelled >= distance)
        {
            gameObject.Recycle();
        }
    }
}

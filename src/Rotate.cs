/*
 * Spins the object about its own up axis at rotationSpeed / 5 degrees per second, 30 by default.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {

    public float rotationSpeed = 150;
    private Transform myTransform;
    private float curRotSpeed;

    void Awake()
    {
        myTransform = GetComponent<Transform>();
        curRotSpeed = rotationSpeed;
    }
	
	// Update is called once per frame
	void Update ()
    {
        myTransform.RotateAround(myTransform.position, myTransform.up , Time.deltaTime * curRotSpeed / 5);
    }
}

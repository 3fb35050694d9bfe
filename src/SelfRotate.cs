using UnityEngine;

public class SelfRotate : MonoBehaviour {

    public float x;
    public float y;
    public float z;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // x, y and z are degrees per second; deltaTime makes the rotation independent of frame
        // rate.
        transform.Rotate(new Vector3(x * Time.deltaTime, y * Time.deltaTime, z * Time.deltaTime));
    }
}

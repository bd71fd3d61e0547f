/*
 * Turns the object each frame to match the main camera's rotation, so it faces the view.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour {

    void Update () {
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.back, Camera.main.transform.rotation * Vector3.up);
	}
}

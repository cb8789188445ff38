/*
 * Each frame turns the object toward the main camera, with world down as its up.
 */
using UnityEngine;

class Billboard : MonoBehaviour
{
    private void Update()
    {
        transform.LookAt(Camera.main.transform.position, -Vector3.up);
    }
}

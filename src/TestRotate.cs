/*
 * Each frame, orbits this object around target by speed degrees on an up axis tilted by
 * specialZOffset in z.
 */
using UnityEngine;

public class TestRotate : MonoBehaviour
{
    private Vector3 rotateAxis;
    public float speed = 1;
    public float specialZOffset;

    public Transform target;

    private void Start()
    {
        rotateAxis = Vector3.up;
    }

    private void Update()
    {
        rotateAxis.z = specialZOffset;
        transform.RotateAround(target.position, rotateAxis, speed);
    }
}

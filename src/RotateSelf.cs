/*
 * Spins an object once started. By default it turns about its own up axis by speed degrees per
 * update; with specialRotate it orbits a point 3.16 units along local -z, captured at start.
 * Update calls UpdateRotate only when controlledBySelf is set; otherwise the owner must call it
 * each frame. With wiggle, speed flips sign every 4 seconds, so the spin rocks back and forth.
 * StopRotate restores the local rotation saved by StartRotate.
 */
using UnityEngine;
using DG.Tweening;

public class RotateSelf : MonoBehaviour
{

    [SerializeField]
    private bool canRotate = false;
    public bool wiggle = false;
    public float speed = 1.0f;
    Quaternion startQuaternion;
    [SerializeField]
    private bool specialRotate = false;
    Vector3 targetPos;

    [SerializeField]
    private bool controlledBySelf = false;

    public void StartRotate()
    {
        if(!canRotate)
        {
            Vector3 newTargetPos = new Vector3(0, 0, -3.16f);    //旋转中心
            // Captured once, in world space, so later moves of the object do not move the orbit
            // center.
            targetPos = transform.TransformPoint(newTargetPos);      //将局部坐标转换成世界坐标
            startQuaternion = transform.localRotation;
            canRotate = true;
            if (wiggle)
            {
                // With a delay of 0, the first sign flip comes right away, so the wiggle starts in
                // the reverse direction.
                InvokeRepeating("StartWiggle", 0, 4);
            }
        }
       
    }

    private void Awake()
    {
    }

    public void StopRotate()
    {
        if(canRotate)
        {
            canRotate = false;
            if(wiggle)
            {
                CancelInvoke("StartWiggle");
            }
            transform.localRotation = startQuaternion;
        }
    }

    void StartWiggle()
    {
        // Flipping the sign reverses the turn direction on the next update.
        speed = -speed;
    }

    public void UpdateRotate()
    {
        if (canRotate)
        {
            if (!specialRotate)
            {
                transform.Rotate(Vector3.up * speed, Space.Self);
            }
            else
            {
                Vector3 rotateAxis = transform.TransformVector(Vector3.up);
                transform.RotateAround(targetPos, rotateAxis, speed);
            }

        }
    }

    private void OnDestroy()
    {
        if(canRotate)
        {
            if (wiggle)
            {
                CancelInvoke("StartWiggle");
            }
        }
    }

    private void Update()
    {
        if (controlledBySelf)
        {
            UpdateRotate();
        }
        
        
    }
}

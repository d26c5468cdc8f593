/*
 * Extends NGUI's scroll view for the level map. A one-finger drag scrolls only after it passes a
 * movement threshold. Two fingers pinch-zoom the map camera by changing its orthographic size,
 * clamped to ZOOM_MIN..ZOOM_MAX. Releasing after a pinch starts ResetZoom, which eases the size
 * back into range and then calls UIMapManager.ZoomCamera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapScrollView : UIScrollView
{
    public const float DRAG_MIN = 300.0f;
    public const float ZOOM_MINMIN = 0.8f;
    public const float ZOOM_MIN = 1.0f;
    public const float ZOOM_MAX = 1.5f;
    public const float ZOOM_MAXMAX = 1.75f;

    public Camera mapCamera;

    //Zoom
    public bool pinchActive = false;
    private float pinchStart = 0.0f;
    private Vector3 dragDist;
    private Vector3 dragDistPrev;
    private float dragDelta;

    //Drag
    public bool dragActive = false;
    private float dragCurrent = 0.0f;

    void Start()
    {
        dragActive = false;
        dragCurrent = 0.0f;
        mapCamera.orthographicSize = 1.35f;
    }

    public override void Press(bool isPressed)
    {
        if (!isPressed)
        {
            if (pinchActive)
            {
                // Stopping the coroutine first keeps only one reset running when releases come in
                // quick succession.
                StopCoroutine("ResetZoom");
                StartCoroutine("ResetZoom");
            }
            dragActive = false;
            pinchActive = false;
            dragCurrent = 0.0f;
        }
        base.Press(isPressed);
    }

    public override void Drag()
    {
        if (Input.touchCount == 2)
        {
            UpdateTouchPinch();
        }
        else
        {
            if (!dragActive)
            {
                // Squared deltas add up until the sum passes DRAG_MIN. For example, two frames of
                // delta (10,10) give 200 + 200 = 400 > 300, so scrolling starts on the second
                // frame and the movement before it is swallowed.
                dragCurrent += UICamera.currentTouch.delta.sqrMagnitude;
                if (dragCurrent > DRAG_MIN)
                {
                    dragActive = true;
                    dragCurrent = 0.0f;
                }
                else
                {
                    return;
                }
            }
            base.Drag();
        }
    }

    //Zoom
    private void UpdateTouchPinch()
    {
        Touch touch1 = Input.GetTouch(0);
        Touch touch2 = Input.GetTouch(1);
        
        if (!pinchActive)
        {
            pinchActive = true; 
            dragDistPrev = Vector3.zero;
        }
        if (touch1.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved)
        {
            dragDist = touch1.position - touch2.position;
            // Rebuilds last frame's separation by subtracting each finger's delta. Spreading the
            // fingers from 200 to 250 pixels apart gives +50, which lowers the size by 50 × 0.002
            // = 0.1 and zooms in.
            dragDistPrev = touch1.position - touch1.deltaPosition - (touch2.position - touch2.deltaPosition);
            dragDelta = (dragDist.magnitude - dragDistPrev.magnitude);
            UpdateZoom(dragDelta);
        }
    }
    
    private void UpdateZoom(float delta)
    {
        // Continuing that example, 1.35 − 0.1 = 1.25, which stays inside 1.0..1.5; anything
        // outside is clamped.
        float zoomSize = mapCamera.orthographicSize - dragDelta * 0.002f;
        if (zoomSize < ZOOM_MIN)
            zoomSize = ZOOM_MIN;
        else if (zoomSize > ZOOM_MAX)
            zoomSize = ZOOM_MAX;
        
        mapCamera.orthographicSize = zoomSize;
    }

    private IEnumerator ResetZoom()
    {
        float size = mapCamera.orthographicSize;
        float targetSize = size;
        if (size < ZOOM_MIN)
            targetSize = ZOOM_MIN;
        else if (size > ZOOM_MAX)
            targetSize = ZOOM_MAX;

        if (targetSize != size)
        {
            // Each frame moves part of the way through SmoothStep with t = Time.deltaTime × 20,
            // until the size is within 0.005 of the target.
            while (Mathf.Abs(size - targetSize) > 0.005f)
            {
                size = mapCamera.orthographicSize;
                mapCamera.orthographicSize = Mathf.SmoothStep(size, targetSize, Time.deltaTime * 20.0f);
                yield return 0;
            }
        }
        UIMapManager.Instance.ZoomCamera();
    }
}

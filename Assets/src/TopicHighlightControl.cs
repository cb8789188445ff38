/*
 * Drives the camera and the highlight fades of the topic selection scene. On the first
 * TopicSelectionSceneEntered event an intro coroutine flies the camera from the app-start pose to
 * the midpoint. After that, Update lets touch or mouse swipes slide between neighbouring topics,
 * while pinch, scroll wheel or idle time blend the view out toward the midpoint. Next, Prev,
 * Enter, Exit and SelectStory hand off to coroutines that turn swiping off, tween the camera to a
 * topic anchor and fade canvas groups and the shared fade material. Update and these coroutines
 * share currentIndex, cameraTransitionState and wholeSceneCameraBlend.
 */
using Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopicHighlightControl : MonoBehaviour
{
    [SerializeField]
    private M4LControl control;
    [SerializeField]
    private TextMeshProUGUI topicNameText;
    [SerializeField]
    private Image topicIconImage;
    [SerializeField]
    private Image topicBackgroundImage;

    public TopicHighlightRoot testHighlight;

    [SerializeField]
    private Transform cameraTransform;
    [SerializeField]
    private Material fadeMaterial;

    /// <summary>
    /// Lengths of SwitchHighlight's fade-out and fade-in phases; their sum is also the length of
    /// each SwitchCameraAnchor move.
    /// </summary>
    [SerializeField]
    private float outDuration = 0.5f;
    [SerializeField]
    private float inDuration = 0.5f;
    [SerializeField]
    private float introDuration = 5;
    /// <summary>
    /// Fade material alpha reached while a topic is highlighted; SwitchHighlight ramps between 0
    /// and this value.
    /// </summary>
    [SerializeField]
    private float fadeAlpha = 0.75f;
    /// <summary>
    /// Ordered topics that swiping, Next and Prev step through; currentIndex indexes this list, so
    /// it must not be empty.
    /// </summary>
    [SerializeField]
    private List<TopicHighlightRoot> topicHighlights;

    [SerializeField, Range(0, 8)] private float swipeCameraSensitivity = 1;
    [SerializeField, Range(0, 50)] private float swipeCameraTouchScale = 1;
    [SerializeField, Range(0, 8)] private float swipeCameraMouseScale = 4;


    /// <summary>
    /// Distance from the midpoint at which Start places each topic's far camera point.
    /// </summary>
    [SerializeField, Range(0, 100)] private float LinearCameraDistance = 50;

    //By all rights we should be rotating towards the new facing direction in this case not lerping between two orientations
    //EaseInOut and EaseIn work just fine; EaseOut is jarring.
    private IEaser introTween = new Quadratic();
    private IEaser cameraTween = new Quadratic();
    private IEaser swipeTween = new Linear();

    private List<float> normalisedTopicDistances;

    /// <summary>
    /// Index into topicHighlights of the topic the camera is centred on.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Topic whose chapters are showing, or null; SwitchHighlight keeps it in step with the fades.
    /// </summary>
    private TopicHighlightRoot currentlyHighlighted;

    [SerializeField]
    private Transform appstartCameraTransform;
    [SerializeField]
    private Transform appstartCameraMidPointTransform;
    [SerializeField]
    private GameObject TopicHUD;
    /// <summary>
    /// Only the first scene entry runs the intro.
    /// </summary>
    private bool hasSelectedFirstTopic;
    /// <summary>
    /// Fractional swipe offset from currentIndex: positive leans toward the next topic, negative
    /// toward the previous one. Update keeps it within -0.5 to 0.5 by stepping the index.
    /// </summary>
    private float cameraTransitionState;
    private float cameraTransitionStateTouch_Velocity;
    private float cameraTransitionState_Velocity;

    /// <summary>
    /// Gates Update; coroutines clear it while they move the camera, so Update doesn't overwrite
    /// the pose they set.
    /// </summary>
    public bool SwipeCameraEnabled;
    [Range(0, 1), SerializeField]
    private float wholeSceneCameraBlend;
    [SerializeField] [Range(0, 10)] private float wholeSceneCameraPinchSpeed = 0.1f;
    private float wholeSceneCameraBlend_Velocity;

    [SerializeField] [Range(0, 60)] private float untouchedTimerSeconds = 5.0f;
    /// <summary>
    /// Seconds since the last swipe above threshold, pinch or blend reset.
    /// </summary>
    private float untouchedTime;

    private bool isInTransition;
    /// <summary>
    /// The camera tween started by SetCurrent, kept so a newer one can stop it.
    /// </summary>
    private Coroutine cameraSwitch;

    public bool AmIInsideATopic = false;

    // Use this for initialization
	private void Start ()
	{
        // Swiping stays off until the intro finishes; the handler subscribed next starts that
        // intro on the first scene entry.
        SwipeCameraEnabled = false;
        control.TopicSelectionSceneEntered += Control_TopicSelectionSceneEntered;

        cameraTransform.position = appstartCameraTransform.position;
	    cameraTransform.rotation = appstartCameraTransform.rotation;
        wholeSceneCameraBlend = 0f;
        // Starting above untouchedTimerSeconds means Update starts drifting toward the whole-scene
        // view at once, without waiting a full idle period.
        untouchedTime = untouchedTimerSeconds + 1.0f;

	    Vector3 startCamP = appstartCameraMidPointTransform.position;

        // Each far point is moved onto the ray from the midpoint through its authored position, at
        // LinearCameraDistance, facing outward along that ray. For example, a point authored 20
        // units from the midpoint ends up 50 units out in the same direction.
        foreach (var highlightTopic in topicHighlights)
        {
            Vector3 target = highlightTopic.CameraLinearCameraVector.position;
            Vector3 dir = (target - startCamP).normalized;

            highlightTopic.CameraLinearCameraVector.position = startCamP + (dir * LinearCameraDistance);
            highlightTopic.CameraLinearCameraVector.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
	    // The fade starts clear; SwitchHighlight raises it when a topic is highlighted.
	    SetFadeAlpha(0);
        currentIndex = 0;
    }


    /// <summary>
    /// Write-only: true makes every topic group stop blocking raycasts, false restores them.
    /// </summary>
    public bool TopicSelectLocked
    {
        set
        {
            foreach (var highlightTopic in topicHighlights)
            {
                highlightTopic.TopicClickable = !value;
            }
        }
    }

    private void SetFadeAlpha(float alpha)
    {
        var color = fadeMaterial.color;
        color.a = alpha;
        fadeMaterial.color = color;
    }

	// Update is called once per frame
	private void Update ()
	{
	    if (!SwipeCameraEnabled)
	        return;

        var swipeAmount = Vector2.zero;
        bool interactionThisFrame = false;

        //if theres touch data this frame, let's use it
        if (Input.touchCount > 0) 
	    {
	        //go thru all the touches and use them to effect the swiping gesture
            for (int i = 0; i < Input.touchCount; i++)
            {
                //get the information about this touch
                Touch touch = Input.GetTouch(i);
                //calculate the touches position this frame
                Vector3 screenPosThisTouchThisFrame = new Vector3(touch.deltaPosition.x / touch.deltaTime * Time.deltaTime,
                    touch.deltaPosition.y / touch.deltaTime * Time.deltaTime, 0f);
                //convert it to screeno corrdinates
                Vector3 viewPortCoordinates = Camera.main.ScreenToViewportPoint(screenPosThisTouchThisFrame);

                // A touch with zero deltaTime divides by zero above, giving NaN or infinity; such
                // a touch is skipped so it does not corrupt the sum.
                if (float.IsNaN(viewPortCoordinates.x) || float.IsInfinity(viewPortCoordinates.x) || float.IsNaN(viewPortCoordinates.y) || float.IsInfinity(viewPortCoordinates.y))
                    continue;

                // Each touch's motion, rescaled from touch time to frame time, is read as a
                // viewport fraction. So for a full-screen camera, a drag across half the width in
                // a frame adds 0.5 × swipeCameraTouchScale. Every finger adds its share, so two
                // fingers moving together count double.
                swipeAmount += new Vector2(viewPortCoordinates.x * swipeCameraTouchScale, viewPortCoordinates.y * swipeCameraTouchScale);
            }
            // Set even if every touch was skipped, so any touch stops the spring-back.
            interactionThisFrame = true;
        }
        //otherwise if theres mouse data, let's use it:
        else if (Input.GetMouseButton(0))
        {
            //crush the mouse data down to a swipe vector:
            var mouseCamVector = new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0f);
            // Mouse drags use the raw Mouse X and Mouse Y axes with no extra scale.
            swipeAmount.x = mouseCamVector.x;
            swipeAmount.y = mouseCamVector.y;
            interactionThisFrame = true;
        }

        // Only horizontal motion moves between topics, and it is amplified as the view zooms out:
        // up to 6× at blend 1 (1 + 1 × 5).
        float allTopicsMul = swipeAmount.x * (1.0f + wholeSceneCameraBlend * 5);

        //move the camera based on the swiping action
        
        //if there was data this frame, we'll use it!
        if (interactionThisFrame)
	    {
	        // The target moves opposite to the drag, so a leftward drag (negative x) leans toward
	        // the next topic; the 0.25 s SmoothDamp smooths frame-to-frame jitter.
	        cameraTransitionState = Mathf.SmoothDamp(cameraTransitionState, cameraTransitionState - allTopicsMul, ref cameraTransitionState_Velocity, 0.25f);
	    }
	    //otherwise, we'll smooth it back to zero.
	    else
	    {
	        // Without input the offset springs back to the current topic.
	        cameraTransitionState = Mathf.SmoothDamp(cameraTransitionState, 0, ref cameraTransitionState_Velocity, 0.25f);
	    }

        //Reset the untouchedTimer if theres > threshold swipe amount
        if (interactionThisFrame && Mathf.Abs(allTopicsMul) > 0.1f)
	    {
	        untouchedTime = 0f;
	    }
        //Blend lock:
	    float pinchSwipeAmount = 0f;

        // With exactly two touches, the change in finger separation (in viewport units) drives the
        // zoom; previous positions are rebuilt the same way as the swipe deltas.
        if (Input.touchCount == 2)
        {
            //the first touch this frame:
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);

            Vector2 t0_prevClipPos = t0.position - t0.deltaPosition / t0.deltaTime * Time.deltaTime;
            Vector2 t1_prevClipPos = t1.position - t1.deltaPosition / t1.deltaTime * Time.deltaTime;

            Vector3 t0_viewPos = Camera.main.ScreenToViewportPoint(new Vector3(t0.position.x, t0.position.y, 0.0f));
            Vector3 t1_viewPos = Camera.main.ScreenToViewportPoint(new Vector3(t1.position.x, t1.position.y, 0.0f));
            Vector3 t0_prevViewPos = Camera.main.ScreenToViewportPoint(new Vector3(t0_prevClipPos.x, t0_prevClipPos.y, 0.0f));
            Vector3 t1_prevViewPos = Camera.main.ScreenToViewportPoint(new Vector3(t1_prevClipPos.x, t1_prevClipPos.y, 0.0f));

            float distancep1 = (t0_viewPos - t1_viewPos).magnitude;
            float distancep2 = (t0_prevViewPos - t1_prevViewPos).magnitude;

            if (!float.IsNaN(distancep1) && !float.IsNaN(distancep2) && !float.IsInfinity(distancep1) && !float.IsInfinity(distancep2))
            {
                float delta = distancep1 - distancep2;

                // Spreading the fingers gives a positive delta and so a negative amount, which
                // zooms in; for example, separation growing by 0.05 gives -1.
                pinchSwipeAmount = -delta * 20;
            }

            //Reset the untouchedTimer if theres > threshold swipe amount
            untouchedTime = 0f;
	    }
        else if (untouchedTime > untouchedTimerSeconds)
	    {
	        // After untouchedTimerSeconds with no swipe or pinch, the view drifts slowly toward
	        // the whole scene (smooth time 30 s).
	        wholeSceneCameraBlend = Mathf.SmoothDamp(wholeSceneCameraBlend, 1f, ref wholeSceneCameraBlend_Velocity, 30);
        }

        //If theres mouse scroll wheel data this frame, let's use it!
        pinchSwipeAmount -= Input.GetAxis("Mouse ScrollWheel");
        // Scrolling up lowers the blend, which zooms in. Pinch, scroll and idle drift all share
        // one SmoothDamp velocity, so they run into each other smoothly.
        if (pinchSwipeAmount != 0)
        {
            wholeSceneCameraBlend = Mathf.SmoothDamp(wholeSceneCameraBlend, wholeSceneCameraBlend + pinchSwipeAmount, ref wholeSceneCameraBlend_Velocity, 0.25f);
        }


	    // Grows on every swipe-enabled frame; only the resets above bring it back to zero.
	    untouchedTime += Time.deltaTime;
        // Clamped after all inputs, so the blending below always gets a value from 0 to 1 even
        // when SmoothDamp overshoots.
        wholeSceneCameraBlend = Mathf.Clamp01(wholeSceneCameraBlend);

        //apply the camera swipe to the indexing
        while (cameraTransitionState > 0.5f && currentIndex + 1 < topicHighlights.Count)
        {
            // Each half-topic of offset past the current topic steps the index and takes one off
            // the offset. For example, offset 0.7 at index 2 becomes index 3 with offset -0.3. The
            // loop condition stops at the last topic.
            currentIndex = Mathf.Min(topicHighlights.Count - 1, currentIndex + 1);
            cameraTransitionState--;
        }
        while (cameraTransitionState < -0.5f && currentIndex - 1 >= 0)
        {
            currentIndex = Mathf.Max(0, currentIndex - 1);
            cameraTransitionState++;
        }
        // At the first or last topic, any offset pushing past the end is dropped, so the camera
        // cannot pull beyond the outermost anchors.
        if (currentIndex >= topicHighlights.Count - 1 && cameraTransitionState > 0)
            cameraTransitionState = 0;
        if (currentIndex <= 0 && cameraTransitionState < 0)
            cameraTransitionState = 0;

        //Get Cam Transforms
	    Transform transfTo;
	    Transform transfToFARPOINT;
        Transform transfFrom;
        Transform transfFromFARPOINT;
	    float transitionStateNormalized = 0f;
	    // A non-negative offset blends from the current topic to the next, using the offset as the
	    // fraction. A negative one blends from the previous topic to the current one with offset +
	    // 1, so -0.3 gives 0.7 of the way. Both cases meet at the current topic when the offset is
	    // 0.
	    if (cameraTransitionState >= 0)
	    {
	        GetRelitiveTopicCameraAnchorTransform(0, out transfFrom, out transfFromFARPOINT);
	        GetRelitiveTopicCameraAnchorTransform(1, out transfTo, out transfToFARPOINT);
            transitionStateNormalized = cameraTransitionState;
	    }
	    else
	    {
	        GetRelitiveTopicCameraAnchorTransform(-1, out transfFrom, out transfFromFARPOINT);
            GetRelitiveTopicCameraAnchorTransform(0, out transfTo, out transfToFARPOINT);
	        transitionStateNormalized = cameraTransitionState + 1;
	    }
        
        transitionStateNormalized = swipeTween.EaseInOut(transitionStateNormalized);

        // The anchor-to-far-point move uses blend × 5, so it is complete once the blend reaches
        // 0.2; the rest of the blend range then pulls toward the midpoint.
        var nearCamPosLerp = Vector3.Lerp(transfFrom.position,transfFromFARPOINT.position, cameraTween.EaseInOut(Mathf.Clamp01(wholeSceneCameraBlend*5)));
        var farCamPosLerp = Vector3.Lerp(transfTo.position, transfToFARPOINT.position, cameraTween.EaseInOut(Mathf.Clamp01(wholeSceneCameraBlend*5)));

        var nearCamRotLerp = Quaternion.Slerp(transfFrom.rotation, transfFromFARPOINT.rotation, cameraTween.EaseInOut(Mathf.Clamp01(wholeSceneCameraBlend*5)));
        var farCamRotLerp = Quaternion.Slerp(transfTo.rotation, transfToFARPOINT.rotation, cameraTween.EaseInOut(Mathf.Clamp01(wholeSceneCameraBlend*5)));

        //blend those cam target positions via their blend states for smooth transition on the blend iamtion
        cameraTransform.position = Vector3.Lerp(Vector3.Lerp(nearCamPosLerp, appstartCameraMidPointTransform.position, wholeSceneCameraBlend), Vector3.Lerp(farCamPosLerp, appstartCameraMidPointTransform.position, wholeSceneCameraBlend), transitionStateNormalized);
	    // Each end is pulled toward the midpoint by the full blend before the two ends are mixed
	    // by the swipe fraction. So at blend 1 both ends equal the midpoint, and swiping changes
	    // the index without moving the camera.
	    cameraTransform.rotation = Quaternion.Slerp(Quaternion.Slerp(nearCamRotLerp, appstartCameraMidPointTransform.rotation, wholeSceneCameraBlend), Quaternion.Slerp(farCamRotLerp, appstartCameraMidPointTransform.rotation, wholeSceneCameraBlend), transitionStateNormalized);
    }

    /// <summary>
    /// Returns the near (CameraAnchor) and far (CameraLinearCameraVector) transforms of the topic
    /// offset from currentIndex. The index is clamped, so past the first or last topic the end
    /// topic is returned again.
    /// </summary>
    private void GetRelitiveTopicCameraAnchorTransform(int indexDelta, out Transform close, out Transform far)
    {
        var idx = currentIndex + indexDelta;
        idx = Mathf.Clamp(idx, 0, topicHighlights.Count - 1);
        close = topicHighlights[idx].CameraAnchor;
        far = topicHighlights[idx].CameraLinearCameraVector;
    }

    private void Control_TopicSelectionSceneEntered(object sender, EventArgs e)
	{
	    // Later entries return the camera to the current topic's sideline anchor without changing
	    // any highlight.
	    if (hasSelectedFirstTopic)
	    {
	        SetCurrent(topicHighlights[currentIndex], TopicHighlightTransitionType.ExitNano);
        }
        else
	    {
	        SwipeCameraEnabled = false;
            hasSelectedFirstTopic = true;

	        var topicMenuEntrypoint = topicHighlights[0];
            // Topic 0 is put on the unhighlighted layer and recorded as current, so the next Pan
            // or Unselect fades it out.
            topicMenuEntrypoint.SetHighlighted(false);
	        currentlyHighlighted = topicMenuEntrypoint;

	        //perform the intro camera animation:
            StartCoroutine(DoIntroCamera(appstartCameraTransform, appstartCameraMidPointTransform, topicMenuEntrypoint.CameraAnchor));
        }
    }

    public void Next()
    {
        control.PlaySound(UISoundType.Prod);
        // Wraps around: Next from the last topic goes to 0. An empty topic list makes the modulo
        // throw a divide-by-zero.
        currentIndex = (currentIndex + 1) % topicHighlights.Count;
        SetCurrent(topicHighlights[currentIndex], TopicHighlightTransitionType.Pan);
    }

    public void Prev()
    {
        control.PlaySound(UISoundType.Prod);
        // Count is added before the modulo so the result stays non-negative; with 5 topics, index
        // 0 goes to 4.
        currentIndex = (currentIndex - 1 + topicHighlights.Count) % topicHighlights.Count;
        SetCurrent(topicHighlights[currentIndex], TopicHighlightTransitionType.Pan);
    }

    public void Enter(TopicHighlightRoot root)
    {
        M4LControl.AnalyticEvent("Enter Topic", "Topic", root.topic.Name);

        // root must be in topicHighlights; otherwise IndexOf gives -1 and the indexing below
        // throws.
        currentIndex = topicHighlights.IndexOf(root);

        control.PlaySound(UISoundType.Yes);
        SetCurrent(topicHighlights[currentIndex], TopicHighlightTransitionType.Select);
        TopicHUD.SetActive(true);

        topicNameText.text = root.topic.Name;
        topicIconImage.sprite = root.topic.TopicIcon;
        topicBackgroundImage.color = root.topic.ColorB;
        // Locks all topic groups against clicks until Exit unlocks them.
        TopicSelectLocked = true;
        AmIInsideATopic = true;
        Debug.Log("AmIInsideATopic: " + AmIInsideATopic);
    }

    public void Exit()
    {
        // Fades out the recorded highlight and returns to the current topic's main anchor, turning
        // swiping back on at the end.
        SetCurrent(topicHighlights[currentIndex], TopicHighlightTransitionType.Unselect);
        TopicHUD.SetActive(false);
        TopicSelectLocked = false;
        AmIInsideATopic = false;
        Debug.Log("AmIInsideATopic: " + AmIInsideATopic);


    }


    public void SelectStory(Story story)
    {
        // Does nothing while the control reports being inside a molecule.
        if (control.insideMolecule)
            return;

        SwipeCameraEnabled = false;
        control.EnterStoryPreview(story);
        control.EnterCurrentStory();
        
        // The story is entered at once, but the scene is hidden only after the camera reaches the
        // sideline anchor.
        StartCoroutine(CoroutineThen(SwitchCameraAnchor(null, topicHighlights[currentIndex].CameraAnchorSideline, false), control.HideScene));
    }

    public void SetCurrent(TopicHighlightRoot highlight, TopicHighlightTransitionType transitionType)
    {
        // Cleared up front; only Pan and Unselect ask SwitchCameraAnchor to turn it back on.
        SwipeCameraEnabled = false;

        bool reenableSwipeCameraAtEnd = false;
        Debug.Log("Transition Type: " + transitionType);
        Transform nextTransfHighlightCam = highlight.CameraAnchor;
        // Pan and Unselect fade the current highlight out and aim at CameraAnchor. Select fades
        // the new topic in, and ExitNano changes no highlight; both aim at CameraAnchorSideline.
        // All cases except Pan reset the zoom-out blend.
        switch (transitionType)
        {
            case TopicHighlightTransitionType.Pan:
                StartCoroutine(SwitchHighlight(currentlyHighlighted, null));
                reenableSwipeCameraAtEnd = true;
                break;

            case TopicHighlightTransitionType.Select:
                nextTransfHighlightCam = highlight.CameraAnchorSideline;
                StartCoroutine(SwitchHighlight(null, highlight));
                ResetSceneCameraBlend();
                break;

            case TopicHighlightTransitionType.Unselect:
                StartCoroutine(SwitchHighlight(currentlyHighlighted, null));
                ResetSceneCameraBlend();
                reenableSwipeCameraAtEnd = true;
                break;
            case TopicHighlightTransitionType.ExitNano:
                nextTransfHighlightCam = highlight.CameraAnchorSideline;
                ResetSceneCameraBlend();
                break;
            default:
                throw new ArgumentOutOfRangeException("transitionType", transitionType, null);
        }

        // An earlier camera tween still running is stopped, so it can neither drive the camera
        // nor switch swiping back on.
        if (cameraSwitch != null)
        {
            StopCoroutine(cameraSwitch);
        }
        cameraSwitch = StartCoroutine(SwitchCameraAnchor(null, nextTransfHighlightCam, reenableSwipeCameraAtEnd));
    }

    private void ResetSceneCameraBlend()
    {
        // The velocity is zeroed too, so a leftover SmoothDamp speed cannot carry the blend away
        // from 0. Resetting untouchedTime restarts the idle wait.
        wholeSceneCameraBlend_Velocity = 0;
        wholeSceneCameraBlend = 0;
        untouchedTime = 0;
    }

    private IEnumerator CoroutineThen(IEnumerator enumerator, Action then)
    {
        // Waits for the nested coroutine to finish, then runs the action once.
        yield return StartCoroutine(enumerator);
        then();
    }

    private IEnumerator DoIntroCamera(Transform startPoint, Transform midPoint, Transform endPoint)
	{
        control.PlaySound(UISoundType.Reveal);

        float total = introDuration;
        float timer = total;
	    Vector3 prevPos = startPoint.position;
	    Quaternion prevRot = startPoint.rotation;

        Vector3 midPos = midPoint.position;
	    Quaternion midRot = midPoint.rotation;

        endPoint = midPoint;
	    Vector3 nextPos = endPoint.position;
	    Quaternion nextRot = endPoint.rotation;

        while (timer > 0)
        {
            // u eases from 0 to 1 as the timer counts down from introDuration.
            var u = introTween.EaseInOut(1 - Mathf.Clamp01(timer / total));
            cameraTransform.position = Vector3.Lerp(prevPos, Vector3.Lerp(midPos, nextPos, u), u);
            cameraTransform.rotation = Quaternion.Slerp(prevRot, Quaternion.Slerp(midRot, nextRot, u), u);

            // The loop exits once the timer passes zero, so the last pose written can fall just
            // short of u = 1.
            yield return null;
            timer -= Time.deltaTime;
        }

        wholeSceneCameraBlend_Velocity = 0;
        // At blend 1, Update places the camera exactly at the midpoint pose as soon as swiping
        // resumes, which also closes any gap left by the last frame.
        wholeSceneCameraBlend = 1f;

        SwipeCameraEnabled = true;
    }

    private IEnumerator SwitchCameraAnchor(Transform prev, Transform next, bool reenableSwipeCamera)
    {
        // Update is held off while this coroutine owns the camera. The swipe offset is zeroed so
        // swiping resumes centred on currentIndex.
        SwipeCameraEnabled = false;
        cameraTransitionState = 0;

        // 1 s with the default durations.
        float total = outDuration + inDuration;
        float timer = total;
        Vector3 prevPos = cameraTransform.position;
	    Quaternion prevRot = cameraTransform.rotation;
        // The end pose is read once at the start; moving next during the tween has no effect.
        Vector3 nextPos = next.position;
        Quaternion nextRot = next.rotation;

        while (timer > 0)
        {
            var u = cameraTween.EaseInOut(1 - Mathf.Clamp01(timer / (total)));
            cameraTransform.position = Vector3.Lerp(prevPos, nextPos, u);
            cameraTransform.rotation = Quaternion.Slerp(prevRot, nextRot, u);
            yield return null;
            timer -= Time.deltaTime;
        }
        // When SetCurrent stops this coroutine, this line is not reached, and swiping is left to
        // the newer tween.
        SwipeCameraEnabled = reenableSwipeCamera;
    }

    private IEnumerator SwitchHighlight(TopicHighlightRoot prev, TopicHighlightRoot next)
    {
        if (prev != null)
        {
            float timer = outDuration;

            // Reactivated because the end of a fade-in switches the topic group off.
            prev.TopicGroup.gameObject.SetActive(true);

            while (timer > 0)
            {
                // During fade-out u falls from 1 to 0: the fade goes from fadeAlpha toward 0, the
                // topic group turns opaque and the chapters group transparent. For example, at u =
                // 0.5 with fadeAlpha 0.75, the fade alpha is 0.375.
                var u = cameraTween.EaseInOut(Mathf.Clamp01(timer / (outDuration)));

                // A step is applied only while it lowers the fade; if the alpha is already below
                // the curve, it and the canvas groups stay as they are.
                if (fadeMaterial.color.a > u * fadeAlpha)
                {
                    SetFadeAlpha(u * fadeAlpha);

                    prev.TopicGroup.alpha = 1 - u;
                    prev.ChaptersGroup.alpha = u;
                }
                yield return null;
                timer -= Time.deltaTime;
            }

            // The end state is set outright because the loop can stop short of u = 0.
            prev.SetHighlighted(false);
            currentlyHighlighted = null;
            prev.ChaptersGroup.gameObject.SetActive(false);
        }

        if (next != null)
        {
            next.SetHighlighted(true);
            currentlyHighlighted = next;
            next.ChaptersGroup.gameObject.SetActive(true);

            float timer = inDuration;

            while (timer > 0)
            {
                // Mirror of the fade-out: as u falls from 1 to 0, the fade rises to fadeAlpha, the
                // topic group fades out and the chapters group fades in. Each step is applied only
                // if it raises the fade.
                var u = cameraTween.EaseInOut(Mathf.Clamp01(timer / (inDuration)));

                if (fadeMaterial.color.a < (1 - u) * fadeAlpha)
                {
                    SetFadeAlpha((1 - u) * fadeAlpha);

                    next.TopicGroup.alpha = u;
                    next.ChaptersGroup.alpha = 1 - u;
                }

                yield return null;
                timer -= Time.deltaTime;
            }

            // The hidden topic group is switched off; the next fade-out switches it back on.
            next.TopicGroup.gameObject.SetActive(false);
        }
    }
}

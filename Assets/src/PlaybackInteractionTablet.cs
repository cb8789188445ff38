/*
 * Turns mouse and touch input into atom picking, atom dragging and orbit camera control. A left
 * click that hits no UI outside the Topic Spotlight layer is cast against atom colliders. A hit
 * reports the atom's ID through OnClickedAtom and, when networked, starts a drag whose cursor
 * point is fed to the simulation inputs each frame. A miss, or any click offline, starts camera
 * rotation. Scroll and pinch scale targetDepth, and LateUpdate eases depth and pivot toward
 * targetDepth and targetCenter.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

public class PlaybackInteractionTablet : MonoBehaviour
{
	[SerializeField]
	Simulation simulation;
	[SerializeField]
	PlaybackInterpolateParticles playback;
	[SerializeField]
	PlaybackPicking picking;
	[SerializeField]
	GameObject interactionCursor;
	
	bool interacting = false;
	Plane interactionPlane = new Plane();
	
	bool cameraing = false;
	Vector3 cameraGrabPoint;
	Vector3 cameraGrabNormal;
	Quaternion cameraGrabRotation;
	
	Vector3 centerVelocity;
	float depthVelocity;
	public Vector3 targetCenter = Vector3.zero;
	public float targetDepth;

	[Header("Camera Transforms")]
	[SerializeField]
	Transform cameraPivot;
	[SerializeField]
	Transform cameraDepth;

	/// <summary>
	/// Raised with the AtomColliderInfo ID of each atom a left click hits, whether or not the
	/// simulation is networked.
	/// </summary>
	public event System.Action<int> OnClickedAtom = delegate { };

	void Update()
	{
		var pointerEventData = new PointerEventData( EventSystem.current );
		pointerEventData.position = Input.mousePosition;
		var results = new System.Collections.Generic.List<RaycastResult>();
		EventSystem.current.RaycastAll( pointerEventData, results );

		if( Input.GetMouseButtonDown( 0 ) )
		{
			// Passes when the pointer is over no UI, or only over objects on the Topic Spotlight
			// layer, so clicks on other UI neither pick nor rotate.
			if( !results.Any( hit => hit.gameObject.layer != LayerMask.NameToLayer( "Topic Spotlight" ) ) && Camera.main != null )
			{
				picking.RefreshColliders();
				var mouseRay = Camera.main.ScreenPointToRay( Input.mousePosition );
				RaycastHit nearestHit;
				{
					if( picking.Raycast( mouseRay, out nearestHit ) )
					{
						if( simulation.Networked )
						{
							interacting = true;
							interactionCursor.transform.position = nearestHit.point;
							// The plane faces the camera through the hit point, so dragging keeps
							// the cursor at the atom's depth instead of following the ray.
							interactionPlane.SetNormalAndPosition( -Camera.main.transform.forward, nearestHit.point );
						}

                        OnClickedAtom(nearestHit.collider.GetComponent<AtomColliderInfo>().AtomID);
					}
					else
					{
						cameraing = true;
					}
					// Offline, the click rotates the camera even when an atom was hit.
					if( !simulation.Networked )
						cameraing = true; //set camera changing here for offline mode
				}
			}
		}

		// Both modes end as soon as the left button is up.
		if( !Input.GetMouseButton( 0 ) )
		{
			interacting = false;
			cameraing = false;
		}

		// Cleared every frame, so the simulation sees at most one input point, and only during a
		// drag.
		simulation.inputs.Clear();
		if( interacting )
		{
			interactionCursor.SetActive( true );
			var mouseRay = Camera.main.ScreenPointToRay( Input.mousePosition );
			float hitDist;
			interactionPlane.Raycast( mouseRay, out hitDist );
			interactionCursor.transform.position = mouseRay.GetPoint( hitDist );
			simulation.inputs.Add( interactionCursor.transform.position );
		}
		else
		{
			interactionCursor.SetActive( false );
		}

		// Scroll scales depth multiplicatively: a 0.1 scroll turns a depth of 10 into 9, and a
		// -0.1 scroll turns it into 11.
		targetDepth *= 1 - Input.GetAxis( "Mouse ScrollWheel" );

		if( Input.GetMouseButton( 1 ) )
		{
		}

		if( cameraing )
		{
			var es = EventSystem.current;
			Vector2 diff = Vector2.zero;
			if( Input.touchCount == 1 ) //camera controls
			{
				// A one-finger drag that starts over UI does not rotate.
				if( !es.IsPointerOverGameObject( Input.GetTouch( 0 ).fingerId ) )
					diff = Input.GetTouch( 0 ).deltaPosition;
			}
			else if( Input.touchCount == 2 ) //zoom with touch
			{
				var p0 = Input.GetTouch( 0 ).position;
				var p1 = Input.GetTouch( 1 ).position;
				var op0 = p0 - Input.GetTouch( 0 ).deltaPosition;
				var op1 = p1 - Input.GetTouch( 1 ).deltaPosition;
				float previousPinchDist = (op0 - op1).magnitude;
				float currentPinchDist = (p0 - p1).magnitude;
				// The ratio is previous over current: spreading the fingers gives a ratio below one
				// and shrinks the depth. Raising it to the eighth power amplifies small moves, so a
				// 1.1 ratio scales depth by about 2.14.
				float pinchScale = Mathf.Pow( previousPinchDist / currentPinchDist, 8f );
				targetDepth *= pinchScale;
			}
			else if( Input.touchCount == 3 )
			{

			}
			else
			{
				// Reached with no touches or with four or more.
				diff = new Vector2( Input.GetAxis( "Mouse X" ), Input.GetAxis( "Mouse Y" ) );
				//hack to make up for lack of touch rotation and give better mouse experience
				diff *= 2;
			}

			Quaternion cameraRot = Quaternion.AngleAxis( diff.y, Vector3.left ) *
								   Quaternion.AngleAxis( diff.x, Vector3.up ) *
								   Quaternion.AngleAxis( 0f, new Vector3( 0f, 0f, 1f ) );
			// Multiplied onto the local rotation, so each frame's drag adds to the orbit.
			cameraPivot.localRotation *= cameraRot;
		}
	}

	void LateUpdate()
	{
		// Depth is the distance behind the pivot, stored as negative local z; it eases over 0.1
		// seconds while the pivot center eases over 0.5.
		float curDepth = -cameraDepth.localPosition.z;
		curDepth = Mathf.SmoothDamp( curDepth, targetDepth, ref depthVelocity, 0.1f );
		cameraDepth.localPosition = Vector3.back * curDepth;

		cameraPivot.localPosition = Vector3.SmoothDamp( cameraPivot.localPosition, targetCenter, ref centerVelocity, 0.5f );
	}
}

/*
 * Orbits the main camera around an invisible target that is parented to the camera's parent rig,
 * and zooms by moving that rig along the camera's forward axis. Update handles no input while any
 * message box is shown and otherwise runs TouchThink. A one-finger drag steers the orbit and a
 * two-finger pinch zooms. Touches on the throw, skip, avatar or exit rects never steer, and a
 * touch on a Dice selects it while a rethrow is offered. touchPos and touch2Pos use Vector3.zero
 * to mean that no finger is tracked in that slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraControl : MonoBehaviour {
    private Transform motionCamera = null;
    private Transform motionCameraChild = null;
    private Transform lookTarget = null;

    private float zoomD = 0f;
    private float distToTarget = 0f;

    private Vector3 startDir = Vector3.zero;
    private Vector3 startPosition = Vector3.zero;

    private Vector3 touchPos = Vector3.zero;
    private Vector3 touch2Pos = Vector3.zero;

    private RectTransform throwButtonTouchRect = null;
    private RectTransform skipButtonTouchRect = null;
    private RectTransform player1AvatarRect = null;
    private RectTransform buttonExitRect = null;

    private void Start() {
        motionCameraChild = Camera.main.transform;
        // The main camera must have a parent, because the orbit moves the child camera while zoom
        // moves the parent rig.
        motionCamera = motionCameraChild.parent;
        startPosition = motionCamera.position;

        GameObject lookAt = new GameObject("CamTarget");
        lookAt.transform.parent = motionCamera;
        // The target sits two units ahead of the rig, and as the rig's child it moves along with
        // zoom.
        lookAt.transform.position = motionCamera.position + motionCamera.forward * 2f;
        lookTarget = lookAt.transform;

        // This is 2 because the forward vector has unit length, and it fixes the orbit radius that
        // MoveCamera keeps.
        distToTarget = (lookTarget.position - motionCamera.position).magnitude;

        throwButtonTouchRect = LevelController.instance.buttonThrow.GetComponent<RectTransform>();
        skipButtonTouchRect = LevelController.instance.buttonNext.GetComponent<RectTransform>();
        player1AvatarRect = LevelController.instance.player1Avatar.GetComponent<RectTransform>();
        buttonExitRect = LevelController.instance.buttonExitToMenu.GetComponent<RectTransform>();
    }

    private void Update() {
        if (UIMessageBoxController.instance.IsMessageBoxShowed()) {
            return;
        }

        TouchThink();
    }

    void MoveCamera(Vector3 move) {
        float speed = 5f;

        // Worked example: a 200-pixel drag becomes 2, and at a deltaTime of 0.02 the step is 2 ×
        // 0.02 × 5 = 0.2 on that axis.
        move /= 100f;

        float deltaX = Mathf.Abs(move.x) * Time.deltaTime * speed;
        float deltaY = Mathf.Abs(move.y) * Time.deltaTime * speed;

        Vector3 pos = Vector3.zero;

        // A positive move.x moves the camera along its left, so it moves opposite to a finger
        // dragging right.
        Vector3 dirX = -motionCameraChild.right;
        if (move.x < 0) {
             dirX *= -1;
        }
        Vector3 dirY = motionCameraChild.up;
        if (move.y < 0) {
            dirY *= -1;
        }
        pos = motionCameraChild.position + dirX * deltaX + dirY * deltaY;

        // The new point is kept within 0.1 of the rig position, not of the current camera
        // position, so the orbit stays in a small cap around the rig.
        if (Vector3.Distance(pos, motionCamera.position) > 0.1f) {
            pos = motionCamera.position + (pos - motionCamera.position).normalized * 0.1f;
        }

        // Projecting back onto the sphere of radius distToTarget keeps the camera at a constant
        // distance from the target.
        pos = lookTarget.position + (pos - lookTarget.position).normalized * distToTarget;

        motionCameraChild.forward = (lookTarget.position - pos).normalized;
        motionCameraChild.position = pos;
    }

    float ClampAngle(float angle, float min, float max) {
        // Wraps only once, so -400 becomes -40 before clamping, while -800 stays out of range and
        // is clamped straight to min.
        if (angle < -360) {
            angle += 360;
        }

        if (angle > 360) {
            angle -= 360;
        }

        return Mathf.Clamp(angle, min, max);
    } 

    private Dice IsCursorOnDice(Vector3 touchIn)//бросок костей!
    {

        // Dice can be picked only while the level offers a rethrow; otherwise every point counts
        // as empty.
        if (!LevelController.instance.IsShowRethrow()) {
            return null;
        }

        Ray ray = Camera.main.ScreenPointToRay(touchIn);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100f)) {
            // Returns null when the object the ray hits within 100 units has no Dice component.
            return hit.collider.gameObject.GetComponent<Dice>();
        }

        return null;
    }

    void MouseThink() {
       Vector3 move = Vector3.zero;
        Dice dice = IsCursorOnDice(Input.mousePosition);

        if (Input.GetMouseButton(0)) {
            // The UI-rect checks use the previous cursor position, and a zero touchPos marks the
            // first frame the button is held, which only records the position.
            if (dice == null && touchPos != Vector3.zero &&
                !IsTouchInThrowButtonRadius(touchPos) &&
                !IsTouchInSkipButtonRadius(touchPos) &&
                !IsTouchInPlayersAvatarRadius(touchPos) &&
                !IsTouchInExitButtonRadius(touchPos)
                ) {
                move.x = touchPos.x - Input.mousePosition.x;
                move.y = touchPos.y - Input.mousePosition.y;

                MoveCamera(move);
            }
            touchPos = Input.mousePosition;
        } else if (Input.GetMouseButtonUp(0)) {
            // A dice is selected on release, not on press.
            if (dice != null) {
                dice.Select();
            }
        } else {
            touchPos = Vector3.zero;
        }

        // Scroll input is scaled by 100 before CameraZoom applies its own deltaTime factor.
        CameraZoom(Input.GetAxis("Mouse ScrollWheel") * 100f);
    }


    void TouchThink() {
        Vector3 move = Vector3.zero;
        int touchCount = Input.touchCount;
        bool updatePos = false;
        bool updatePos2 = false;
        if (touchCount > 0) {
            for (int i = 0; i < touchCount; i++) {
                Touch touch = Input.GetTouch(i);
                int id = touch.fingerId;
                Vector2 pos = touch.position;
                switch (touch.phase) {
                    case TouchPhase.Began:
                        Dice dice = IsCursorOnDice(pos);
                        if (!IsTouchInThrowButtonRadius(pos) &&
                            !IsTouchInSkipButtonRadius(pos) &&
                            !IsTouchInPlayersAvatarRadius(pos) &&
                            !IsTouchInExitButtonRadius(pos) &&
                            dice == null) {
                            // The slot is chosen by the touch's index in this frame, not by
                            // fingerId, and touches past the second are ignored.
                            if (i == 0) {
                                touchPos = pos;
                            } else if (i == 1) {
                                touch2Pos = pos;
                            }
                        } else if (dice != null) {
                            dice.Select();
                            
                        }
                        break;
                    case TouchPhase.Moved:
                        //1 палец
                        if (touchCount == 1 && (touchPos != Vector3.zero && touch2Pos == Vector3.zero)) {
                            move.x = pos.x - touchPos.x;
                            move.y = pos.y - touchPos.y;
                            MoveCamera(move);
                        }

                        //2 пальца
                        if (i == 0 && touchPos != Vector3.zero) {
                            updatePos = true;
                            touchPos = pos;
                        } else if (i == 1 && touch2Pos != Vector3.zero) {
                            updatePos2 = true;
                            touch2Pos = pos;
                        }
                        break;
                    case TouchPhase.Stationary:
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        // Lifting or cancelling any finger clears both slots, which ends both the
                        // drag and the pinch.
                        touchPos = Vector3.zero;
                        touch2Pos = Vector3.zero;
                        break;
                    default:
                        break;
                }
            }
        }

   
        // A pinch step runs only when both fingers moved in the same frame.
        if (touchCount == 2 && updatePos && updatePos2) {
            float dist = Mathf.Abs((touchPos - touch2Pos).magnitude);
            if (!Mathf.Approximately(dist, zoomD)) {
                if (dist < zoomD) {
                    // The step is proportional to the current finger spacing, not to how much it
                    // changed: at 600 pixels and shrinking, this calls CameraZoom(-2). Since zoomD
                    // starts at 0, the first pinch zooms in.
                    CameraZoom((-1f) * dist / 300f);
                } else if (dist > zoomD) {
                    CameraZoom(1f * dist / 300f);
                }
            }
            zoomD = Mathf.Abs((touchPos - touch2Pos).magnitude);
        }
    }

    void CameraZoom(float zoom) {
        // Zoom is ignored while the level reports the camera as zoomed, or when the input is
        // effectively zero.
        if (LevelController.instance.IsCameraZoomed() || Mathf.Approximately(zoom, 0)) {
            return;
        }
        Vector3 oldPosition = motionCamera.position;
        // Worked example: zoom 2 at a deltaTime of 0.02 moves the rig 0.04 along the camera's
        // forward axis.
        Vector3 pos = motionCamera.position + motionCameraChild.forward * Time.deltaTime * zoom;
        float limit = 1f;
        if (Mathf.Sign(zoom) >= 0) {
            // The rig may move up to 0.95 forward from its start position but only 0.1 back.
            limit = 0.95f;
        } else {
            limit = 0.1f;
        }

        Vector3 dPos = pos - startPosition;

        // The limit applies only when the rig has also moved below its starting height while
        // zooming in, or above it while zooming out. In that case it snaps to exactly the limit
        // along the current forward axis.
        if ((zoom >= 0 && pos.y < startPosition.y && dPos.magnitude > limit ||
               zoom < 0 && pos.y > startPosition.y && dPos.magnitude > limit)) {
            motionCamera.position = startPosition + motionCameraChild.forward * Mathf.Sign(zoom) * limit;
        } else {
            motionCamera.position = pos;
        }
    }

    /// <summary>
    /// Each of these four checks tests a screen point against a rect fetched in Start; touches
    /// inside them never steer the camera.
    /// </summary>
    public bool IsTouchInThrowButtonRadius(Vector2 position) {
        return RectTransformUtility.RectangleContainsScreenPoint(throwButtonTouchRect, position);

    }

    public bool IsTouchInSkipButtonRadius(Vector2 position) {
        return RectTransformUtility.RectangleContainsScreenPoint(skipButtonTouchRect, position);
    }

    public bool IsTouchInPlayersAvatarRadius(Vector2 position) {
        return RectTransformUtility.RectangleContainsScreenPoint(player1AvatarRect, position);
    }

    public bool IsTouchInExitButtonRadius(Vector2 position) {
        return RectTransformUtility.RectangleContainsScreenPoint(buttonExitRect, position);
    }
}

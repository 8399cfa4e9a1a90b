/*
 * Moves this transform around a target as the mouse moves, facing the target at the distance
 * measured in Start, with the move kept within 0.5 units of the start position.
 */
using UnityEngine;

public class MouseTest : MonoBehaviour
{
	public Transform target;
	/// <summary>
	/// Measured once in Start; MoveCamera's last projection keeps every position at this distance.
	/// </summary>
	private float d;
	private Vector3 touchPos = Vector3.zero;
	private Vector3 startPos = Vector3.zero;

	void Start ()
	{
		d = (target.position - transform.position).magnitude;
		transform.forward = (target.position - transform.position).normalized;
		startPos = transform.position;
	}
	
	void Update ()
	{
		Vector3 move = Vector3.zero;
		// The delta is previous minus current, and touchPos starts at zero, so the first frame's
		// move is the whole mouse position.
		move.x = touchPos.x - Input.mousePosition.x;
		move.y = touchPos.y - Input.mousePosition.y;
		if(move != Vector3.zero)
		{
			MoveCamera (move);
			touchPos = Input.mousePosition;
		}
	}

	private void MoveCamera (Vector3 move)
	{
		float dx = Mathf.Abs (move.x) * Time.deltaTime;
		Vector3 position = Vector3.zero;
		Vector3 direction = - transform.right;
		// A negative x delta, meaning the mouse moved right, flips the step to the transform's
		// right.
		if(move.x < 0)
			direction *= -1;
		position = transform.position + direction * dx;
		position.y -= move.y * Time.deltaTime;
		if(Vector3.Distance(position, startPos) > 0.5f)
		{
			// For example, a point 0.8 from startPos is pulled back to 0.5 along the same
			// direction.
			position = startPos + (position - startPos).normalized*0.5f;
		}
		// Projects the point back onto the sphere of radius d around the target.
		position = target.position + (position - target.position).normalized * d;
		transform.forward = (target.position - position).normalized;
		transform.position = position;
	}
}

// Stand-in for the Unity engine: Camera (a simple perspective model over Screen.width/height),
// Physics.Raycast against enabled BoxColliders (oriented boxes in world space), Collider, Rigidbody, RaycastHit.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = g.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Ray ScreenPointToRay(Vector3 pos)
		{
			float nx = 2 * pos.x / Screen.width - 1, ny = 2 * pos.y / Screen.height - 1;
			Quaternion r = transform.rotation;
			Vector3 d = new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1);
			return new Ray(transform.position + r * (d * nearClipPlane), r * d);
		}

		// x, y in pixels from the bottom-left; z the distance along the view direction.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
			float sx = l.x / (z * TanHalf * aspect), sy = l.y / (z * TanHalf);
			return new Vector3((sx + 1) * 0.5f * Screen.width, (sy + 1) * 0.5f * Screen.height, l.z);
		}

	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>
		/// The base collider never reports a hit in this stub, so only BoxCollider can be found by
		/// Physics.Raycast.
		/// </summary>
		internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit) { hit = new RaycastHit(); return false; }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		// Slab test in the box's local space; the hit is measured back in world space.
		internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin) - center;
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			Vector3 half = size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 1;
			for (int i = 0; i < 3; i++)
			{
				float h = Math.Abs(half[i]);
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < -h || o[i] > h) return false;
					continue;
				}
				float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
				float s = -1;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmax < 0) return false;
			// A ray that starts inside the box hits it here at distance 0 with a zero normal,
			// unlike Unity, where a raycast does not detect a collider that contains its origin.
			float tl = tmin >= 0 ? tmin : 0;
			Vector3 localHit = o + d * tl + center;
			Vector3 point = t.TransformPoint(localHit);
			float dist = (point - ray.origin).magnitude;
			if (dist > maxDistance) return false;
			Vector3 n = Vector3.zero;
			if (axis >= 0 && tmin >= 0) n[axis] = sign;
			hit.collider = this;
			hit.point = point;
			hit.distance = dist;
			hit.normal = t.TransformDirection(n).normalized;
			return true;
		}
	}

	public sealed class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Object o in EngineLoop.FindAll(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Raycast(ray, maxDistance, out h) && (!found || h.distance < hitInfo.distance))
				{
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}
	}
}

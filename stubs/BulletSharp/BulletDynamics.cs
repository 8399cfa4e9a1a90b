// Stand-in for the BulletSharp physics library (Bullet's rigid-body dynamics for .NET): the world,
// collision shapes and rigid bodies that the game calls, with the simulation done by the Jitter2
// physics package. A body lives as a plain description until AddRigidBody puts it into a world;
// there it is a Jitter2 body (mass 0 makes it static), and leaving the world keeps its last state.
using System;
using System.Collections.Generic;
using BulletSharp.Math;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;

namespace BulletSharp
{
	public enum ActivationState
	{
		ActiveTag = 1,
		IslandSleeping = 2
	}

	public class DefaultCollisionConfiguration : IDisposable
	{
		// Stand-in only: true stands for Bullet's native library missing, so the first configuration
		// throws as Bullet's does (tests set it).
		public static bool StandInNativeMissing;

		public DefaultCollisionConfiguration()
		{
			if (StandInNativeMissing)
			{
				throw new DllNotFoundException("Unable to load DLL 'libbulletc'");
			}
		}

		public void Dispose()
		{
		}
	}

	public class CollisionDispatcher : IDisposable
	{
		public CollisionDispatcher(DefaultCollisionConfiguration configuration)
		{
		}

		public void Dispose()
		{
		}
	}

	public class DbvtBroadphase : IDisposable
	{
		public void Dispose()
		{
		}
	}

	// The game passes null for the solver; Jitter2 has its own.
	public class ConstraintSolver
	{
	}

	// Joints between bodies; the game creates none, it only clears them.
	public class TypedConstraint : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class MotionState : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public abstract class CollisionShape : IDisposable
	{
		// The inertia about the principal axes of a body of this mass (Bullet's box formula over
		// the shape's bounds).
		public Vector3 CalculateLocalInertia(float mass)
		{
			JVector size = Bounds();
			return new Vector3(mass / 12f * (size.Y * size.Y + size.Z * size.Z),
				mass / 12f * (size.X * size.X + size.Z * size.Z),
				mass / 12f * (size.X * size.X + size.Y * size.Y));
		}

		public void CalculateLocalInertia(float mass, out Vector3 inertia)
		{
			inertia = CalculateLocalInertia(mass);
		}

		// Full extents of the shape's local bounding box.
		internal abstract JVector Bounds();

		// The Jitter2 shapes making up this shape, placed by the given local transform.
		internal abstract void AddTo(List<RigidBodyShape> shapes, Matrix local);

		public void Dispose()
		{
		}
	}

	public class BoxShape : CollisionShape
	{
		internal readonly Vector3 halfExtents;

		public BoxShape(float halfX, float halfY, float halfZ)
		{
			halfExtents = new Vector3(halfX, halfY, halfZ);
		}

		public BoxShape(Vector3 boxHalfExtents)
		{
			halfExtents = boxHalfExtents;
		}

		internal override JVector Bounds()
		{
			return new JVector(2f * halfExtents.X, 2f * halfExtents.Y, 2f * halfExtents.Z);
		}

		internal override void AddTo(List<RigidBodyShape> shapes, Matrix local)
		{
			RigidBodyShape box = new Jitter2.Collision.Shapes.BoxShape(Bounds());
			if (local.M11 == 1f && local.M22 == 1f && local.M33 == 1f && local.Origin.X == 0f && local.Origin.Y == 0f && local.Origin.Z == 0f)
			{
				shapes.Add(box);
				return;
			}
			JVector t = JConv.ToJ(local.Origin);
			JMatrix r = JMatrix.CreateFromQuaternion(JConv.ToJ(local.GetRotation()));
			shapes.Add(new TransformedShape(box, t, r));
		}
	}

	public class CompoundShape : CollisionShape
	{
		readonly List<KeyValuePair<Matrix, CollisionShape>> children = new List<KeyValuePair<Matrix, CollisionShape>>();

		public void AddChildShape(Matrix localTransform, CollisionShape shape)
		{
			children.Add(new KeyValuePair<Matrix, CollisionShape>(localTransform, shape));
		}

		internal override JVector Bounds()
		{
			if (children.Count == 0) return JVector.Zero;
			JVector min = new JVector(float.MaxValue), max = new JVector(float.MinValue);
			foreach (var child in children)
			{
				JVector half = child.Value.Bounds() * 0.5f;
				JVector c = JConv.ToJ(child.Key.Origin);
				min = JVector.Min(min, c - half);
				max = JVector.Max(max, c + half);
			}
			return max - min;
		}

		// Equal unrotated boxes that tile their bounds exactly (a grid, like the table's ground) are
		// the same solid as one box over those bounds; one box has no inner seams to catch on.
		bool IsBoxGrid()
		{
			BoxShape first = children.Count > 1 ? children[0].Value as BoxShape : null;
			if (first == null) return false;
			JVector size = first.Bounds(), bounds = Bounds();
			HashSet<JVector> cells = new HashSet<JVector>();
			foreach (var child in children)
			{
				BoxShape box = child.Value as BoxShape;
				Matrix m = child.Key;
				if (box == null || box.Bounds() != size || m.M11 != 1f || m.M22 != 1f || m.M33 != 1f) return false;
				JVector c = JConv.ToJ(m.Origin);
				cells.Add(new JVector((float)System.Math.Round(c.X / size.X), (float)System.Math.Round(c.Y / size.Y), (float)System.Math.Round(c.Z / size.Z)));
			}
			double count = System.Math.Round(bounds.X / size.X) * System.Math.Round(bounds.Y / size.Y) * System.Math.Round(bounds.Z / size.Z);
			return cells.Count == children.Count && count == children.Count;
		}

		internal override void AddTo(List<RigidBodyShape> shapes, Matrix local)
		{
			if (IsBoxGrid())
			{
				JVector min = new JVector(float.MaxValue);
				foreach (var child in children) min = JVector.Min(min, JConv.ToJ(child.Key.Origin));
				JVector bounds = Bounds();
				JVector center = min + (bounds - children[0].Value.Bounds()) * 0.5f;
				BoxShape whole = new BoxShape(JConv.FromJ(bounds * 0.5f));
				whole.AddTo(shapes, Matrix.Translation(JConv.FromJ(center)) * local);
				return;
			}
			foreach (var child in children)
			{
				child.Value.AddTo(shapes, child.Key * local);
			}
		}
	}

	public class RigidBodyConstructionInfo : IDisposable
	{
		internal float mass;
		internal MotionState motionState;
		internal CollisionShape shape;
		internal Vector3 localInertia;

		public RigidBodyConstructionInfo(float mass, MotionState motionState, CollisionShape collisionShape, Vector3 localInertia)
		{
			this.mass = mass;
			this.motionState = motionState;
			shape = collisionShape;
			this.localInertia = localInertia;
		}

		public void Dispose()
		{
		}
	}

	public class CollisionObject : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class RigidBody : CollisionObject
	{
		// Bullet's deactivation time: a body slower than its thresholds this long may sleep.
		const double DeactivationSeconds = 2.0;

		readonly float mass;
		readonly CollisionShape shape;
		readonly Vector3 inertia;
		readonly MotionState motionState;

		internal Jitter2.Dynamics.RigidBody body;	// set while in a world
		JVector position = JVector.Zero;
		JQuaternion orientation = JQuaternion.Identity;
		JVector velocity = JVector.Zero;
		JVector angularVelocity = JVector.Zero;
		ActivationState state = ActivationState.ActiveTag;
		float friction = 0.5f;
		float rollingFriction;
		float linearSleepingThreshold = 0.8f;
		float angularSleepingThreshold = 1.0f;

		public RigidBody(RigidBodyConstructionInfo info)
		{
			mass = info.mass;
			shape = info.shape;
			inertia = info.localInertia;
			motionState = info.motionState;
		}

		bool IsStatic
		{
			get { return mass <= 0f; }
		}

		public MotionState MotionState
		{
			get { return motionState; }
		}

		public Matrix WorldTransform
		{
			get
			{
				Matrix m = Matrix.RotationQuaternion(JConv.FromJ(body != null ? body.Orientation : orientation));
				m.Origin = JConv.FromJ(body != null ? body.Position : position);
				return m;
			}
			set
			{
				position = JConv.ToJ(value.Origin);
				orientation = JConv.ToJ(value.GetRotation());
				if (body == null) return;
				// Moving a body does not wake it, as in Bullet; Jitter2 would, so a sleeping body's
				// island (all asleep) is put back to sleep at once.
				bool wasActive = body.IsActive;
				body.Position = position;
				body.Orientation = orientation;
				if (!wasActive && !IsStatic) body.World.ForceSleepIsland(body.Island);
			}
		}

		public void GetWorldTransform(ref Matrix transform)
		{
			transform = WorldTransform;
		}

		public Quaternion Orientation
		{
			get { return JConv.FromJ(body != null ? body.Orientation : orientation); }
		}

		public Vector3 LinearVelocity
		{
			get { return JConv.FromJ(body != null ? body.Velocity : velocity); }
			set
			{
				velocity = IsStatic ? JVector.Zero : JConv.ToJ(value);
				if (body != null && !IsStatic) body.Velocity = velocity;
			}
		}

		// Changes the angular velocity by the world inverse inertia times the impulse.
		public void ApplyTorqueImpulse(Vector3 torque)
		{
			if (IsStatic) return;
			JQuaternion q = body != null ? body.Orientation : orientation;
			JVector local = JVector.ConjugatedTransform(JConv.ToJ(torque), q);
			local = new JVector(Inverse(inertia.X) * local.X, Inverse(inertia.Y) * local.Y, Inverse(inertia.Z) * local.Z);
			angularVelocity = (body != null ? body.AngularVelocity : angularVelocity) + JVector.Transform(local, q);
			if (body != null) body.AngularVelocity = angularVelocity;
		}

		public ActivationState ActivationState
		{
			get { return IsActive ? ActivationState.ActiveTag : ActivationState.IslandSleeping; }
			set
			{
				state = value;
				if (body != null && !IsStatic) body.SetActivationState(value == ActivationState.ActiveTag);
			}
		}

		// False once Jitter2 has put the body's island to sleep.
		public bool IsActive
		{
			get
			{
				if (body != null && !IsStatic) return body.IsActive;
				return state == ActivationState.ActiveTag;
			}
		}

		public float LinearSleepingThreshold
		{
			get { return linearSleepingThreshold; }
		}

		public float AngularSleepingThreshold
		{
			get { return angularSleepingThreshold; }
		}

		public void SetSleepingThresholds(float linear, float angular)
		{
			linearSleepingThreshold = linear;
			angularSleepingThreshold = angular;
			if (body != null) body.DeactivationThreshold = (angular, linear);
		}

		public float Friction
		{
			get { return friction; }
			set
			{
				friction = value;
				if (body != null) body.Friction = value;
			}
		}

		// Resistance to rolling: while touching something the spin slows by
		// rollingFriction * weight / inertia each second (applied after each world step).
		public float RollingFriction
		{
			get { return rollingFriction; }
			set { rollingFriction = value; }
		}

		static float Inverse(float v)
		{
			return v > 0f ? 1f / v : 0f;
		}

		internal void Enter(Jitter2.World world)
		{
			body = world.CreateRigidBody();
			List<RigidBodyShape> shapes = new List<RigidBodyShape>();
			shape.AddTo(shapes, Matrix.Identity);
			body.AddShapes(shapes, MassInertiaUpdateMode.Preserve);
			body.Position = position;
			body.Orientation = orientation;
			body.Friction = friction;
			if (IsStatic)
			{
				body.MotionType = MotionType.Static;
				return;
			}
			JSymmetricMatrix inverseInertia = new JSymmetricMatrix(Inverse(inertia.X), 0f, 0f, Inverse(inertia.Y), 0f, Inverse(inertia.Z));
			body.SetMassInertia(inverseInertia, 1f / mass, true);
			body.Damping = (0f, 0f);
			body.DeactivationTime = TimeSpan.FromSeconds(DeactivationSeconds);
			body.DeactivationThreshold = (angularSleepingThreshold, linearSleepingThreshold);
			body.Velocity = velocity;
			body.AngularVelocity = angularVelocity;
			if (state != ActivationState.ActiveTag) body.SetActivationState(false);
		}

		internal void Leave(Jitter2.World world)
		{
			position = body.Position;
			orientation = body.Orientation;
			velocity = body.Velocity;
			angularVelocity = body.AngularVelocity;
			state = body.IsActive || IsStatic ? state : ActivationState.IslandSleeping;
			if (!world.IsDisposed) world.Remove(body);
			body = null;
		}

		internal void ApplyRollingFriction(float dt, float gravity)
		{
			if (body == null || IsStatic || rollingFriction <= 0f || !body.IsActive || body.Contacts.Count == 0) return;
			float averageInertia = (inertia.X + inertia.Y + inertia.Z) / 3f;
			if (averageInertia <= 0f) return;
			JVector w = body.AngularVelocity;
			float speed = w.Length();
			if (speed <= 0f) return;
			float slow = rollingFriction * mass * gravity / averageInertia * dt;
			body.AngularVelocity = slow >= speed ? JVector.Zero : w * ((speed - slow) / speed);
		}
	}

	public class DiscreteDynamicsWorld : IDisposable
	{
		const float FixedTimeStep = 1f / 60f;

		readonly Jitter2.World world = new Jitter2.World();
		readonly List<CollisionObject> objects = new List<CollisionObject>();
		float localTime;

		public DiscreteDynamicsWorld(CollisionDispatcher dispatcher, DbvtBroadphase broadphase, ConstraintSolver solver, DefaultCollisionConfiguration configuration)
		{
			world.Gravity = new JVector(0f, -10f, 0f);
		}

		public Vector3 Gravity
		{
			get { return JConv.FromJ(world.Gravity); }
			set { world.Gravity = JConv.ToJ(value); }
		}

		public void AddRigidBody(RigidBody body)
		{
			if (world.IsDisposed || objects.Contains(body)) return;
			body.Enter(world);
			objects.Add(body);
		}

		public void RemoveRigidBody(RigidBody body)
		{
			RemoveCollisionObject(body);
		}

		public void RemoveCollisionObject(CollisionObject obj)
		{
			if (!objects.Remove(obj)) return;
			RigidBody body = obj as RigidBody;
			if (body != null) body.Leave(world);
		}

		public int NumConstraints
		{
			get { return 0; }
		}

		public TypedConstraint GetConstraint(int index)
		{
			throw new ArgumentOutOfRangeException("index");
		}

		public void RemoveConstraint(TypedConstraint constraint)
		{
		}

		public int NumCollisionObjects
		{
			get { return objects.Count; }
		}

		public IList<CollisionObject> CollisionObjectArray
		{
			get { return objects.AsReadOnly(); }
		}

		// Runs as many fixed 1/60 s steps as the accumulated time holds, at most maxSubSteps;
		// returns the number of steps run.
		public int StepSimulation(float timeStep, int maxSubSteps)
		{
			if (world.IsDisposed) return 0;
			localTime += timeStep;
			int steps = (int)(localTime / FixedTimeStep);
			localTime -= steps * FixedTimeStep;
			for (int i = 0; i < System.Math.Min(steps, maxSubSteps); i++)
			{
				Step(FixedTimeStep);
			}
			return steps;
		}

		void Step(float dt)
		{
			world.Step(dt, false);
			float gravity = world.Gravity.Length();
			foreach (CollisionObject obj in objects)
			{
				RigidBody body = obj as RigidBody;
				if (body != null) body.ApplyRollingFriction(dt, gravity);
			}
		}

		public void Dispose()
		{
			if (world.IsDisposed) return;
			for (int i = objects.Count - 1; i >= 0; i--)
			{
				RemoveCollisionObject(objects[i]);
			}
			world.Dispose();
		}
	}

	static class JConv
	{
		internal static JVector ToJ(Vector3 v)
		{
			return new JVector(v.X, v.Y, v.Z);
		}

		internal static Vector3 FromJ(JVector v)
		{
			return new Vector3(v.X, v.Y, v.Z);
		}

		internal static JQuaternion ToJ(Quaternion q)
		{
			return new JQuaternion(q.X, q.Y, q.Z, q.W);
		}

		internal static Quaternion FromJ(JQuaternion q)
		{
			return new Quaternion(q.X, q.Y, q.Z, q.W);
		}
	}
}

// Stand-in for BulletSharp's math types (BulletSharp.Math): the vector, quaternion and 4x4 matrix
// that the game passes to and reads from the physics world. Matrices follow BulletSharp's layout:
// row vectors, rows 1-3 the rotated axes, row 4 (M41, M42, M43) the origin; a * b applies a, then b.
using Jitter2.LinearMath;

namespace BulletSharp.Math
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator *(Vector3 a, float s)
		{
			return new Vector3(a.X * s, a.Y * s, a.Z * s);
		}

		// The point (x, y, z, 1) times the matrix, divided by the resulting w.
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
			float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
			float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
			float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
			if (w == 0f) w = 1f;
			return new Vector3(x / w, y / w, z / w);
		}
	}

	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		// Turns this quaternion about the direction of v by |v| degrees (applied after the
		// current rotation).
		public void Rotate(Vector3 v)
		{
			JVector axis = new JVector(v.X, v.Y, v.Z);
			float len = axis.Length();
			if (len < 1e-6f) return;
			JQuaternion r = JQuaternion.CreateFromAxisAngle(axis * (1f / len), len * (float)System.Math.PI / 180f);
			JQuaternion q = JQuaternion.Multiply(r, new JQuaternion(X, Y, Z, W));
			X = q.X;
			Y = q.Y;
			Z = q.Z;
			W = q.W;
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public Vector3 Origin
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1f;
				return m;
			}
		}

		public static Matrix Translation(Vector3 v)
		{
			Matrix m = Identity;
			m.Origin = v;
			return m;
		}

		public static Matrix Scaling(float s)
		{
			Matrix m = Identity;
			m.M11 = m.M22 = m.M33 = s;
			return m;
		}

		public static Matrix RotationQuaternion(Quaternion q)
		{
			Matrix m = Identity;
			m.M11 = 1f - 2f * (q.Y * q.Y + q.Z * q.Z);
			m.M12 = 2f * (q.X * q.Y + q.W * q.Z);
			m.M13 = 2f * (q.X * q.Z - q.W * q.Y);
			m.M21 = 2f * (q.X * q.Y - q.W * q.Z);
			m.M22 = 1f - 2f * (q.X * q.X + q.Z * q.Z);
			m.M23 = 2f * (q.Y * q.Z + q.W * q.X);
			m.M31 = 2f * (q.X * q.Z + q.W * q.Y);
			m.M32 = 2f * (q.Y * q.Z - q.W * q.X);
			m.M33 = 1f - 2f * (q.X * q.X + q.Y * q.Y);
			return m;
		}

		// The rotation of the upper 3x3 part (rows normalized). A matrix with no rotation basis,
		// such as new Matrix() with only an origin, has none: its quaternion is not a number.
		internal Quaternion GetRotation()
		{
			JVector x = new JVector(M11, M12, M13), y = new JVector(M21, M22, M23), z = new JVector(M31, M32, M33);
			// Rows here are the images of the axes, which are the columns of Jitter2's matrix.
			JMatrix m = JMatrix.FromColumns(JVector.Normalize(x), JVector.Normalize(y), JVector.Normalize(z));
			JQuaternion q = JQuaternion.Normalize(JQuaternion.CreateFromMatrix(m));
			return new Quaternion(q.X, q.Y, q.Z, q.W);
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix m = new Matrix();
			m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return m;
		}
	}
}

using System;
using WorldModel.Graphics;
using Vector3d = OpenGLTest3.Vector3d;

namespace WorldModel.UI.Utilities
{
	public static class MeshUtilities
	{
		private static readonly Random _random = new Random();

		/// <summary>
		/// Small white triangles scattered over a sphere of radius 40: outside the globe and the
		/// camera's reach, inside the far plane (64).
		/// </summary>
		public static QuickMesh CreateStarsMesh(int count)
		{
			var mesh = new QuickMesh(count);
			for (int i = 0; i < count; i++)
			{
				// A uniform direction: z uniform in -1..1 and a uniform angle around it.
				float z = (float)(_random.NextDouble() * 2 - 1);
				float angle = (float)(_random.NextDouble() * Math.PI * 2);
				float ring = (float)Math.Sqrt(1 - z * z);
				var star = new[]
				{
					new Vector3d(0, 0.1f, 0),
					new Vector3d(0, -0.05f, 0.0866f),
					new Vector3d(0, -0.05f, -0.0866f)
				};
				star.Translate(40, 0, 0);
				star.RotateAroundZAxis((float)Math.Asin(z));
				star.RotateAroundYAxis(angle);
				byte brightness = (byte)_random.Next(128, 256);
				mesh.AddPolygon(star, 255, brightness, brightness, brightness);
			}
			return mesh;
		}

		/// <summary>
		/// Turns the points about the X axis: (y, z) to (y cos a - z sin a, y sin a + z cos a).
		/// </summary>
		public static void RotateAroundXAxis(this Vector3d[] points, float radians)
		{
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			for (int i = 0; i < points.Length; i++)
			{
				float y = points[i].Y, z = points[i].Z;
				points[i].Y = y * cos - z * sin;
				points[i].Z = y * sin + z * cos;
			}
		}

		/// <summary>
		/// Turns the points about the Y axis: (x, z) to (x cos a - z sin a, x sin a + z cos a).
		/// </summary>
		public static void RotateAroundYAxis(this Vector3d[] points, float radians)
		{
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			for (int i = 0; i < points.Length; i++)
			{
				float x = points[i].X, z = points[i].Z;
				points[i].X = x * cos - z * sin;
				points[i].Z = x * sin + z * cos;
			}
		}

		/// <summary>
		/// Turns the points about the Z axis, +X toward +Y: (x, y) to (x cos a - y sin a, x sin a + y cos a).
		/// </summary>
		public static void RotateAroundZAxis(this Vector3d[] points, float radians)
		{
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			for (int i = 0; i < points.Length; i++)
			{
				float x = points[i].X, y = points[i].Y;
				points[i].X = x * cos - y * sin;
				points[i].Y = x * sin + y * cos;
			}
		}

		public static void Scale(this Vector3d[] points, float factor)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X *= factor;
				points[i].Y *= factor;
				points[i].Z *= factor;
			}
		}

		public static void Translate(this Vector3d[] points, float x, float y, float z)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X += x;
				points[i].Y += y;
				points[i].Z += z;
			}
		}
	}
}

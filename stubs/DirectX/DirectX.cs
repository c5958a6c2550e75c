// Stand-in for Managed DirectX 1.1 (namespace Microsoft.DirectX): the math types and the base exception
// that the example renderers (002 SimpleDirectXRendererWindow, SimpleStereoDirectXRendererWindow) call.
// Managed DirectX is Windows-only and served by no package registry here. Only the members the windows
// call are written; the matrices follow Direct3D's row-vector, left-handed conventions.
using System;

namespace Microsoft.DirectX {
	/// <summary>
	/// 4x4 transformation matrix (row vectors: v' = v * M).
	/// </summary>
	public struct Matrix {
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity {
			get {
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1;
				return m;
			}
		}

		public static Matrix Translation(float x, float y, float z) {
			Matrix m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix Scaling(float x, float y, float z) {
			Matrix m = Identity;
			m.M11 = x; m.M22 = y; m.M33 = z;
			return m;
		}

		public static Matrix RotationX(float angle) {
			Matrix m = Identity;
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c;
			return m;
		}

		public static Matrix RotationY(float angle) {
			Matrix m = Identity;
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c;
			return m;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane) {
			Matrix m = new Matrix();
			float yScale = (float)(1/Math.Tan(fieldOfViewY/2));
			m.M11 = yScale/aspectRatio;
			m.M22 = yScale;
			m.M33 = zfarPlane/(zfarPlane-znearPlane);
			m.M34 = 1;
			m.M43 = -znearPlane*zfarPlane/(zfarPlane-znearPlane);
			return m;
		}

		public static Matrix operator *(Matrix a, Matrix b) {
			Matrix m;
			m.M11 = a.M11*b.M11 + a.M12*b.M21 + a.M13*b.M31 + a.M14*b.M41;
			m.M12 = a.M11*b.M12 + a.M12*b.M22 + a.M13*b.M32 + a.M14*b.M42;
			m.M13 = a.M11*b.M13 + a.M12*b.M23 + a.M13*b.M33 + a.M14*b.M43;
			m.M14 = a.M11*b.M14 + a.M12*b.M24 + a.M13*b.M34 + a.M14*b.M44;
			m.M21 = a.M21*b.M11 + a.M22*b.M21 + a.M23*b.M31 + a.M24*b.M41;
			m.M22 = a.M21*b.M12 + a.M22*b.M22 + a.M23*b.M32 + a.M24*b.M42;
			m.M23 = a.M21*b.M13 + a.M22*b.M23 + a.M23*b.M33 + a.M24*b.M43;
			m.M24 = a.M21*b.M14 + a.M22*b.M24 + a.M23*b.M34 + a.M24*b.M44;
			m.M31 = a.M31*b.M11 + a.M32*b.M21 + a.M33*b.M31 + a.M34*b.M41;
			m.M32 = a.M31*b.M12 + a.M32*b.M22 + a.M33*b.M32 + a.M34*b.M42;
			m.M33 = a.M31*b.M13 + a.M32*b.M23 + a.M33*b.M33 + a.M34*b.M43;
			m.M34 = a.M31*b.M14 + a.M32*b.M24 + a.M33*b.M34 + a.M34*b.M44;
			m.M41 = a.M41*b.M11 + a.M42*b.M21 + a.M43*b.M31 + a.M44*b.M41;
			m.M42 = a.M41*b.M12 + a.M42*b.M22 + a.M43*b.M32 + a.M44*b.M42;
			m.M43 = a.M41*b.M13 + a.M42*b.M23 + a.M43*b.M33 + a.M44*b.M43;
			m.M44 = a.M41*b.M14 + a.M42*b.M24 + a.M43*b.M34 + a.M44*b.M44;
			return m;
		}
	}

	/// <summary>
	/// Three-component vector.
	/// </summary>
	public struct Vector3 {
		public float X, Y, Z;

		public Vector3(float x, float y, float z) {
			X = x; Y = y; Z = z;
		}
	}

	/// <summary>
	/// Base of the DirectX errors.
	/// </summary>
	public class DirectXException : Exception {
	}
}

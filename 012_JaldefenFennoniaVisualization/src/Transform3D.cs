using System;
using Jaldefen.Fennonia.Core;
using System.Xml;


namespace Jaldefen.Fennonia.Visualization {

	/// <summary>
	/// Holds a 4x4 homogeneous matrix acting on 3D points; rows 0-2 give x, y, z and row 3 gives
	/// the divisor.
	/// </summary>
	[DataObject("Holds a 4x4 homogeneous matrix acting on 3D points.")]
	public class Transform3D : AbstractTransform {
		/// <summary>
		/// Equality tolerance.
		/// </summary>
		public static double Epsilon = Globals.EpsilonFloatImplicit;

		double[,] matrix = new double[4,4];

		/// <summary>
		/// Sets the transformation to identity
		/// </summary>
		public Transform3D() {
			SetIdentity();
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the transformation to identity
		/// </summary>
		public void SetIdentity() {
			for (int i=0; i<4; i++)
				for (int j=0; j<4; j++)
					matrix[i,j] = (i == j) ? 1 : 0;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the scaling
		/// </summary>
		public void SetScale(double dx, double dy, double dz) {
			SetIdentity();
			matrix[0,0] = dx;
			matrix[1,1] = dy;
			matrix[2,2] = dz;
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds scaling (this * scale).
		/// </summary>
		public void AddScale(double dx, double dy, double dz) {
			Transform3D tmp = new Transform3D();
			tmp.SetScale(dx, dy, dz);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the rotation in a plane of two axes; angle in radians, axis1 turns into axis2.
		/// </summary>
		private void SetRotation(int axis1, int axis2, double angle) {
			SetIdentity();
			matrix[axis1, axis1] = matrix[axis2, axis2] = Math.Cos(angle);
			matrix[axis1, axis2] = -Math.Sin(angle);
			matrix[axis2, axis1] = Math.Sin(angle);
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the rotation around the x axis (radians).
		/// </summary>
		public void SetRotaionX(float angle) {
			SetRotation(1, 2, angle);
		}

		/// <summary>
		/// Sets the rotation around the y axis (radians).
		/// </summary>
		public void SetRotaionY(float angle) {
			SetRotation(2, 0, angle);
		}

		/// <summary>
		/// Sets the rotation around the z axis (radians).
		/// </summary>
		public void SetRotaionZ(float angle) {
			SetRotation(0, 1, angle);
		}

		/// <summary>
		/// Adds the rotation around the x axis (radians).
		/// </summary>
		public void AddRotationX(float angle) {
			Transform3D tmp = new Transform3D();
			tmp.SetRotaionX(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds the rotation around the y axis (radians).
		/// </summary>
		public void AddRotationY(float angle) {
			Transform3D tmp = new Transform3D();
			tmp.SetRotaionY(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the translation
		/// </summary>
		public void SetTranslation(double x, double y, double z) {
			SetIdentity();
			matrix[0,3] = x;
			matrix[1,3] = y;
			matrix[2,3] = z;
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds the translation (this * translation).
		/// </summary>
		public void AddTranslation(double x, double y, double z) {
			Transform3D tmp = new Transform3D();
			tmp.SetTranslation(x, y, z);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Transforms the point (as a column vector with a fourth coordinate of 1).
		/// </summary>
		public Point3D Transform(Point3D op) {
			double w = matrix[3,0] * op.X + matrix[3,1] * op.Y + matrix[3,2] * op.Z + matrix[3,3];
			return new Point3D(
				(matrix[0,0] * op.X + matrix[0,1] * op.Y + matrix[0,2] * op.Z + matrix[0,3]) / w,
				(matrix[1,0] * op.X + matrix[1,1] * op.Y + matrix[1,2] * op.Z + matrix[1,3]) / w,
				(matrix[2,0] * op.X + matrix[2,1] * op.Y + matrix[2,2] * op.Z + matrix[2,3]) / w);
		}

		/// <summary>
		/// Matrix element.
		/// </summary>
		public float this[int i, int j] {
			get {
				return (float)matrix[i, j];
			}
			set {
				matrix[i,j] = value;
				UpdateModificationTime();
			}
		}

		public override bool CheckConsistence() {
			return true;
		}

		public override IDataObject DeepCopy() {
			Transform3D ret = new Transform3D();
			Array.Copy(matrix, ret.matrix, 16);
			return ret;
		}

		/// <summary>
		/// Reads four rows separated by ';', each of four values separated by single spaces.
		/// </summary>
		public override void ReadData(System.Xml.XmlTextReader xmlTextReader) {
			string str = xmlTextReader.ReadString().Trim();
			string[] lines = str.Split(';');
			if (lines.Length != 4)
				throw new FennoniaException(this, "Incorrect number of lines in Transform3D.");
			for (int i=0; i<4; i++) {
				string[] vals = lines[i].Trim().Split(' ');
				if (vals.Length != 4)
					throw new FennoniaException(this, "Incorrect number of elements in line " + i + " in Transform3D.");
				for (int j=0; j<4; j++)
					matrix[i,j] = double.Parse(vals[j].Trim(), Globals.nfi);
			}
			UpdateModificationTime();
		}

		public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter) {
			string line = "";
			for (int i=0; i<4; i++) {
				for (int j=0; j<4; j++) {
					line += matrix[i,j].ToString("R", Globals.nfi);
					if (j<3)
						line += " ";
				}
				if (i<3)
					line += "; ";
			}
			xmlTextWriter.WriteString(line);
		}

		/// <summary>
		/// Returns string representation of the object
		/// </summary>
		public override string ToString() {
			String ret = "Transform3D:";
			for (int i=0; i<4; i++)
				ret = ret + "\r\n   [" + matrix[i,0] + ", " + matrix[i,1] + ", " + matrix[i,2] + ", " + matrix[i,3] + "]";
			return ret;
		}

		public static new bool Equals(object a, object b) {
			if (a is Transform3D && b is Transform3D) {
				Transform3D t1 = (Transform3D)a;
				Transform3D t2 = (Transform3D)b;
				for (int i=0; i<4; i++)
					for (int j=0; j<4; j++)
						if (Math.Abs(t1.matrix[i,j] - t2.matrix[i,j]) > Epsilon)
							return false;
				return true;
			}
			return false;
		}

		public override bool Equals(object obj) {
			return Equals(this, obj);
		}

		public override int GetHashCode() {
			int hash = 0;
			for (int i=0; i<4; i++)
				for (int j=0; j<4; j++)
					hash ^= matrix[i,j].GetHashCode();
			return hash;
		}

		/// <summary>
		/// Matrix product: (t1 * t2).Transform(p) = t1.Transform(t2.Transform(p)).
		/// </summary>
		public static Transform3D operator *(Transform3D t1, Transform3D t2) {
			Transform3D ret = new Transform3D();
			for (int i=0; i<4; i++)
				for (int j=0; j<4; j++) {
					double s = 0;
					for (int k=0; k<4; k++)
						s += t1.matrix[i,k] * t2.matrix[k,j];
					ret.matrix[i,j] = s;
				}
			return ret;
		}
	}
}

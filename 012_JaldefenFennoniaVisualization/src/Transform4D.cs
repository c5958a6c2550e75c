using System;
using Jaldefen.Fennonia.Core;
using System.Xml;


namespace Jaldefen.Fennonia.Visualization {
		
	/// <summary>
	/// Holds a 5x5 homogeneous matrix acting on 4D points; rows 0-3 give x, y, z, w and row 4 gives
	/// the divisor.
	/// </summary>
	public class Transform4D : AbstractTransform {
		/// <summary>
		/// Equality tolerance; Equals compares each entry difference, cast to float, against this
		/// value.
		/// </summary>
		public static double Epsilon = Globals.EpsilonFloatImplicit;	

		/// <summary>
		/// The last column holds translation, so the matrix is 5x5 even though points have four
		/// coordinates.
		/// </summary>
		double[,] matrix = new double[5,5];
		
		/// <summary>
		/// Sets the transformation to identity
		/// </summary>
		public Transform4D() {
			SetIdentity();
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the transformation to identity
		/// </summary>
		public void SetIdentity() {
			// Every entry is cleared first, so no earlier scale, rotation or translation survives.
			for (int i=0; i<5; i++)
				for (int j=0; j<5; j++)
					matrix[i,j] = 0;
			for (int i=0; i<5; i++)
					matrix[i,i] = 1;
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds scaling
		/// </summary>
		/// <param name="dx">Scaling ratio in the x axis</param>
		/// <param name="dy">Scaling ratio in the y axis</param>
		/// <param name="dz">Scaling ratio in the z axis</param>
		/// <param name="dw">Scaling ratio in the w axis</param>
		public void AddScale(double dx, double dy, double dz, double dw) {
			Transform4D tmp = new Transform4D();
			tmp.SetScale(dx, dy, dz, dw);
			// Add* composes this * tmp. Through Transform that means the new step acts on the
			// point first, and the existing matrix is applied after it.
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the scaling
		/// </summary>
		/// <param name="dx">Scaling ratio in the x axis</param>
		/// <param name="dy">Scaling ratio in the y axis</param>
		/// <param name="dz">Scaling ratio in the z axis</param>
		/// <param name="dw">Scaling ratio in the w axis</param>
		public void SetScale(double dx, double dy, double dz, double dw) {
			// Set* replaces the whole matrix with a single scale; use AddScale to keep what was
			// there.
			SetIdentity();
			matrix[0,0] = dx;
			matrix[1,1] = dy;
			matrix[2,2] = dz;
			matrix[3,3] = dw;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the plane rotation
		/// </summary>
		/// <param name="axis1">First axis</param>
		/// <param name="axis2">Second axis</param>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotation(int axis1, int axis2, double angle) {
			// Axes are 0..3 for x, y, z, w; index 4 is the homogeneous row and cannot be rotated.
			if (axis1 == axis2) 
				throw new FennoniaException(this, "Rotation plane axes cannot be equal."); 
			if (axis1 > 3 || axis2 > 3)
				throw new FennoniaException(this, "Rotation axis identifier cannot be greater than 3."); 
			if (axis1 < 0 || axis2 < 0)
				throw new FennoniaException(this, "Rotation axis identifier cannot be smaller than 0."); 
			SetIdentity();
			// Entries stay cos/-sin/sin/cos in the plane. For angle pi/2, [a1,a2] = -1 and [a2,a1]
			// = 1, so axis1 turns into axis2.
			matrix[axis1, axis1] = matrix[axis2, axis2] = Math.Cos(angle);
			matrix[axis1, axis2] = -Math.Sin(angle);
			// Negating the entry set just above gives +sin, which keeps the rotation block
			// orthogonal.
			matrix[axis2, axis1] = -matrix[axis1, axis2];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds plane rotation
		/// </summary>
		/// <param name="axis1">First axis</param>
		/// <param name="axis2">Second axis</param>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotation(int axis1, int axis2, double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotation(axis1, axis2, angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the xy plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationXY(double angle) {
			SetIdentity();
			matrix[0,0] = matrix[1,1] = Math.Cos(angle);
			matrix[0,1] = -Math.Sin(angle);
			matrix[1,0] = -matrix[0,1];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds xy plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationXY(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationXY(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the yz plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationYZ(double angle) {
			SetIdentity();
			matrix[1,1] = matrix[2,2] = Math.Cos(angle);
			matrix[1,2] = -Math.Sin(angle);
			matrix[2,1] = -matrix[1,2];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds yz plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationYZ(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationYZ(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the xz plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationXZ(double angle) {
			SetIdentity();
			matrix[0,0] = matrix[2,2] = Math.Cos(angle);
			matrix[0,2] = -Math.Sin(angle);
			matrix[2,0] = -matrix[0,2];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds xz plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationXZ(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationXZ(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the xw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationXW(double angle) {
			SetIdentity();
			matrix[0,0] = matrix[3,3] = Math.Cos(angle);
			matrix[0,3] = -Math.Sin(angle);
			matrix[3,0] = -matrix[0,3];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds xw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationXW(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationXW(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the yw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationYW(double angle) {
			SetIdentity();
			matrix[1,1] = matrix[3,3] = Math.Cos(angle);
			matrix[1,3] = -Math.Sin(angle);
			matrix[3,1] = -matrix[1,3];
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds yw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationYW(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationYW(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the zw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void SetRotationZW(double angle) {
			SetIdentity();
			matrix[2,2] = matrix[3,3] = Math.Cos(angle);
			matrix[2,3] = -Math.Sin(angle);
			matrix[3,2] = -matrix[2,3];
			UpdateModificationTime();
		}
		
		/// <summary>
		/// Adds zw plane rotation
		/// </summary>
		/// <param name="angle">Angle of rotation</param>
		public void AddRotationZW(double angle) {
			Transform4D tmp = new Transform4D();
			tmp.SetRotationZW(angle);
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}

		/// <summary>
		/// Sets the translation
		/// </summary>
		/// <param name="x">Translation distance in the x axis</param>
		/// <param name="y">Translation distance in the y axis</param>
		/// <param name="z">Translation distance in the z axis</param>
		/// <param name="w">Translation distance in the w axis</param>
		public void SetTranslation(double x, double y, double z, double w) {
			SetIdentity();
			// Translation sits in column 4, so Transform adds it as the constant term of each row.
			matrix[0,4] = x;
			matrix[1,4] = y;
			matrix[2,4] = z;
			matrix[3,4] = w;
			UpdateModificationTime();
		}

		/// <summary>
		/// Adds the translation
		/// </summary>
		/// <param name="x">Translation distance in the x axis</param>
		/// <param name="y">Translation distance in the y axis</param>
		/// <param name="z">Translation distance in the z axis</param>
		/// <param name="w">Translation distance in the w axis</param>
		public void AddTranslation(double x, double y, double z, double w) {
			Transform4D tmp = new Transform4D();
			tmp.SetTranslation(x, y, z, w);
			// Because the product is this * tmp, Transform translates the point before applying
			// the earlier transform.
			this.matrix = (this * tmp).matrix;
			UpdateModificationTime();
		}	

		/// <summary>
		/// Transforms the point
		/// </summary>
		/// <param name="op">Point to be transformed</param>
		/// <returns>Transformed point</returns>
		public PointND Transform(PointND op) {
			// Transform treats the point as a column vector with an implicit fifth coordinate of
			// 1.
			if (op.Length != 4)
				throw new FennoniaException(this, "Only 4D points can be transformed by Transform4D.");
			PointND ret = new PointND(4);		

			ret[0] = matrix[0,0] * op[0] + matrix[0,1] * op[1] + matrix[0,2] * op[2] + matrix[0,3] * op[3] + matrix[0,4];
			ret[1] = matrix[1,0] * op[0] + matrix[1,1] * op[1] + matrix[1,2] * op[2] + matrix[1,3] * op[3] + matrix[1,4];
			ret[2] = matrix[2,0] * op[0] + matrix[2,1] * op[1] + matrix[2,2] * op[2] + matrix[2,3] * op[3] + matrix[2,4];
			ret[3] = matrix[3,0] * op[0] + matrix[3,1] * op[1] + matrix[3,2] * op[2] + matrix[3,3] * op[3] + matrix[3,4];
			// The homogeneous divisor is row 4 times (p, 1). For affine matrices it stays 1; if it
			// becomes 0, the result is infinite or NaN.
			double w = 
				matrix[4,0] * op[0] + 
				matrix[4,1] * op[1] + 
				matrix[4,2] * op[2] + 
				matrix[4,3] * op[3] + 
				matrix[4,4];
			ret[0] /= w;
			ret[1] /= w;
			ret[2] /= w;
			ret[3] /= w;
			return ret;
		}

		/// <summary>
		/// Writes go straight into the matrix and bump the modification time, with no validation.
		/// </summary>
		public double this[int i, int j] {
			get {
				return matrix[i, j];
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
			Transform4D ret = new Transform4D();
			// Array.Copy works on multidimensional arrays in row-major order, so 25 copies all
			// entries.
			Array.Copy(matrix, ret.matrix, 25);
			return ret;
		}

		public override void ReadData(System.Xml.XmlTextReader xmlTextReader) {
			// The expected format is five rows separated by ';', each holding five values
			// separated by single spaces, as written by WriteData.
			string str = xmlTextReader.ReadString().Trim();
			string[] lines = str.Split(';');
			if (lines.Length != 5)
				throw new FennoniaException(this, "Incorrect number of lines in Transform4D.");
			for (int i=0; i<5; i++) {
				string line = lines[i].Trim();
				// The split uses a single space, so repeated spaces inside a row produce empty
				// items and fail the count or the parse.
				string[] vals = line.Split(' ');
				if (vals.Length != 5)
					throw new FennoniaException(this, "Incorrect number of elements in line " + i + " in Transform4D.");
				for (int j=0; j<5; j++)
					matrix[i,j] = double.Parse(vals[j].Trim(), Globals.nfi);
			}
			UpdateModificationTime();
		}

		public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter) {
			// Writes rows as "a b c d e; ..." using Globals.nfi, so ReadData can parse them back
			// without depending on culture.
			string line = "";
			for (int i=0; i<5; i++) {
				for (int j=0; j<5; j++) {
					line += matrix[i,j].ToString(Globals.nfi);
					if (j<4)
						line += " ";
				}
				if (i<4)
					line += "; ";
			}
			xmlTextWriter.WriteString(line);
		}


		/// <summary>
		/// Returns string representation of the object
		/// </summary>
		/// <returns>String representation of the object</returns>
		public override string ToString() {
			String ret = "Transform4D:\n";
			for (int i=0; i<5; i++) {
				ret = ret + "   [" + matrix[i,0] + ", " + matrix[i,1] + ", " + matrix[i,2] + ", " + matrix[i,3] + ", " + matrix[i,4] + "]\r\n";
			}
			// This drops the trailing "\r\n" of the last row.
			return ret.Substring(0, ret.Length-2);
		}

		public static bool Equals(object a, object b) {
			if (a is Transform4D && b is Transform4D) {
				Transform4D t1 = (Transform4D)a;
				Transform4D t2 = (Transform4D)b;
				for (int i=0; i<5; i++)
					for (int j=0; j<5; j++) 
						if ((float)System.Math.Abs((t1[i,j] - t2[i,j])) > Epsilon)  {
							return false;
						}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// True iff the object is Transofrm4D and all its coordinates equals up to epsilon.
		/// </summary>
		/// <param name="obj">Object being compared</param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			return Equals(this, obj);
		}

		/// <summary>
		/// Entries that differ within Epsilon can compare equal yet hash differently, so hashing
		/// does not follow the tolerant Equals.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			for (int i=0; i<5; i++)
				for (int j=0; j<5; j++)
					hash ^= this[i,j].GetHashCode();
			return hash;
		}


		/// <summary>
		/// The operator routes through the static Equals, so a null operand compares unequal, even
		/// null == null.
		/// </summary>
		public static bool operator ==(Transform4D a, Transform4D b) {
			return Equals(a,b);
		}

		public static bool operator !=(Transform4D a, Transform4D b) {
			return !(a == b);			
		}

		/// <summary>
		/// (t1 * t2) = transformation by t1, then t2.
		/// </summary>
		/// <param name="t1"></param>
		/// <param name="t2"></param>
		/// <returns></returns>
		public static Transform4D operator *(Transform4D t1, Transform4D t2) {
			// This is a plain matrix product. Writing through the indexer bumps ret's modification
			// time once for each of the 25 entries.
			Transform4D ret = new Transform4D();
			double s = 0;			
			for (int i=0; i<5; i++) 
				for (int j=0; j<5; j++) {
					s = 0;
					for (int k=0; k<5; k++)
						s += t1[i,k] * t2[k,j];
					ret[i,j] = s;
				}
			return ret;
		}

		/// <summary>
		/// This treats p as a row vector, the transpose of Transform's convention. Translation is
		/// read from row 4 and the divisor from column 4, so the result differs from Transform(p)
		/// unless the matrix fits this layout.
		/// </summary>
		public static PointND operator *(PointND p, Transform4D t) {
			if (p.Length == 4) {
				PointND ret = new PointND(4);
				for (int i=0; i<4; i++) 
					for (int j=0; j<4; j++) 
						ret[j] += p[i] * t[i,j];
				double w = 0;
				for (int i=0; i<4; i++) {
					ret[i] += t[4,i];
					w += p[i] * t[i,4];
				}
				w += t[4,4];
				for (int i=0; i<4; i++)
					ret[i] /= w;
					
				return ret;
			}
			// A 5-element input is taken as already homogeneous and is returned without dividing.
			if (p.Length == 5) {
				PointND ret = new PointND(5);
				for (int i=0; i<5; i++) 
					for (int j=0; j<5; j++) 
						ret[j] += p[i] * t[i,j];
				return ret;
			}
			throw new FennoniaException(typeof(Transform4D), "Only 4-dimensional points or 5-dimensional homogeneous representations of them can be used in Transform4D multiplication.");
		}
	}
}

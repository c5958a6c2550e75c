namespace Jaldefen.Fennonia.Numerics {
    using System;
    using System.Xml;
    using System.Runtime.InteropServices;
    using Jaldefen.Fennonia.Core;

    /// <summary>
    /// This structure represents a complex number of real and imaginary part.
    /// </summary>
    [DataObject("This structure represents a complex number of real and imaginary part.")]
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct Complex : IDataObject {
        /// <summary>
        /// Tag of this data object in persistent file (xml).
        /// </summary>
        public static readonly string XmlTag = "cmx";

        // real part of complex number
        public double Real;
        // Imagine part of complex number
        public double Imag;

        /// <summary>
        /// Zero complex number (r=0, i=0)
        /// </summary>
        public static readonly Complex Zero  = new Complex(0, 0);
        
        /// <summary>
        /// Unit complex number (r=1, i=0)
        /// </summary>
        public static readonly Complex One =  new Complex(1, 0);

        /// <summary>
        /// Function returns the modulus (absolute value) of complex number squared.
        /// </summary>
        /// <returns>Real*Real + Imag*Imag</returns>
        public double ModulusSquared { get { return Real*Real+Imag*Imag; } }

        /// <summary>
        /// Function computes the modulus (absolute value) of complex number.
        /// </summary>
        /// <returns>Sqrt(Real*Real + Imag*Imag)</returns>
        public double Modulus { get { return Math.Sqrt(ModulusSquared); } }

        /// <summary>
        /// Function computes the argument (arctan(imag/real))
        /// </summary>
        public double Argument { get { return Math.Atan2 (Imag, Real); } }

        /// <summary>
        /// Function computes the complex conjugate.
        /// </summary>
        public Complex Conjugate { get { return new Complex (Real, -Imag); } }

        /// <summary>
        /// Function computes the sign of complex number (Complex value/Complex value .Modulus)
        /// </summary>
        public Complex Sign  { get { return this / Modulus; } }

        /// <summary>
        /// Function computes the power nth of complex number.
        /// </summary>
        /// <param name="exp">power</param>
        public Complex Power (int exp) {
            // returns One
            if (exp == 0) return One;
            // returns complex.power of -exp
            else if (exp < 0) return 1/ this.Power (-exp);
            else {
                // Plain repeated multiplication uses exp-1 products, so cost grows linearly with
                // exp. Example exp=3 gives z*z*z.
                Complex result=this;
                for (int i=1; i<exp; i++) result = result * this;
                return result;
            }
        }

        /// <summary>
        /// Function computes the power of complex number with complex exponent. 
        /// </summary>
        /// <param name="exp">power</param>
        public Complex Power (Complex exp) {
            // compute modulus and argument of this
            double modulus  = Modulus;
            // Atan2 gives the argument in (-π, π], so complex powers use the principal branch; a
            // negative real base has argument π.
            double argument = Argument;
            // f = (modulus^er.real) * (exp (-eri.imag*argument))
            // mod = f * (cos (er.real *argument + er.imag *ln (modulus)))
            // arg = f * (sin (er.real *argument + er.imag *ln (modulus)))
            double f = System.Math.Pow (modulus, exp.Real) * System.Math.Exp (-exp.Imag * argument);
            // Both fields are assigned before the return, so the struct needs no constructor call.
            Complex res;
            // Principal value of exp(exp * ln z). Example i.Power(2): modulus 1, argument π/2, f =
            // 1, angle 2*π/2 = π, so the result is about (-1, 0) with a tiny nonzero imaginary
            // part from rounding.
            // A real exponent leaves out the ln term, since 0 * ln 0 would be NaN.
            double angle = exp.Real * argument + (exp.Imag == 0 ? 0 : exp.Imag * System.Math.Log(modulus));
            res.Real = f * System.Math.Cos (angle);
            res.Imag = f * System.Math.Sin (angle);
            return res;
        }

        /// <summary>
        /// Function computes the power of complex number with complex base and 
        /// complex exponent.
        /// </summary>
        /// <param name="cbase">Base of complex number.</param>
        /// <param name="exp">power</param>
        public static Complex Power (Complex cbase, Complex exp) {
            // The struct is already copied on entry, so this equals cbase.Power(exp) and never
            // changes the caller's value.
            Complex cbasePow = new Complex (cbase.Real, cbase.Imag);
            cbasePow = cbasePow.Power (exp);
            return cbasePow;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="r">Real part of complex number.</param>
        /// <param name="i">Imaginary part of complex number.</param>
        public Complex (double r, double i) { Real = r; Imag = i; }

        /// <summary>
        /// Returns complex number initialized by modulus and argument
        /// </summary>
        /// <param name="modulus">modulus</param>
        /// <param name="argument">argument</param>
        public static Complex FromModArg (double modulus, double argument) {
            // Cos and Sin of angles such as π/2 are not exactly 0, so FromModArg(2, π/2) gives a
            // Real of about 1e-16 instead of 0.
            return new Complex (modulus*Math.Cos(argument), modulus*Math.Sin(argument));
        }

        /// <summary>
        /// ToString method.
        /// </summary>
        /// <returns>Grafical representation of complex number.</returns>
        public override string ToString () {
            // (-)?re(+-)i(im)
            if(Imag < 0) return string.Format ("{0}-i{1}",Real,-Imag);
            // (-)?re(+-)i(im)
            else return string.Format("{0}+i{1}",Real,Imag);
        }

        /// <summary>
        /// Addition operator.
        /// </summary>
        public static Complex operator +(Complex a, Complex b) {
            return new Complex (a.Real + b.Real, a.Imag + b.Imag);
        }

        /// <summary>
        /// Subtraction operator.
        /// </summary>
        public static Complex operator -(Complex a, Complex b) {
            return new Complex (a.Real - b.Real, a.Imag - b.Imag);
        }

        /// <summary>
        /// Multiplication operator.
        /// </summary>
        public static Complex operator *(Complex a, Complex b) {
            // (a+bi)(c+di) = (ac-bd) + (bc+ad)i. Example (1+2i)(3+4i) = -5+10i.
            return new Complex (a.Real * b.Real - a.Imag * b.Imag, a.Imag * b.Real + a.Real * b.Imag);
        }

        /// <summary>
        /// Multiplication by real number operator.
        /// </summary>
        public static Complex operator *(Complex a, double k) {
            return new Complex (a.Real * k, a.Imag * k);
        }

        /// <summary>
        /// Multiplication by real number operator.
        /// </summary>
        public static Complex operator *(double k, Complex a) {
            return new Complex (a.Real * k, a.Imag * k);
        }

        /// <summary>
        /// Inversion operator.
        /// </summary>
        public static Complex operator -(Complex a) {
            return new Complex (-a.Real, -a.Imag);
        }

        /// <summary>
        /// Division operator.
        /// </summary>
        public static Complex operator /(Complex a, Complex b) {
            // Multiplies by the conjugate of b and divides by |b|^2. Example (1+2i)/(3+4i) = (11 +
            // 2i)/25. A zero divisor gives infinity or NaN under double arithmetic, not an
            // exception.
            double modulus = b.ModulusSquared;
            return new Complex ((a.Real * b.Real + a.Imag * b.Imag ) / modulus, 
                (a.Imag * b.Real - a.Real * b.Imag) / modulus);
        }
        
        /// <summary>
        /// Division by real number operator.
        /// </summary>
        public static Complex operator /(Complex a, double k) {
            return new Complex (a.Real / k, a.Imag / k);
        }

        /// <summary>
        /// Division by complex number operator.
        /// </summary>
        public static Complex operator /(double k, Complex a) {
            // k/a = k*conj(a)/|a|^2. Example 1/(0+2i) = (0, -0.5).
            double tmp = a.Real * a.Real + a.Imag * a.Imag;
            return new Complex(k * a.Real / tmp, -k * a.Imag / tmp);
        }

        /// <summary>
        /// Initializing double type operator.
        /// </summary>
        public static implicit operator Complex(double real) {
            // Lets a double stand wherever a Complex is expected, with imaginary part 0.
            return new Complex(real, 0.0);
        }

        /// <summary>
        /// Writes IDataObject into xml file.
        /// </summary>
        public void WriteData (XmlTextWriter xmlTextWriter) {
            xmlTextWriter.WriteStartElement (XmlTag);
            // XmlConvert writes in culture-independent form, so files load the same under any
            // locale, unlike ToString, which uses the current culture.
            xmlTextWriter.WriteAttributeString ("r", XmlConvert.ToString(Real));
            xmlTextWriter.WriteAttributeString ("i", XmlConvert.ToString(Imag));
            xmlTextWriter.WriteEndElement ();
        }

        /// <summary>
        /// Reads IDataObject from xml file.
        /// </summary>
        public void ReadData (XmlTextReader xmlTextReader) {
            double re = 0, im = 0;
            if (xmlTextReader.MoveToAttribute ("r")) re = XmlConvert.ToDouble (xmlTextReader.Value); 
            if (xmlTextReader.MoveToAttribute ("i")) im = XmlConvert.ToDouble (xmlTextReader.Value); 
            // MoveToElement leaves the attribute back on the element, and Read then moves past it,
            // so the caller continues with the following node.
            xmlTextReader.MoveToElement ();
            xmlTextReader.Read ();
            // Fields are set only after both parses succeed, so a parse exception leaves this
            // value unchanged. A missing attribute leaves that part 0.
            Real = re;
            Imag = im;
        }

        /// <summary>
        /// Method Clone do only shallow coping - all members are
        /// reference or value type.
        /// </summary>
        public IDataObject DeepCopy () {
            // A new struct is returned boxed as IDataObject, so later changes to either copy do
            // not affect the other.
            return new Complex (Real, Imag);
        }

        /// <summary>
        /// Checking method - complex number has no dependents.
        /// </summary>
        /// <returns>True.</returns>
        public bool CheckConsistence () {
            // A complex number refers to no other object, so there is nothing to check.
            return true;
        }

        /// <summary>
        /// Returns array of library names taken from LibraryAttribute declaration.
        /// </summary>
        public string[] LibNames =>  new string[] {Globals.GetLibraryName(GetType ())};
    }
}

/*
 * Produces a 4x4 Transform3D matrix on outTransform3D, whose sixteen elements are set either as
 * properties or, when the matching port is shown, from Scalar input ports. Each element has a
 * float property that reads and writes transform3D directly, and a bool property that adds or
 * removes an input port named after it and records the choice in showInPort. Execute pulls values
 * only from shown ports that deliver something, so an element keeps its last value when its port
 * stops supplying one, and then publishes the matrix. WriteConfig and ReadConfig store both grids
 * as text rows separated by semicolons, and DeepCopy gives a copy its own matrix.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization {
    [ModuleInfo(
    "Pat Morrow",
    "Source of Transform3D matrix. Values from input ports are preffered. After input port disconnecting, last values remains.",
    IconName = "Transform3DSource.ico")]
    [PortInfo(
    "inM00",
    "M[0,0] - transform matrix element.")]
    [PortInfo(
    "inM01",
    "M[0,1] - transform matrix element.")]
    [PortInfo(
    "inM02",
    "M[0,2] - transform matrix element.")]
    [PortInfo(
    "inM03",
    "M[0,3] - transform matrix element.")][PortInfo(
    "inM10",
    "M[1,0] - transform matrix element.")]
    [PortInfo(
    "inM11",
    "M[1,1] - transform matrix element.")]
    [PortInfo(
    "inM12",
    "M[1,2] - transform matrix element.")]
    [PortInfo(
    "inM13",
    "M[1,3] - transform matrix element.")]
    [PortInfo(
    "inM20",
    "M[2,0] - transform matrix element.")]
    [PortInfo(
    "inM21",
    "M[2,1] - transform matrix element.")]
    [PortInfo(
    "inM22",
    "M[2,2] - transform matrix element.")][PortInfo(
    "inM23",
    "M[2,3] - transform matrix element.")]
    [PortInfo(
    "inM30",
    "M[3,0] - transform matrix element.")]
    [PortInfo(
    "inM31",
    "M[3,1] - transform matrix element.")]
    [PortInfo(
    "inM32",
    "M[3,2] - transform matrix element.")]
    [PortInfo(
    "inM33",
    "M[3,3] - transform matrix element.")]
    [PortInfo(
    "outTransform3D",
    "Resulting transformation matrix.")]
    public class Transform3DSource: Module {

        /// <summary>
        /// The matrix sent on outTransform3D; every M property and Execute read and write it in
        /// place, so it must exist before any of them run.
        /// </summary>
        private Transform3D transform3D;
        /// <summary>
        /// Four by four flags, indexed like the matrix, telling which elements have a shown input
        /// port; Execute polls only the ports whose flag is set.
        /// </summary>
        private bool[,] showInPort;

        #region fennonia
        #region Data

        #region First line
        /// <summary>
        /// Each element property is a thin view of one cell: getter and setter go straight to
        /// transform3D at the row and column in the name, with no validation. DefaultValue only
        /// informs the property grid's reset and serialization logic and puts nothing into the
        /// matrix, so the starting values come from new Transform3D() in the constructor.
        /// </summary>
        [
        Category("1st row"),
        DefaultValue((float)1),
        Description("M[id,j] - transform matrix element.")]
        public float M00 {
            set {
                transform3D[0, 0] = value;
            }
            get {
                return transform3D[0, 0];
            }
        }
        /// <summary>
        /// Off-diagonal elements such as this one default to 0, while M00, M11, M22 and M33 default
        /// to 1, so the declared defaults describe the identity matrix.
        /// </summary>
        [
        Category("1st row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M01 {
            set {
                transform3D[0, 1] = value;
            }
            get {
                return transform3D[0, 1];
            }
        }
        [
        Category("1st row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M02 {
            set {
                transform3D[0, 2] = value;
            }
            get {
                return transform3D[0, 2];
            }
        }        
        [
        Category("1st row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M03 {
            set {
                transform3D[0, 3] = value;
            }
            get {
                return transform3D[0, 3];
            }
        }
        #endregion //first line

        #region Second line
        /// <summary>
        /// The second row follows the same pattern with row index 1; M11 is its diagonal element
        /// and defaults to 1.
        /// </summary>
        [
        Category("2nd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M10 {
            set {
                transform3D[1, 0] = value;
            }
            get {
                return transform3D[1, 0];
            }
        }        
        [
        Category("2nd row"),
        DefaultValue((float)1),
        Description("M[id,j] - transform matrix element.")]
        public float M11 {
            set {
                transform3D[1, 1] = value;
            }
            get {
                return transform3D[1, 1];
            }
        }        
        [
        Category("2nd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M12 {
            set {
                transform3D[1, 2] = value;
            }
            get {
                return transform3D[1, 2];
            }
        }        
        [
        Category("2nd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M13 {
            set {
                transform3D[1, 3] = value;
            }
            get {
                return transform3D[1, 3];
            }
        }        
        #endregion //second line

        #region Third line
        /// <summary>
        /// Third row, index 2, with M22 on the diagonal; its Category puts these four under their
        /// own heading in the property grid.
        /// </summary>
        [
        Category("3rd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M20 {
            set {
                transform3D[2, 0] = value;
            }
            get {
                return transform3D[2, 0];
            }
        }        
        [
        Category("3rd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M21 {
            set {
                transform3D[2, 1] = value;
            }
            get {
                return transform3D[2, 1];
            }
        }        
        [
        Category("3rd row"),
        DefaultValue((float)1),
        Description("M[id,j] - transform matrix element.")]
        public float M22 {
            set {
                transform3D[2, 2] = value;
            }
            get {
                return transform3D[2, 2];
            }
        }        
        [
        Category("3rd row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M23 {
            set {
                transform3D[2, 3] = value;
            }
            get {
                return transform3D[2, 3];
            }
        }        
        #endregion //third line

        #region Fourth line
        /// <summary>
        /// Fourth row, index 3; M33 closes the diagonal, so this row defaults to 0 0 0 1.
        /// </summary>
        [
        Category("4th row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M30 {
            set {
                transform3D[3, 0] = value;
            }
            get {
                return transform3D[3, 0];
            }
        }
        [
        Category("4th row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M31 {
            set {
                transform3D[3, 1] = value;
            }
            get {
                return transform3D[3, 1];
            }
        }
        [
        Category("4th row"),
        DefaultValue((float)0),
        Description("M[id,j] - transform matrix element.")]
        public float M32 {
            set {
                transform3D[3, 2] = value;
            }
            get {
                return transform3D[3, 2];
            }
        }
        [
        Category("4th row"),
        DefaultValue((float)1),
        Description("M[id,j] - transform matrix element.")]
        public float M33 {
            set {
                transform3D[3, 3] = value;
            }
            get {
                return transform3D[3, 3];
            }
        }
        #endregion //fourth line

        #region show input port, 1st row
        /// <summary>
        /// Each show-port property pairs a port with a flag: setting true calls AddInPort with the
        /// property's own name and type Scalar, setting false calls RemoveInPort, and the flag is
        /// written afterwards, so if either call throws the flag keeps its old value. The setter
        /// does not compare against the old flag, so assigning the same value again repeats the
        /// call.
        /// </summary>
        [
        Category("Show input port, 1st row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM00 {
            set {
                if (value) {
                    AddInPort("inM00", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM00");
                }
                // Execute and WriteConfig decide which port to read and what to save from this
                // cell, not from the port list.
                showInPort[0, 0] = value;
            }
            get {
                return showInPort[0, 0];
            }
        }
        [
        Category("Show input port, 1st row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM01 {
            set {
                if (value) {
                    AddInPort("inM01", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM01");
                }
                showInPort[0, 1] = value;
            }
            get {
                return showInPort[0, 1];
            }
        }
        [
        Category("Show input port, 1st row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM02 {
            set {
                if (value) {
                    AddInPort("inM02", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM02");
                }
                showInPort[0, 2] = value;
            }
            get {
                return showInPort[0, 2];
            }
        }        
        [
        Category("Show input port, 1st row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM03 {
            set {
                if (value) {
                    AddInPort("inM03", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM03");
                }
                showInPort[0, 3] = value;
            }
            get {
                return showInPort[0, 3];
            }
        }
        #endregion //show input port, 1st row

        #region show input port, 2nd row
        /// <summary>
        /// Second-row flags live in showInPort[1, j], and the port names follow the inM plus row
        /// and column digits pattern that the constructor, Execute and ReadConfig rebuild from
        /// indexes.
        /// </summary>
        [
        Category("Show input port, 2nd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM10 {
            set {
                if (value) {
                    AddInPort("inM10", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM10");
                }
                showInPort[1, 0] = value;
            }
            get {
                return showInPort[1, 0];
            }
        }        
        [
        Category("Show input port, 2nd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM11 {
            set {
                if (value) {
                    AddInPort("inM11", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM11");
                }
                showInPort[1, 1] = value;
            }
            get {
                return showInPort[1, 1];
            }
        }        
        [
        Category("Show input port, 2nd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM12 {
            set {
                if (value) {
                    AddInPort("inM12", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM12");
                }
                showInPort[1, 2] = value;
            }
            get {
                return showInPort[1, 2];
            }
        }
        [
        Category("Show input port, 2nd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM13 {
            set {
                if (value) {
                    AddInPort("inM13", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM13");
                }
                showInPort[1, 3] = value;
            }
            get {
                return showInPort[1, 3];
            }
        }
        #endregion //show input port, 2nd row

        #region show input port, 3rd row
        /// <summary>
        /// Third-row flags map to showInPort[2, j]; the port names here must stay equal to the
        /// inM20 to inM23 strings that Execute builds from i and j.
        /// </summary>
        [
        Category("Show input port, 3rd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM20 {
            set {
                if (value) {
                    AddInPort("inM20", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM20");
                }
                showInPort[2, 0] = value;
            }
            get {
                return showInPort[2, 0];
            }
        }        
        [
        Category("Show input port, 3rd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM21 {
            set {
                if (value) {
                    AddInPort("inM21", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM21");
                }
                showInPort[2, 1] = value;
            }
            get {
                return showInPort[2, 1];
            }
        }        
        [
        Category("Show input port, 3rd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM22 {
            set {
                if (value) {
                    AddInPort("inM22", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM22");
                }
                showInPort[2, 2] = value;
            }
            get {
                return showInPort[2, 2];
            }
        }
        [
        Category("Show input port, 3rd row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM23 {
            set {
                if (value) {
                    AddInPort("inM23", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM23");
                }
                showInPort[2, 3] = value;
            }
            get {
                return showInPort[2, 3];
            }
        }
        #endregion //show input port, 3rd row

        #region show input port, 4th row
        /// <summary>
        /// Fourth-row flags map to showInPort[3, j], matching the ports inM30 to inM33 that Execute
        /// reads when i is 3.
        /// </summary>
        [
        Category("Show input port, 4th row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM30 {
            set {
                if (value) {
                    AddInPort("inM30", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM30");
                }
                showInPort[3, 0] = value;
            }
            get {
                return showInPort[3, 0];
            }
        }        
        [
        Category("Show input port, 4th row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM31 {
            set {
                if (value) {
                    AddInPort("inM31", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM31");
                }
                showInPort[3, 1] = value;
            }
            get {
                return showInPort[3, 1];
            }
        }        
        [
        Category("Show input port, 4th row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM32 {
            set {
                if (value) {
                    AddInPort("inM32", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM32");
                }
                showInPort[3, 2] = value;
            }
            get {
                return showInPort[3, 2];
            }
        }
        [
        Category("Show input port, 4th row"),
        DefaultValue(false),
        Description("Shows input port for M[id,j] - transform matrix element.")]
        public bool inM33 {
            set {
                if (value) {
                    AddInPort("inM33", typeof(Scalar), false, true);
                } else {
                    RemoveInPort("inM33");
                }
                showInPort[3, 3] = value;
            }
            get {
                return showInPort[3, 3];
            }
        }
        #endregion //show input port, 4th row

        #endregion //Data

        #region Constructors and destructors
        /// <summary>
        /// Creates the flag grid, the output port and the matrix; the flag array must exist before
        /// any show-port property is read, and the matrix before any element property is touched.
        /// </summary>
        public Transform3DSource() {
            // A fresh bool array is all false, matching DefaultValue(false) on every show-port
            // property.
            showInPort = new bool[4, 4];

            // The output port is registered unconditionally, independent of which inputs are
            // shown.
            AddOutPort("outTransform3D", typeof(Transform3D));
            // Adds a Scalar port named inMij for every set flag; for example i = 2, j = 3 gives
            // inM23.
            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < 4; j++) {
                    if (showInPort[i,j]) {
                        AddInPort("inM" + i + "" + j, typeof(Scalar), false, true);
                    }
                }
            }
            // The matrix is created after the port setup; the loop above touches only ports and
            // flags, so this order does not affect it.
            transform3D = new Transform3D();
        }
        #endregion //Constructors and destructors

        #region Methods
        /// <summary>
        /// Overlays port values onto the stored matrix in row-major order, i from 0 to 3 outer and
        /// j inner, then publishes it; cells without a live input keep whatever the properties,
        /// ReadConfig or an earlier run left there.
        /// </summary>
        public override void Execute() {
            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < 4; j++) {
                    // Hidden ports are never polled, and a shown port whose GetInput gives null
                    // leaves the element at its previous value, which is how a value survives a
                    // disconnection.
                    object tmp = showInPort[i, j] ? GetInput("inM" + i + "" + j) : null;
                    if (tmp != null) {
                        // A non-null input is cast to Scalar, so any other type arriving on the
                        // port throws InvalidCastException.
                        Scalar scalar = (Scalar)tmp;
                        if (transform3D[i, j] != (float)scalar.Value) {
                            transform3D[i, j] = (float)scalar.Value;
                        }
                    }
                }
            }
            
            // Runs even when no port is shown, so the module then emits exactly the matrix set
            // through the M properties.
            SetOutput("outTransform3D", transform3D);
        }

        /// <summary>
        /// Saves both grids under one Properties element: a Transform3D child with the sixteen
        /// floats and a ShowInPort child with the sixteen flags.
        /// </summary>
        public override void WriteConfig(System.Xml.XmlElement config) {
            System.Xml.XmlElement propElem = config.OwnerDocument.CreateElement("Properties");

            // transfor3D
            System.Xml.XmlElement transform3DElem = config.OwnerDocument.CreateElement("Transform3D");
            // The type attribute records transform3D.GetType().FullName; ReadConfig never reads it
            // back.
            transform3DElem.SetAttribute("type", transform3D.GetType().FullName);
            // Rows are joined with "; " and values with a single space; for an identity matrix the
            // text is 1 0 0 0; 0 1 0 0; 0 0 1 0; 0 0 0 1.
            string t3D = "";
            int i, j;
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    // Invariant culture keeps the decimal separator a period whatever the
                    // machine's locale, which ReadConfig relies on when it parses with the same
                    // culture; with a comma separator 0.5 would be written as 0,5.
                    t3D += transform3D[i, j].ToString(CultureInfo.InvariantCulture.NumberFormat);
                    if (j < 3) {
                        t3D += " ";
                    }
                }
                // The separators are skipped after the last row and the last column, so splitting
                // on ';' and then on ' ' yields exactly four pieces each time.
                if (i < 3) {
                    t3D += "; ";
                }
            }
            transform3DElem.InnerText = t3D;
            propElem.AppendChild(transform3DElem);


            // shoInPort
            System.Xml.XmlElement showInPortElem = config.OwnerDocument.CreateElement("ShowInPort");
            // For the flag grid this is the full name of the two-dimensional bool array type.
            showInPortElem.SetAttribute("type", showInPort.GetType().FullName);
            string showInPortStr = "";
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    // bool.ToString gives True or False whatever provider is passed, e.g. False
                    // False True False for a row with only column 2 shown.
                    showInPortStr += showInPort[i, j].ToString(CultureInfo.InvariantCulture.NumberFormat);
                    if (j < 3) {
                        showInPortStr += " ";
                    }
                }
                if (i < 3) {
                    showInPortStr += "; ";
                }
            }
            showInPortElem.InnerText = showInPortStr;
            propElem.AppendChild(showInPortElem);


            config.AppendChild(propElem);
        }

        /// <summary>
        /// Restores the matrix and flags from the layout WriteConfig produces; child names under
        /// Properties other than the two cases fall through the switch, and top-level children
        /// other than Properties are skipped.
        /// </summary>
        public override void ReadConfig(System.Xml.XmlElement config) {
            // Every child node is cast to XmlElement, so a comment or text node among the children
            // throws instead of being skipped.
            foreach (System.Xml.XmlElement el in config.ChildNodes) {
                if (el.Name == "Properties") {
                    foreach (System.Xml.XmlElement propEl in el.ChildNodes) {
                        switch (propEl.Name) {
                            // transform3D
                            case "Transform3D":
                                // The outer Trim removes surrounding whitespace so the text splits
                                // into exactly four rows; one ';' more or fewer throws
                                // FennoniaException.
                                string[] l1 = propEl.InnerText.Trim().Split(';');
                                if (l1.Length != 4) {
                                    throw new FennoniaException(this, "Incorrect number of lines in Transform3D.");
                                }
                                for (int i = 0; i < 4; i++) {
                                    // Each row is trimmed and split on single spaces, so two
                                    // spaces between values produce an empty entry and fail the
                                    // count of four.
                                    string[] l2 = l1[i].Trim().Split(' ');
                                    if (l2.Length != 4) {
                                        throw new FennoniaException(this, "Incorrect number of elements in line " + i + " in Transform3D.");
                                    }
                                    for (int j = 0; j < 4; j++) {
                                        // NumberStyles.Float with invariant culture accepts forms
                                        // such as -1.5 or 2E-3; a malformed value makes
                                        // float.Parse throw after the earlier cells have already
                                        // been overwritten.
                                        transform3D[i, j] = float.Parse(
                                            l2[j].Trim(),
                                            NumberStyles.Float,
                                            CultureInfo.InvariantCulture.NumberFormat);
                                    }
                                }
                                break;
                            // showInPort
                            case "ShowInPort":
                                // Reuses l1 and the same row and element count checks for the flag
                                // text.
                                l1 = propEl.InnerText.Trim().Split(';');
                                if (l1.Length != 4) {
                                    throw new FennoniaException(this, "Incorrect number of lines in Transform3D.");
                                }
                                for (int i = 0; i < 4; i++) {
                                    string[] l2 = l1[i].Trim().Split(' ');
                                    if (l2.Length != 4) {
                                        throw new FennoniaException(this, "Incorrect number of elements in line " + i + " in Transform3D.");
                                    }
                                    for (int j = 0; j < 4; j++) {
                                        // bool.Parse accepts True and False in any letter case,
                                        // with surrounding whitespace trimmed; any other text
                                        // throws FormatException.
                                        showInPort[i, j] = bool.Parse(l2[j].Trim());
                                        // Flags are written straight to the array rather than
                                        // through the show-port properties, and only true cells
                                        // call AddInPort; false cells just set the flag.
                                        if (showInPort[i, j]) {
                                            AddInPort("inM" + i + "" + j, typeof(Scalar), false, true);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the module through base.DeepCopy and then replaces the copy's transform3D with
        /// transform3D.DeepCopy(), leaving every other field as base.DeepCopy set it.
        /// </summary>
        public override Module DeepCopy() {
            Transform3DSource m = (Transform3DSource)base.DeepCopy();
            m.transform3D = (Transform3D)transform3D.DeepCopy();
            return m;
        }
        #endregion //Methods
        #endregion //fennonia
    }
}

/*
 * Pulls one attribute array out of an unstructured grid received on the "UnstrGrid" port and
 * publishes it on the "Attribute" port. When the base module reports that the input data and user
 * settings are unchanged, Execute republishes the array it kept from the previous run. Otherwise
 * it reads either a cell attribute, looked up by cells name and attribute name, or a point
 * attribute looked up by attribute name alone.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

using Vis = Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Processing {
    class SeparateAttribute:Core.Module {
        bool cellAttribute = false;
        string attributeName = "attribute";
        string cellsName = "triangles";
        /// <summary>
        /// Kept between runs so that an unchanged execution can republish it without querying the
        /// grid again.
        /// </summary>
        UniformDataArray result;

        public SeparateAttribute():base() {
            AddInPort("UnstrGrid",typeof(Vis.UnstrGrid));
        	AddOutPort("Attribute",typeof(UniformDataArray));
        }

        public bool CellAttribute{
            get {
                return cellAttribute;
            }
            set {
                cellAttribute = value;
            }
        }

        public string AttributeName{
            get {
                return attributeName;
            }
            set {
                attributeName = value;
            }
        }

        public string CellsName{
            get {
                return cellsName;
            }
            set {
                cellsName = value;
            }
        }

        public override void Execute() {
            if(IsAllDataSame() && IsAllUserSettingsSame()) {
                SetOutput("Attribute",result,true);
                return;
            }

        	Vis.UnstrGrid unstrGrid = (Vis.UnstrGrid)GetInput("UnstrGrid");

	        // CellsName matters only in this branch, because point attributes are looked up by
	        // attribute name alone.
	        if (cellAttribute) {
		        result = unstrGrid.GetCellAttrs(cellsName,attributeName);
	        } else {
		        result = unstrGrid.GetPointAttrs(attributeName);
	        }

            SetOutput("Attribute",result);
        }
    }
}

//****************************************************************************
//* VisUnstrGridTransform.cs
//*
//* Class is used to tranform an input unstructured grid using a transform matrix.
//* The matrix is given as an input.
//****************************************************************************
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// A module that transforms and UnstrGrid or its descendant. Each point is
    /// transformed using given transformation matrix.
    /// </summary>
    [ModuleInfo("Jan Novak", "A module that transforms and UnstrGrid or its descendant. Each point is "+
    "transformed using given transformation matrix.")]
    [PortInfo("Data", "UnstrGrid to be transformed. When link is attached to this port a new output port "+
    "is created with the same type as the input data.")]
    [PortInfo("Transform", "Transform matrix used to transform geometry of the input.")]
    class UnstrGridTransform:Module
    {
        /// <summary>
        /// This caches the last transformed grid. It is reused with the unchanged flag while
        /// neither input changes.
        /// </summary>
        private UnstrGrid output;

        public UnstrGridTransform()
        {
            AddInPort("Data", typeof(UnstrGrid));
            AddInPort("Transform", typeof(Transform3D));
            // These handlers keep the "Output" port in step with the "Data" link. The port exists
            // only while a grid source is connected.
            PortConnecting += new PortConnectingEventHandler(UnstrGridTransform_OnConnectEvent);
            PortDisconnecting += new PortDisconnectingEventHandler(UnstrGridTransform_OnDisconnectEvent);
        }

        /// <summary>
        /// Dropping the "Data" link removes "Output". Any disconnection is allowed.
        /// </summary>
        private void UnstrGridTransform_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {            
            if (portTo.Name == "Data") {
                RemoveOutPort("Output");                
            }
            allowed = true;
        }
                      
        private void UnstrGridTransform_OnConnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {            
            if (portTo.Name == "Data")
            {                
                // The output port takes the connected port's type rather than UnstrGrid. A
                // descendant such as TriangleMesh therefore keeps its exact type downstream.
                AddOutPort("Output", portFrom.PortType);
            }
            allowed = true;
        }

        public override void Execute()
        {
            // Recalculation happens on the first run or when either input differs from the
            // previous run.
            if (!IsAllDataSame() || output == null)
            {
                UnstrGrid mesh = (UnstrGrid)GetInput("Data");
                Transform3D transform = (Transform3D)GetInput("Transform");
                output = mesh.ShallowCopy();                                
                // The copy gets a newly allocated point array of the same element type and count.
                // The loop writes there, not into mesh.Points.
                output.Points = new UniformDataArray(mesh.Points.ElemType, mesh.Points.Count);
                for (int i=0; i<output.Points.Count; i++) {
                    // Every point is cast to Point3D, so the input's points must be of that type.
                    output.Points[i] = transform.Transform((Point3D)mesh.Points[i]);
                }                                        
                // This needs the "Output" port, which exists only after "Data" has been connected.
                SetOutput("Output", output);
            }
            else
            {
                SetOutput("Output", output, true);
            }
        }

    }

}

/*
 * Names the section kinds of a .VisAn file.
 */
using System.Drawing.Design;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization.Processing;
using Jaldefen.Fennonia.Visualization.Renderers;
using Jaldefen.Fennonia.Visualization.Sources;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Enumeration of .VisAn file sections
    /// </summary>
    internal enum VifSection
    {
        /// <summary>
        /// As the first member, none has value zero, so an unassigned VifSection field holds it.
        /// </summary>
        none,
        main,
        resolution,
        position,
        rotation,
        distortion
    }
}

/*
 * Names five comparison kinds, and the Description attribute makes the summary text readable at
 * runtime.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{ 
    /// <summary>
    /// Types of comparing operations
    /// </summary>
    [Description("Types of comparing operations")]
    public enum Sign
    {
        Lower,
        Higher,
        Equal,
        LowerOrEqual,
        HigherOrEqual
    }
}

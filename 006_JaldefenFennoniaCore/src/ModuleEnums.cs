using System;

namespace Jaldefen.Fennonia.Core
{
    /// <summary>
    /// Flag-like powers of two, so categories can be combined bitwise; Generic is 0 and therefore
    /// takes part in no combination.
    /// </summary>
    public enum CategoryData : long
    {
        Generic = 0,
        Mesh = 1,
        Volume = 2,
        String = 4,
        Image = 8,
        MeshAnimated = 16,
        Number = 32,

        /// <summary>
        /// The long base lets this high bit stay positive; as an int it would overflow to a
        /// negative value.
        /// </summary>
        Other = 0x80000000
    }

    /// <summary>
    /// Instances of this type describe the basic functionality of a given module.
    /// </summary>
    public enum CategoryType
    {
        Loader = 1,
        Saver = 2, 
        Generic = 4, 
        Filter = 8, 
        Source = 16, 
        Output = 32, 
        /// <summary>
        /// Sets all low 16 bits, so it overlaps every other category bit.
        /// </summary>
        Other = 0xFFFF
    }

    public enum GroupChangeType 
    { 
        /// <summary>
        /// Zero, so a default-initialized value reads as Unknown.
        /// </summary>
        Unknown = 0, 
        Create = 1, 
        Dispose = 2 
    }

    public enum ModuleCacheState
    {
        /// <summary>
        /// The most common state - input modified or module never executed.
        /// </summary>
        Empty,
        /// <summary>
        /// Setting the module.
        /// Value of new IDataObject remained the same as before. There is no need to call isRunnable(), Execute(), Update().
        /// </summary>
        Valid,
        /// <summary>
        /// Setting the module.
        /// The consequences of new IDataObject value must be recomputed. There is need to check, if module is runnable, execute
        /// and update connections.
        /// </summary>
        Invalid
    }

    public enum ModuleExecutionCondition
    {
        /// <summary>
        /// Module always is executed when input is changed. Input data are always sent to the output.
        /// </summary>
        Always = 0,
        /// <summary>
        /// Module is executed only when:
        /// - module doesn't have any output connection or
        /// - module has output connection, but input data has been modified or settings dialog has been changed.
        /// </summary>
        ChangedInputAndSettings
        
    }

    /// <summary>
    /// Enum of modules' states - <see cref="Module"/>.
    /// </summary>
    public enum ModuleState
    {
        Waiting,
        Running,
        Updating
    }

    /// <summary>
    /// Enum of module's types.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// All not defined modules.
        /// </summary>
        Unknown=0,
        /// <summary>
        /// Class <see cref=" SourceModule">SourceModule</see> has it's type set to Type.Source
        /// </summary>
        Source,
        /// <summary>
        /// Class <see cref=" SinkModule">SinkModule</see> has it's type set to Type.Sink
        /// </summary>
        Sink,
        /// <summary>
        /// Class <see cref=" FilterModule">FilterModule</see> has it's type set to Type.Filter
        /// </summary>
        Filter
    }

    /// <summary>
    /// Unknown is zero, so an unset change type reads as Unknown.
    /// </summary>
    public enum PortChangeType { Unknown = 0, AddPort = 1, RemovePort = 2, TypeChange = 3, PositionChange = 4 }

    /// <summary>
    /// This enumext should correspond with enum <see cref="VisualProgramming.PortPosition"><c>PortPosition</c></see>
    /// </summary>
    public enum PortPosition
    {
        /// <summary>
        /// Undefined position - invalid.
        /// </summary>
        Default = -1,
        /// <summary>
        /// Left oriented (default) port position on control.
        /// </summary>
        Left = 0,
        /// <summary>
        /// Up oriented (input on top center / output on bottom center) port position on control.
        /// </summary>
        Up = 1,
        /// <summary>
        /// Right oriented port position on control.
        /// </summary>
        Right = 2,
        /// <summary>
        /// Down oriented port position on control.
        /// </summary>
        Down = 3
    }

    /// <summary>
    /// This enum represents the state of an input port.
    /// </summary>
    public enum PortState
    {
        /// <summary>
        /// Port doesn't have neither valid data nor data reference.
        /// </summary>
        NotReady,
        /// <summary>
        /// Port have valid data, possibly by reference from output port.
        /// </summary>
        Ready
    }

    // Named delegates for progress info
    public delegate void ProgressInfoDelegate(double stageProgress);
    public delegate void ProgressInfoDelegateD(double stageProgress, string stageDescription);

    public delegate void ProgressInfoDelegateI(double stageProgress, int stage);
    public delegate void ProgressInfoDelegateID(double stageProgress, int stage, string stageDescription);
    public delegate void ProgressInfoDelegateIC(double stageProgress, int stage, int stageCount);
    public delegate void ProgressInfoDelegateICD(double stageProgress, int stage, int stageCount, string stageDescription);
}

/*
 * Module whose Execute writes sample messages through the base Module's output helpers. It uses
 * the dedicated WriteConsole, WriteDebug and WriteLog methods, then Write with an explicit
 * Globals.WriteTarget, then Write with the Globals debug-level values 0, 1 and 2. It reads no
 * input and sets no output.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.Diagnostics;

namespace Examples
{
    class DebugLevelExample : Module
    {
        public override void Execute()
        {
            //Standard Write's
            WriteConsole("Console message", "this message goes to console window");
            WriteDebug("Debug message", "this message goes to debug window");
            WriteLog("Log message", "this message goes to ");     
        
            //Define target
            Write(Globals.WriteTarget.Console, "Console message", "this message goes to console window");
            Write(Globals.WriteTarget.Debug, "Debug message", "this message goes to debug window");
            Write(Globals.WriteTarget.Log, "Log message", "this message goes to ");     

            //Message of DebugLevel = 0
            Write(Globals.DebugLevel0, "Debug level 0 message", "this message goes to " + Globals.DebugLevel0);

            //Message of DebugLevel = 1
            Write(Globals.DebugLevel1, "Debug level 1 message", "this message goes to " + Globals.DebugLevel1);

            //Message of DebugLevel = 2
            Write(Globals.DebugLevel2, "Debug level 2 message", "this message goes to " + Globals.DebugLevel2);
        }
    }
}

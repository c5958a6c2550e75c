/*
 * Bundles one progress report for a module: its overall progress, the current stage number and
 * that stage's progress, a stage description and the stage count. All values are set together in
 * the constructor and cannot change afterwards, since every setter is private.
 */
using System;
namespace Jaldefen.Fennonia.Core
{
    public class ProgressInfoChangedEventArgs : EventArgs
    { 
        public Module Module { get; private set; }

        public double ModuleProgress { get; private set; }

        public int Stage { get; private set; }

        public double StageProgress { get; private set; }

        public string StageDescription { get; private set; }

        public int StageCount { get; private set; }        

        public ProgressInfoChangedEventArgs(Module module, double moduleProgress, int stage, double stageProgress, 
            string stageDescription, int stageCount)
        {
            this.Module = module;
            this.ModuleProgress = moduleProgress;
            this.Stage = stage;
            this.StageProgress = stageProgress;
            this.StageDescription = stageDescription;
            this.StageCount = stageCount;
        }
    }
}

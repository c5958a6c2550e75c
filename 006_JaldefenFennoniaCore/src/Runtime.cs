/*
 * Runs a map of linked modules as a pull-based simulation: each step starts at the sink modules
 * and, before running a module, recursively runs the same-level modules feeding its auto-update
 * inputs, optionally on extra threads. Before any run, MarkModulesLvl assigns map levels by
 * walking upstream from each sink, and CheckLvlMarking rejects links that break the level rules,
 * so only same-level links are pulled. Delay modules let a loop pass through them: they run from
 * data saved in the previous step, or from their Initial input on the first step. After the pull,
 * a second walk from the sinks runs each delay module's Input source and saves its data. The
 * Updated, postUpdated and State flags on each module carry a step's progress and are reset by
 * level before each pass, while CancelExecute uses the shared aborting flag and the running-module
 * and thread sets to stop work.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace Jaldefen.Fennonia.Core {
    public class Runtime {
	
        /// <summary>
        /// Set by CancelExecute and cleared only by the Execute methods; every recursive walk
        /// checks it and returns early, so after a cancel it stays set until the next Execute.
        /// </summary>
        private bool aborting;
        /// <summary>
        /// Worker threads started for parallel pulls; each removes itself when done, and
        /// CancelExecute aborts whatever is left.
        /// </summary>
        private List<Thread> runningThreads = new List<Thread>();
        /// <summary>
        /// Used as a set of the modules currently inside DoModuleExecution: keys are modules,
        /// values are always null.
        /// </summary>
        private Hashtable runningModules = new Hashtable();
        private ModuleMap map;
        private int step;
        public event EventHandler StepChanged;
        /// <summary>
        /// Number of steps to run; -1 makes Execute loop until CancelExecute sets it to 0.
        /// </summary>
        private int numRuns;
        private bool autoExperimentIncrement = true;
        public bool DisplayModuleRunningTime;
        /// <summary>
        /// When true, ExecuteModuleRecursively pulls several inputs of a module at once on separate
        /// threads.
        /// </summary>
        private bool performParallelUpdates;

        public int Step {
            get { return step; }
            // Each set raises StepChanged, so the counted loop in Execute reports once at the
            // reset to 0 and once per finished step.
            set {
                step = value;
                OnStepChanged(EventArgs.Empty);
            }
        }
        public virtual void OnStepChanged(EventArgs e) {
            if (StepChanged != null)
                StepChanged(this, e);
        }
        public bool PerformParallelUpdates {
            get { return performParallelUpdates; }
            set { performParallelUpdates = value; }
        }

        public bool AutoExperimentIncrement {
            get { return autoExperimentIncrement; }
            set { autoExperimentIncrement = value; }
        }

        /// <summary>
        /// The list is locked because worker threads remove themselves while CancelExecute may be
        /// iterating it.
        /// </summary>
        public void AddRunningThread(Thread t) {
            lock (runningThreads)
                runningThreads.Add(t);
        }

        public void RemoveRunningThread(Thread t) {
            lock (runningThreads)
                runningThreads.Remove(t);
        }


        /// <summary>
        /// Setting numRuns to 0 ends both loops in Execute, and aborting makes the recursive walks
        /// return. With abortImmediately, running modules are put back to Waiting and left not
        /// updated, so a later run executes them again; without it they only get AbortExecute and
        /// finish through DoModuleExecution.
        /// </summary>
        public void CancelExecute(bool abortImmediately) {
            numRuns = 0;
            aborting = true;
            lock (runningModules) {
                foreach (Module m in runningModules.Keys) {
                    m.AbortExecute(abortImmediately);
                    if (abortImmediately) {
                        m.State = ModuleState.Waiting;
                        m.Updated = false;
                    }
                }
                if (abortImmediately) {
                    runningModules.Clear();
                }
            }
            lock (runningThreads) {
                foreach (Thread t in runningThreads) {
                    // Every tracked worker thread is aborted, whether or not its module was in
                    // runningModules.
                    t.Abort();
                }
                runningThreads.Clear();
            }
        }
	
        /// <summary>
        /// A numRuns of -1 runs until cancelled; any other value runs that many steps, e.g. 3 runs
        /// with Step 0, 1 and 2 and leaves Step at 3. Levels are marked and checked before
        /// SimulationStart, so a map that breaks the level rules throws before any module executes.
        /// </summary>
        public void Execute(int numRuns) {
            if (map == null) throw new FennoniaException(this, "Map of modules is not set to runtime.");
            lock (runningModules) runningModules.Clear();
            lock (runningThreads) runningThreads.Clear();

            aborting = false;

            // PrevData is cleared first so each delay module takes its first value from its
            // Initial input.
            ResetDelayModules();
            // Marking starts every level at 1 and only lowers it, so level 1 covers every level it
            // assigns and this resets all modules.
            ResetModules(1);
            MarkModulesLvl();
            CheckLvlMarking();
            Map.InvokeSimulationStart();
		  
            this.numRuns = numRuns;
            if (numRuns == -1) {
                // aborting isn't tested here; only CancelExecute setting numRuns to 0 ends this
                // loop.
                while (this.numRuns == -1) {
                    ExecuteTerminalModules();
                    Map.SetOutPortsNextStep();
                }
            }
            else {
                Step = 0;			
                while (Step < this.numRuns && !aborting) {
                    // A new experiment is opened for each step before the modules run.
                    if (autoExperimentIncrement)
                        Globals.experimentLog.NewExperiment();
                    ExecuteTerminalModules();
                    Map.SetOutPortsNextStep();
                    Step++;
                }
            }
            Map.InvokeSimulationEnd();
            // An experiment still running after the loop, including after a cancel, is stopped
            // here.
            if (Globals.experimentLog.CurrentExperiment!=null && Globals.experimentLog.CurrentExperiment.Running)
                Globals.experimentLog.CurrentExperiment.Stop();
        }
	
        /// <summary>
        /// Runs one module and the same-level modules feeding it, once, between SimulationStart and
        /// SimulationEnd; unlike the stepped run, it doesn't process delay modules afterwards or
        /// touch the experiment log.
        /// </summary>
        public void Execute(Module module) {
            if (map == null) throw new FennoniaException(this, "Map of modules is not set to runtime.");
            lock (runningModules) runningModules.Clear();
            aborting = false;

            ResetDelayModules();
            ResetModules(1);
            MarkModulesLvl();
            CheckLvlMarking();
            // Marking leaves Updated set on every module it visited, as its visited flag, so it
            // must be cleared here or those modules would be skipped as already updated.
            SetModulesUnupdated(1);
            Map.InvokeSimulationStart();
            ExecuteModuleRecursively(module);
            Map.InvokeSimulationEnd();
        }
	
        /// <summary>
        /// Re-runs only the part of the map at or below the level of the port's source. For
        /// example, a source at level -1 clears modules at -1 and lower and leaves level 0 modules
        /// as they are, then pulls the source and refreshes the delay modules upstream of it.
        /// </summary>
        public void UpdateInput(InPort inPort) {
            SetModulesUnupdated(inPort.Link.Owner.MapLvl);
            ExecuteModuleRecursively(inPort.Link.Owner);
            SetModulesUnPostUpdated(inPort.Link.Owner.MapLvl);
            ProcessDelayModulesRecursively(inPort.Link.Owner);
        }
	
        /// <summary>
        /// One simulation step: first every sink is pulled, so each reachable module runs once;
        /// then a second walk upstream from the sinks, with postUpdated as the visited flag, stores
        /// data for delay modules. The second pass must follow the first so that delay inputs hold
        /// this step's values.
        /// </summary>
        private void ExecuteTerminalModules() {
            SetModulesUnupdated(1);
            foreach (Module m in Map.Modules) {
                if (aborting) return;
                if (m.Type == ModuleType.Sink)
                    ExecuteModuleRecursively(m);
            }
            if (aborting) return;
            SetModulesUnPostUpdated(1);
            foreach (Module m in Map.Modules) {
                if (aborting) return;
                if (m.Type == ModuleType.Sink)
                    ProcessDelayModulesRecursively(m);
            }
        }
	
        /// <summary>
        /// postUpdated keeps a module from being visited twice in one pass. A delay module doesn't
        /// pull its Input when it executes, so the Input source is run here, and a DeepCopy of the
        /// link data becomes PrevData, which also stops the delay module from reading Initial on
        /// later steps.
        /// </summary>
        private void ProcessDelayModulesRecursively(Module module) {
            if (aborting) return;
            if (module.postUpdated) return;
            if (module.isDealyModule) {
                InPort inPort = module.GetInPort("Input");
                ExecuteModuleRecursively(inPort.Link.Owner);
                ((DelayModule)module).PrevData = inPort.Link.Data.DeepCopy();
            }
            if (aborting) return;
            module.postUpdated = true;
            foreach (InPort inPort in module.InPorts) {
                if (aborting) return;
                if (inPort.Link != null)
                    ProcessDelayModulesRecursively(inPort.Link.Owner);
            }
        }
	
        /// <summary>
        /// Updated and State are tested and set under the module's lock, so two threads reaching
        /// the same module can't both run it. A module found Updating is skipped, which on a single
        /// thread means a cycle. Groups are never executed.
        /// </summary>
        private void ExecuteModuleRecursively(Module module) {
            if (aborting) return;
            if (module.isGroup) return;
            lock (module) {
                if (module.Updated)	return;
                if (module.State != ModuleState.Waiting) return;
                module.State = ModuleState.Updating;
            }
            // A delay module doesn't pull its Input before running; it runs from PrevData, or on
            // the first step after pulling its Initial source, which is what lets a loop pass
            // through it.
            bool isDelay = module.isDealyModule;
            if (isDelay) {
                InPort initialInPort = module.GetInPort("Initial");
                InPort dataInPort = module.GetInPort("Input");
                if (((DelayModule)module).PrevData == null) {
                    if (initialInPort.Link == null) {
                        throw new FennoniaException(this, "Port Initial in module " + module.Name + " is not connected.");
                    }

                    ExecuteModuleRecursively(initialInPort.Link.Owner);
                    // A source that is still not updated after its call, unless the run is
                    // cancelled, was skipped because it was already in the Updating state, which
                    // means the chain is a cycle with no delay module in it.
                    if (!aborting && !initialInPort.Link.Owner.Updated) {
                        throw new FennoniaException(this, "Unsuccessful update of initial branch of " + module.Name + ". Possible unsuported cycle. Consider different use of DelayModules.");
                    }
                }
                DoModuleExecution(module);
                // Input must be connected because ProcessDelayModulesRecursively pulls its source
                // later; the check comes after the module has executed.
                if (dataInPort.Link == null) {
                    throw new FennoniaException(this, "Port Input in module " + module.Name + " is not connected.");
                }
            }
            else {
                if (performParallelUpdates) {
                    // The first pass counts the inputs to pull, so the event array has a slot for
                    // each one; the second pass starts the work.
                    int numUpdated = 0;
                    foreach (InPort inPort in module.InPorts) {
                        if (inPort.AutoUpdate) {
                            if (inPort.Link == null) {
                                if (inPort.Required) {
                                    throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is not connected.");
                                }
                            }
                            else {
                                if (inPort.Link.EvokeUpdate && module.MapLvl == inPort.Link.Owner.MapLvl) {
                                    numUpdated += 1;
                                }
                            }
                        }
                    }
                    int portNum = 0;
                    if (numUpdated > 0) {
                        AutoResetEvent[] evs = new AutoResetEvent[numUpdated];
                        foreach (InPort inPort in module.InPorts) {
                            if (inPort.AutoUpdate) {
                                if (inPort.Link == null) {
                                    if (inPort.Required) {
                                        throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is not connected.");
                                    }
                                }
                                else {
                                    if (inPort.Link.EvokeUpdate && module.MapLvl == inPort.Link.Owner.MapLvl) {
                                        // A source already being updated by another thread is not
                                        // started again; a wait task sets this event when that
                                        // source returns to Waiting.
                                        if (inPort.Link.Owner.State == ModuleState.Updating || inPort.Link.Owner.State == ModuleState.Running) {
                                            evs[portNum] = new AutoResetEvent(false);
                                            evs[portNum].Reset();
                                            UpdateWaitTask wt = new UpdateWaitTask(evs[portNum], inPort.Link.Owner);
                                            // The state is read again after subscribing, since the
                                            // other thread may have returned to Waiting in between
                                            // and the event would otherwise never be set.
                                            if (inPort.Link.Owner.State == ModuleState.Waiting)
                                                evs[portNum].Set();
                                            portNum += 1;
                                        }
                                        // The last pulled input runs on this thread and the others
                                        // get their own threads or wait tasks, so every event that
                                        // was created is waited on below.
                                        else if (portNum == numUpdated - 1) {
                                            ExecuteModuleRecursively(inPort.Link.Owner);
                                        }
                                        else {
                                            evs[portNum] = new AutoResetEvent(false);
                                            evs[portNum].Reset();
                                            UpdateTask ut = new UpdateTask(inPort.Link.Owner, evs[portNum], this);
                                            Thread t = new Thread(new ThreadStart(ut.UpdatePort));
                                            AddRunningThread(t);
                                            t.Start();
                                            portNum += 1;
                                        }
                                    }
                                }
                            }
                        }
                        // Entries left null, as for the input run on this thread, are not waited
                        // on.
                        for (int i = 0; i < numUpdated; i++) {
                            if (evs[i] != null)
                                evs[i].WaitOne();
                        }
                    }
                }
                else {
                    // Sequential pull: each same-level source runs before this module, one after
                    // another on this thread.
                    foreach (InPort inPort in module.InPorts) {
                        if (inPort.AutoUpdate) {
                            if (inPort.Link == null) {
                                if (inPort.Required) {
                                    throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is not connected.");
                                }
                            }
                            else {
                                if (inPort.Link.EvokeUpdate && module.MapLvl == inPort.Link.Owner.MapLvl) {
                                    ExecuteModuleRecursively(inPort.Link.Owner);
                                    if (!aborting && !inPort.Link.Owner.Updated) {
                                        throw new FennoniaException(this, "Unsuccessful update of module " + inPort.Link.Owner.Name + " from module " + module.Name + ". Possible unsuported cycle. Consider use of DelayModule.");
                                    }
                                }
                            }
                        }
                    }
                }
                // The module itself runs only after all of its pulled inputs have finished.
                DoModuleExecution(module);
            }
        }
	
        /// <summary>
        /// Runs one input's upstream part on a worker thread and signals the waiting parent; the
        /// thread removes itself from the running list when done.
        /// </summary>
        private class UpdateTask {
            private AutoResetEvent done;
            private Module module;
            private Runtime runtime;

            public UpdateTask(Module module, AutoResetEvent done, Runtime runtime) {
                this.done = done;
                this.module = module;
                this.runtime = runtime;
            }
            public void UpdatePort() {
                runtime.ExecuteModuleRecursively(module);
                done.Set();
                runtime.RemoveRunningThread(Thread.CurrentThread);
            }
        }
        /// <summary>
        /// Turns a module's return to Waiting into a set event, then unsubscribes so the handler
        /// acts only once.
        /// </summary>
        private class UpdateWaitTask {
            private AutoResetEvent done;
            private Module.StateChangedEventHandler callback;
            private Module module;
            public UpdateWaitTask(AutoResetEvent done, Module module) {
                this.done = done;
                this.callback = new Module.StateChangedEventHandler(CallbackMethod);
                this.module = module;
                module.StateChanged += callback;
            }
            private void CallbackMethod(Object source, ModuleState state) {
                if (state == ModuleState.Waiting) {
                    done.Set();
                    module.StateChanged -= callback;
                }
            }
        }
	
        /// <summary>
        /// Entries in runningModules are made under its lock, so CancelExecute sees a consistent
        /// set of running modules; state changes are made outside it, since their handlers may wait
        /// for a thread that waits for the lock. A module that runs while aborting is left not
        /// updated, so the next run executes it again.
        /// </summary>
        private void DoModuleExecution(Module module) {
            DateTime startTime = DateTime.Now;
            lock (runningModules) {
                runningModules.Add(module, null);
            }
            module.State = ModuleState.Running;
            module.CheckAllUserSettings();
            // CheckExecutionNeed can skip Execute; the module is still marked updated unless
            // aborting, but input data is saved only when Execute ran.
            if (!aborting && module.CheckExecutionNeed()) {
                module.Execute();
                foreach (InPort inPort in module.InPorts)
                    inPort.SaveLastExecutionData();
            }
            lock (runningModules) {
                if (aborting)
                    module.Updated = false;
                else
                    module.Updated = true;
                if (runningModules.ContainsKey(module))
                    runningModules.Remove(module);
            }
            module.State = ModuleState.Waiting;
            DateTime endTime = DateTime.Now;
            // The measured time includes the settings check and bookkeeping, not only Execute.
            if (DisplayModuleRunningTime == true) {
                Console.WriteLine("Running time of mofule " + module.Name + " : " + (endTime - startTime));
                module.Write(Globals.WriteTarget.Log, "Running time", endTime - startTime);
            }
        }
	
        /// <summary>
        /// Resets flags and state of every module at or below lvl; marked levels are 1 or lower, so
        /// 1 means all modules.
        /// </summary>
        private void ResetModules(int lvl) {
            foreach (Module module in Map.Modules) {
                if (module.MapLvl <= lvl) {
                    module.Updated = false;
                    module.postUpdated = false;
                    module.State = ModuleState.Waiting;
                }
            }
        }
	
        private void ResetDelayModules() {
            foreach (Module module in Map.Modules) {
                if (module.isDealyModule) {
                    ((DelayModule)module).PrevData = null;
                }
            }
        }
        /// <summary>
        /// lvl selects that level and every lower one, e.g. -1 covers -1, -2 and so on but not 0.
        /// </summary>
        private void SetModulesUnupdated(int lvl) {
            foreach (Module module in Map.Modules) {
                if (module.MapLvl <= lvl) {
                    module.Updated = false;
                }
            }
        }	
        private void SetModulesUnPostUpdated(int lvl) {
            foreach (Module module in Map.Modules) {
                if (module.MapLvl <= lvl) {
                    module.postUpdated = false;
                }
            }
        }


        /// <summary>
        /// Each sink gets its own upstream walk from level 0 with Updated cleared first, so a
        /// module reached from several sinks is visited once per sink and keeps the lowest level
        /// found.
        /// </summary>
        public void MarkModulesLvl() {
            ResetModulesLvl();
            foreach (Module m in Map.Modules) {
                if (m.Type == ModuleType.Sink) {
                    SetModulesUnupdated(1);
                    Map.ResetHlp(int.MinValue);
                    MarkModulesUpDown(m, 0, 0);
                }
            }
        }
	
        private void ResetModulesLvl() {
            foreach (Module m in Map.Modules)
                m.mapLvl = 1;
        }
	
        /// <summary>
        /// Walks upstream, giving sources reached through Non-AutoUpdate ports one level lower.
        /// Example: a sink at 0 reads A through an AutoUpdate EvokeUpdate port, so A gets 0; A
        /// reads B through a Non-AutoUpdate port, so B gets -1 and A won't pull B during a step.
        /// Links without EvokeUpdate, and delay modules, lower the weight instead, which is stored
        /// in hlp; a visit whose weight is below a module's hlp stops there.
        /// </summary>
        private void MarkModulesUpDown(Module module, int lvl, int weight) {
            // A level below -10 ends the marking with an exception.
            if (lvl < -10) {
                throw new FennoniaException(this, "Podezrele nizka uroven site. Ukoncuji znackovani v modulu " + module.Name + ".");
            }
            if (module.Updated) return;
            if (module.hlp > weight) return;
            // Updated serves as this pass's visited flag and is set before the level test, so a
            // module reached with a higher level is still not walked again in this pass.
            module.Updated = true;
            // A lower level set by an earlier sink's pass is kept.
            if (lvl > module.MapLvl) return;
            module.mapLvl = lvl;
            module.hlp = weight;

            if (module.isDealyModule)
                weight--;
            foreach (InPort inPort in module.InPorts) {
                if (inPort.Link == null) {
                    if (inPort.Required) {
                        throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is not connected.");
                    }
                }
                else {
                    Module parent = inPort.Link.Owner;
                    if (inPort.Link.EvokeUpdate) {
                        if (inPort.AutoUpdate)
                            MarkModulesUpDown(parent, lvl, weight);
                        else
                            MarkModulesUpDown(parent, lvl - 1, weight);
                    }
                    else {
                        if (inPort.AutoUpdate)
                            MarkModulesUpDown(parent, lvl, weight - 1);
                        else
                            MarkModulesUpDown(parent, lvl - 1, weight - 1);
                    }
                }
            }
        }
	
        /// <summary>
        /// Enforces the level rules. Every non-sink must feed at least one EvokeUpdate link, since
        /// otherwise nothing pulls it. An EvokeUpdate input from a higher level is allowed only
        /// into a delay module, and an input from a lower level must use a Non-AutoUpdate port.
        /// </summary>
        private void CheckLvlMarking() {
            foreach (Module module in Map.Modules) {
                if (module is ModuleGroup)
                    return;
                if (module.Type != ModuleType.Sink) {
                    int numConnected = 0;
                    foreach (OutPort outPort in module.OutPorts) {
                        if (outPort.EvokeUpdate)
                            numConnected += outPort.LinkList.Count;
                    }
                    if (numConnected == 0)
                        throw new FennoniaException(this, "Module " + module.Name + " has no connection on any of its output ports. You must connect at least one of its EvokeUpdate ports in order to update the module.");
                }
                foreach (InPort inPort in module.InPorts) {
                    if (inPort.Link == null) {
                        if (inPort.Required) {
                            throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is not connected.");
                        }
                    }
                    else {
                        Module parent = inPort.Link.Owner;
                        if (module.MapLvl != parent.MapLvl) {
                            if (module.MapLvl < parent.MapLvl) {
                                if (!module.isDealyModule && inPort.Link.EvokeUpdate) {
                                    throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is connected to higher map level. Use DelayModule.");
                                }
                            }
                            else if (module.MapLvl > parent.MapLvl) {
                                if (inPort.AutoUpdate) {
                                    throw new FennoniaException(this, "Port " + inPort.Name + " in module " + module.Name + " is connected to lover map level. It is possible via one Non-AutoUpdate port only.");
                                }
                            }
                        }
                    }
                }
            }
        }
	
        /// <summary>
        /// Prints each module's name with its map level.
        /// </summary>
        private void PrintModulesLvl() {
            foreach (Module m in Map.Modules)
                Console.WriteLine(m.Name + " \t (" + m.MapLvl + ")");
        }
	
        public ModuleMap Map {
            get { return map; }
            // Setting the map also points its Runtime back to this instance.
            set {
                map = value;
                map.Runtime = this;
            }
        }
    }
}

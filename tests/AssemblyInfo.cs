// The parts under test share process-wide singletons, logs, pipes and the control unit's UDP ports, so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

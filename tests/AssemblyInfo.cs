// The parts share process-wide state (the log, the registry, the display), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

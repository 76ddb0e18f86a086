// The job tests drive the app's threads and timers in real time; the other collections (the phone started as a
// process among them) would compete with them for the machine, so the collections run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

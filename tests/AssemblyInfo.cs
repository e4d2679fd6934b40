using Xunit;

// The tests share MainForm's static state (settings, markers, clients) and the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

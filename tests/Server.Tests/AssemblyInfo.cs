// The program keeps some state in statics (the console, the deployment file's folder), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

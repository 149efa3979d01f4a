// The device stand-ins link serial ports in the test folder: the test classes run one after another
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

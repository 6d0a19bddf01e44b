// The services keep the display language in a static and read environment variables (local app
// data, PATH, the feedback URL), which several tests change, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

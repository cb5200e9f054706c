using Xunit;

// JaTimeZone (the cabinet's time zone) and the fake provider's result are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Progress stage, by its index in the run's progress tree, that the node optimization of the
/// volume mesh reports to (the optimization stage of ConstraintRecoveryMesh).
/// </summary>
internal enum MetricSource
{
	Volume = 4
}

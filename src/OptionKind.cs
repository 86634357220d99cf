/// <summary>
/// Progress stage, by its index in the run's progress tree, that the boundary recovery and
/// boundary quality passes report to (the recovery stage of ConstraintRecoveryMesh).
/// </summary>
internal enum OptionKind
{
	Quality = 2
}

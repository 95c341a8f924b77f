/// <summary>
/// NETSETUP_JOIN_STATUS, the join state that NetGetJoinInformation reports.
/// </summary>
public enum JoinStatus
{
	Unknown = 0,
	UnJoined = 1,
	Workgroup = 2,
	Domain = 3
}

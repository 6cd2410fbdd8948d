namespace SASetupAspNet
{
/// <summary>
/// The order indexes the parallel arrays of SetupAspNet, so Common stays first.
/// </summary>
internal enum Feature
{
	Common,
	Membership,
	RoleManager,
	Profile,
	Personalization,
	HealthMonitoring
}
}

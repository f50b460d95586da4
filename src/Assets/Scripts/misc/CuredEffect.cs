/// <summary>
/// Four effect kinds, stored as their default int values 0 to 3.
/// </summary>
public enum CuredEffect {
	FadeOut,
	Explode,
	Animation,
	SimplyDestroy
}

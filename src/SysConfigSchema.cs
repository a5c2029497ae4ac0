/// <summary>
/// Persisted as sysconfig.json. Balance zone bounds are fractions of the half frame in -1..1.
/// </summary>
[System.Serializable]
public class SysConfigSchema
{
    public float balanceZoneL = -0.25f;
    public float balanceZoneR = 0.25f;
    public float balanceZoneT = 0.25f;
    public float balanceZoneB = -0.25f;
    public float frameZoneModifier = 1f;
}

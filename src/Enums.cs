// The order of View and StatRange is the index into the scene's switch arrays.
public enum View
{
    SnapMan,
    ExerMan,
    ExerRun,
    ExerBal,
    DietMan,
    Setting,
}

public enum StatRange
{
    Daily,
    Weekly,
    Monthly,
}

public enum DisplayUnit
{
    Kg,
    Lbs,
}

public enum TimeUpdateType
{
    Elapsed,
    Remain,
    Fixed,
}

public enum CountUpdateType
{
    Count,
    Weight,
    CountAndWeight,
}

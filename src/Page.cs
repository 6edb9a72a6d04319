/// <summary>
/// Which page Scene assigns to each AutoregulationAnomaly panel: one or two.
/// </summary>
public enum Page
{
    one,
    two
}

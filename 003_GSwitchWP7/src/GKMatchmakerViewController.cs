/// <summary>
/// Declares two empty classes, the second deriving from the first.
/// </summary>
public class GKMatchmakerViewController
{
}

public class GKMatchmakerVC : GKMatchmakerViewController
{
}

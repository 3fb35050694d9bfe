/// <summary>
/// Two kinds of grid cell: Normal and Obstacle.
/// </summary>
public enum GridType
{
    Normal,
    Obstacle
}

/// <summary>
/// The row an item occupies; OnSpawn sets meshes only for UP and DOWN.
/// </summary>
public enum RotateItemPosType
{
    DOWN,
    UP,
    MOVING
}

public enum RotateItemTween
{
    Up,
    Down,
}

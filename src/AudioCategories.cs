/// <summary>
/// Integer ids for four audio categories, numbered zero through three.
/// </summary>
public static class AudioCategories
{
    public const int Ball = 0;
    public const int Dog = 1;
    public const int Hit = 2;
    public const int Game = 3;
}

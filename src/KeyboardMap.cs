/// <summary>
/// Integer key slots left, right, forward, back and switch, numbered zero to four.
/// </summary>
public static class KeyboardMap
{
    public const int Left = 0;
    public const int Right = 1;
    public const int Forward = 2;
    public const int Back = 3;
    public const int Switch = 4;
}

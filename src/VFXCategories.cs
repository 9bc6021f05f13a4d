/// <summary>
/// Integer ids for visual-effect categories, with the hit effect as zero.
/// </summary>
public static class VFXCategories
{
    public const int HitVFX = 0;
}

namespace LanvoTia.Models;

/// <summary>
/// How safe a tweak is to switch on. The presets pick tweaks by it, and the list shows it.
/// </summary>
public enum Rating
{
    Recommended,
    Limited,
    NotRecommended,
}

using System.ComponentModel;

namespace LanvoTia.Models;

/// <summary>
/// One entry of the category list. Category is null for "All settings".
/// </summary>
public sealed class NavItem : INotifyPropertyChanged
{
    private string _countText = "";

    public NavItem(string title, string glyph, string? category)
    {
        Title = title;
        Glyph = glyph;
        Category = category;
    }

    public string Title { get; }
    public string Glyph { get; }
    public string? Category { get; }

    public string CountText
    {
        get => _countText;
        set
        {
            _countText = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CountText)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

using System.Windows;

namespace LanvoTia.Views;

/// <summary>
/// The summary shown after a bulk change: a heading, a body that scrolls when long, and OK.
/// </summary>
public partial class ResultDialog : Window
{
    public ResultDialog(string heading, string body)
    {
        InitializeComponent();
        HeadingText.Text = heading;
        BodyText.Text = body;
    }
}

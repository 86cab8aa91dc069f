using System.ComponentModel;
using System.Linq;
using LanvoTia.Services;

namespace LanvoTia.Models;

/// <summary>
/// One privacy setting, switched on or off as a whole through its ops.
/// </summary>
public sealed class Tweak : INotifyPropertyChanged
{
    private readonly Op[] _ops;

    public Tweak(string category, string title, string description, Rating rating, Op[] ops)
    {
        Category = category;
        Title = title;
        Description = description;
        Rating = rating;
        _ops = ops;
    }

    /// <summary>The key that snapshots store. Every title in the catalogue is unique.</summary>
    public string Id => Title;
    public string Category { get; }
    public string Title { get; }
    public string Description { get; }
    public Rating Rating { get; }

    /// <summary>Every op is in its On state: the value equals On, or the task is disabled.</summary>
    public bool IsOn { get; private set; }

    /// <summary>False when a MustExist key or a scheduled task isn't on this system.</summary>
    public bool IsApplicable { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Reads IsOn and IsApplicable again from the system.</summary>
    public void Refresh()
    {
        IsApplicable = _ops.All(op => op.Type == OpType.ScheduledTask
            ? SystemAccess.IsTaskEnabled(op.KeyPath) != null
            : !op.MustExist || SystemAccess.KeyExists(op));
        IsOn = _ops.All(op => op.Type == OpType.ScheduledTask
            ? SystemAccess.IsTaskEnabled(op.KeyPath) == false
            : Equals(SystemAccess.GetValue(op), op.On));
    }

    /// <summary>
    /// Writes every op's On state, or its Default (removing the value where none is recorded), and
    /// disables or enables its tasks. A failure throws, and the ops before it stay changed.
    /// </summary>
    public void SetState(bool on)
    {
        foreach (var op in _ops)
        {
            if (op.Type == OpType.ScheduledTask) SystemAccess.SetTaskEnabled(op.KeyPath, !on);
            else if (on) SystemAccess.SetValue(op, op.On);
            else if (op.Default != null) SystemAccess.SetValue(op, op.Default);
            else SystemAccess.DeleteValue(op);
        }
        IsOn = on;
    }

    /// <summary>Raises PropertyChanged for IsOn. The window calls it on the UI thread.</summary>
    public void NotifyIsOn() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOn)));
}

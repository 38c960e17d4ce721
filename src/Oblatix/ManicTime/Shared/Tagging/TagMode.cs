namespace Oblatix.ManicTime.Shared.Tagging;

public enum TagMode
{
    /// <summary>The imported tags stand beside the target's own.</summary>
    Concurrent
}

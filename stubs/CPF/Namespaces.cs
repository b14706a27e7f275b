// Stand-in for CPF (served by no registry): parts of CPF that the client imports; styling,
// shapes, animation and charts draw nothing here.
namespace CPF.Charts
{
    /// <summary>A chart control; nothing is plotted.</summary>
    public class Chart : CPF.Controls.Control
    {
    }
}

namespace CPF.Linux
{
    /// <summary>The client only imports this namespace (the Linux platform); there is no display to open.</summary>
    internal class LinuxPlatform
    {
    }
}

namespace CPF.Behaviors
{
    /// <summary>The client only imports this namespace (behaviours attached to elements).</summary>
    internal class Behavior
    {
    }
}

namespace CPF.Data
{
    /// <summary>The client only imports this namespace.</summary>
    internal class DataNamespace
    {
    }
}

namespace CPF.Reactive
{
    /// <summary>The client only imports this namespace.</summary>
    internal class ReactiveNamespace
    {
    }
}

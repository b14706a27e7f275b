// Stand-in for CPF (served by no registry): parts of CPF that the client imports; styling,
// shapes, animation and charts draw nothing here.
namespace CPF.Charts
{
    /// <summary>A chart control; nothing is plotted.</summary>
    public class Chart : CPF.Controls.Control
    {
    }
}

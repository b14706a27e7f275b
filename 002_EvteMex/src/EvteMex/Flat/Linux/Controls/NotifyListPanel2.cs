using CPF.Controls;

namespace EvteMex.Flat.Linux.Controls
{
    /// <summary>
    /// A notice list panel of the main window (friend and group lists); the window keeps one for
    /// each but nothing in it is called yet.
    /// </summary>
    internal class NotifyListPanel2 : Control
    {
    }
}

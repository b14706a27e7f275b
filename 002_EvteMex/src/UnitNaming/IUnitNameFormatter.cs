using TalkBase;

namespace UnitNaming
{
    /// <summary>
    /// Turns a unit's last message into the text that the recent-chat list shows for it.
    /// </summary>
    internal interface IUnitNameFormatter
    {
        string FormatUnitName(IUnit item);
    }
}

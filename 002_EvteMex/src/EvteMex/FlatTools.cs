namespace EvteMex
{
    /// <summary>
    /// The flat look's settings: the skin folder under "Flat/" that style files are read from.
    /// </summary>
    internal static class FlatTools
    {
        public static readonly string Skin = "Linux";
    }
}

namespace ItemPicking
{
    /// <summary>
    /// Where the picker's style files are read from: the flat skin's folder.
    /// </summary>
    internal static class Config
    {
        public static readonly string UICodeFolder = "Flat/" + EvteMex.FlatTools.Skin + "/";
    }
}

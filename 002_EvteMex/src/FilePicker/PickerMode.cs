namespace FilePicker;

/// <summary>
/// What the file picker window is opened for.
/// </summary>
internal enum PickerMode
{
    OpenFile,

    SaveFile,

    SelectFolder
}

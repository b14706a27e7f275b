namespace Foundation
{
    /// <summary>
    /// The registry that keeps the client's open windows, as the main window holds it.
    /// </summary>
    internal interface IWindowManager
    {
        void CloseAllWindows();

        CPF.Controls.Window GetWindowByKey(string id);

        System.Collections.Generic.List<CPF.Controls.Window> GetAllWindows();

        CPF.Controls.Window GetWindowByTitle(string id);

        void ActivateWindow(string id);
    }
}

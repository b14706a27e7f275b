/*
 * Starts the program through ProgramHost and gets back its login window. On the UI callback,
 * checks that the window is visible and still open, and that each named control has the expected
 * type. The host is then stopped.
 */
using CPF;
using CPF.Controls;
using Xunit;

namespace EvteMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_ShowsTheLoginWindowWithItsBoxesAndButtonAndTurnsTheLoop()
        {
            Login.LoginWindow window = ProgramHost.Start();
            try
            {
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(Visibility.Visible, window.Visibility);
                    Assert.False(window.IsClosed);
                    // The global:: prefix picks the top-level Controls namespace, not CPF.Controls
                    // imported above.
                    Assert.IsType<global::Controls.PlaceholderTextBox>(window.FindPresenterByName<UIElement>("txb_ID"));
                    Assert.IsType<global::Controls.PlaceholderTextBox>(window.FindPresenterByName<UIElement>("txb_PWD"));
                    Assert.IsType<CheckBox>(window.FindPresenterByName<UIElement>("cb_SavePWD"));
                    Assert.IsType<CheckBox>(window.FindPresenterByName<UIElement>("cb_AutoLogin"));
                    Assert.IsType<Button>(window.FindPresenterByName<UIElement>("btn_Login"));
                });
            }
            finally
            {
                // Sits in finally, so the host is stopped even when an assertion throws.
                ProgramHost.Stop();
            }
        }
    }
}

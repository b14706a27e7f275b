// Stand-in for the NetCoreAudio package (served by no registry): plays a sound file by handing it
// to the `aplay` program where it is installed, and does nothing where it is not.
using System.Diagnostics;
using System.Threading.Tasks;

namespace NetCoreAudio
{
    public class Player
    {
        /// <summary>Plays the file; the task ends when the playing does.</summary>
        public Task Play(string fileName)
        {
            try
            {
                Process p = Process.Start(new ProcessStartInfo("aplay") { ArgumentList = { "-q", fileName }, UseShellExecute = false });
                return p.WaitForExitAsync();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return Task.CompletedTask;
            }
        }
    }
}

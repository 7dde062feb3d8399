/*
 * Defines console types; constructing the local one sets the shared boolPC preference false.
 */
namespace MooXna.MooPlatforms
{
    public abstract class ConsoleType
    {
    }

    public class LocalConsoleType : ConsoleType
    {
        public LocalConsoleType()
        {
            MooBaseConsolePrefs.boolPC = false;
        }
    }
}

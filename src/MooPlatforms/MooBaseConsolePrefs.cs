/*
 * Provides the platform hooks that every console build overrides, each with a neutral default: no
 * music, no vibration, no guide overlays, an empty gamertag, gold status assumed, the full
 * viewport as the title-safe area, and input never locked. It also holds non-virtual helpers for
 * the controller assignment kept in the static MooSettings.MooProfiles array. These helpers read
 * only the first four profiles. addControllerOption and removeControllerOption also reset
 * Main.elapsedKeystrokeMS. InitializeBeforeMenu stores the Main instance for subclasses.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

namespace MooXna.MooPlatforms
{
    public abstract class MooBaseConsolePrefs
    {
        public Main application;
        /// <summary>
        /// These static flags are shared by every prefs instance. The MooConsolePrefs constructor
        /// sets boolTrueXNA, and boolPC is read there for the title-safe area and the sign-in
        /// checks.
        /// </summary>
        public static bool boolTrueXNA = false;
        public static bool boolPC = false;
        public virtual bool isGold()
        {
            return true;
        }
        public virtual void setMusicVolume(double tempMusic)
        {
        }
        public virtual string getGamertag(MooSettings.ControllerOptions tempOption)
        {
            return "";
        }
        public virtual void vibrate(MooSettings.ControllerOptions controllerIndex, float left, float right)
        { 
        }
        public virtual void InitializeBeforeMenu(Main theApp)
        {
            this.application = theApp;
        }
        public virtual void popFriends(PlayerIndex controllerID)
        {
        }
        public virtual void popMarketplace(PlayerIndex controllerID)
        {
        }
        /// <summary>
        /// The default has no margin: the rectangle starts at the origin and covers the whole
        /// viewport, for example 1280x720 gives (0,0,1280,720).
        /// </summary>
        public virtual Rectangle getTitleSafe(SpriteBatch graphicsSpriteBatch)
        {
            return new Rectangle(0, 0, graphicsSpriteBatch.GraphicsDevice.Viewport.Width, graphicsSpriteBatch.GraphicsDevice.Viewport.Height);
        }
        public virtual void UpdateGuide()
        {
        }
        public virtual void playSong(int whichsong, float volume)
        {
        }
        public virtual bool InputLockedBySystem()
        {
            return false;
        }
        public virtual void LoadContent()
        {
        }
        /// <summary>
        /// Returns true when any of profiles 0 to 3 already holds the option. For example, if
        /// profile 2 holds Gamepad3, passing Gamepad3 returns true.
        /// </summary>
        public bool controllerOptionTaken(MooSettings.ControllerOptions thisOption)
        {
            if (MooSettings.MooProfiles[0].MooControlIndex == thisOption || MooSettings.MooProfiles[1].MooControlIndex == thisOption || MooSettings.MooProfiles[2].MooControlIndex == thisOption || MooSettings.MooProfiles[3].MooControlIndex == thisOption)
            {
                return true;
            }

            return false;
        }
        public void addControllerOption(MooSettings.ControllerOptions thisOption)
        {
            // All three keyboard modes and Gamepad1 share profile 0, so each one replaces
            // whichever of them was set before. GamepadN goes to profile N-1. Any other value,
            // such as None, assigns nothing but still resets the timer below.
            switch (thisOption)
            {
                case (MooSettings.ControllerOptions.FullKeyboard):
                    MooSettings.MooProfiles[0].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.LeftKeyboard):
                    MooSettings.MooProfiles[0].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.RightKeyboard):
                    MooSettings.MooProfiles[0].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.Gamepad1):
                    MooSettings.MooProfiles[0].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.Gamepad2):
                    MooSettings.MooProfiles[1].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.Gamepad3):
                    MooSettings.MooProfiles[2].MooControlIndex = thisOption;
                    break;
                case (MooSettings.ControllerOptions.Gamepad4):
                    MooSettings.MooProfiles[3].MooControlIndex = thisOption;
                    break;
            }
            // Sets the shared keystroke timer to -50, while removal sets it to 0.
            Main.elapsedKeystrokeMS = -50;

        }
        public void removeControllerOption(MooSettings.ControllerOptions thisOption)
        {
            // Clears every profile that holds the option, so if the same option appears twice,
            // both are cleared.
            for (int i = 0; i < 4; i++)
            {
                if (MooSettings.MooProfiles[i].MooControlIndex == thisOption)
                {
                    MooSettings.MooProfiles[i].MooControlIndex = MooSettings.ControllerOptions.None;
                }
            }
            Main.elapsedKeystrokeMS = 0;
        }
        /// <summary>
        /// Counts the profiles holding any option other than None, so the result lies between 0 and
        /// 4.
        /// </summary>
        public int numControllers()
        {
            int controllerCount = 0;
            for (int i = 0; i < 4; i++)
            {
                if (MooSettings.MooProfiles[i].MooControlIndex != MooSettings.ControllerOptions.None)
                {
                    controllerCount += 1;
                }

            }
            return controllerCount;
        }
        public virtual void popStorage()
        {

        }
        public virtual void updateShadowConsolePrefs()
        {

        }
    }
}

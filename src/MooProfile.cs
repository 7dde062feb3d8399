/*
 * Holds one local player's menu choices and controller binding, and turns gamepad and keyboard
 * state into menu-navigation signals. Each Menu method compares the current pad state (gPad) with
 * the previous one (gPadPrev) and the keyboard state Main keeps, and fires on a fresh press or
 * again while held once Main.elapsedKeystrokeMS passes 250. Arrow keys and Enter count only when
 * MooControlIndex is FullKeyboard. Nothing in this class updates gPad or gPadPrev, so the results
 * depend on the caller refreshing both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using MooXna;

namespace MooXna
{
    public class MooProfile
    {
        //drop down menu selections

        public MooSettings.PlayerModels playerModel;
        public int playerPerk;
        public MooSettings.ControllerOptions MooControlIndex;
        public PlayerIndex playerIndex;

        /// <summary>
        /// Current and previous pad snapshots; a press counts as new when it shows in gPad but not
        /// in gPadPrev.
        /// </summary>
        public MooGamePad.MooGamePadState gPad = new MooGamePad.MooGamePadState();
        public MooGamePad.MooGamePadState gPadPrev = new MooGamePad.MooGamePadState();

        /// <summary>
        /// Stays -1 until assigned, and while no dictionary entry has this key, player returns
        /// null.
        /// </summary>
        public int localPlayerID = -1;


        /// <summary>
        /// The id is cast straight to PlayerModels without a range check, so its number picks the
        /// model.
        /// </summary>
        public MooProfile(int id, PlayerIndex pi)
        {
            this.playerIndex = pi;
            this.playerModel = (MooSettings.PlayerModels)id;
        }


        #region methods
        /// <summary>
        /// Resolves the profile's player by localPlayerID; the cast throws if the stored entry is
        /// not a LocalPlayer.
        /// </summary>
        public LocalPlayer player
        {
            get
            {
                if (MooGame.playerDictionary.ContainsKey(this.localPlayerID))
                    return (LocalPlayer)MooGame.playerDictionary[this.localPlayerID];

                return null;
            }
        }

        public bool MenuUp()
        {
            // The negated Y test fires when the raw stick Y is below -0.5: Y = -0.8 gives 0.8 >
            // 0.5. A held input repeats only after more than 250 ms, otherwise it needs the
            // previous frame outside the threshold.
            if (
                (-gPad.ThumbSticks.Left.Y > 0.5 &&
                        (Main.elapsedKeystrokeMS > 250 || -gPadPrev.ThumbSticks.Left.Y <= 0.5))
                        ||
                (gPad.IsButtonDown(gPad.DPad.Up) &&
                        (Main.elapsedKeystrokeMS > 250 || !gPadPrev.IsButtonDown(gPadPrev.DPad.Up)))
                        ||
                (Main.currentKeyboardState.IsKeyDown(Keys.Up) &&
                        (Main.elapsedKeystrokeMS > 250 ||
                        !Main.previousKeyboardState.IsKeyDown(Keys.Up)) &&
                        MooControlIndex == MooSettings.ControllerOptions.FullKeyboard))
            {
                return true;
            }

            return false;
        }

        public bool MenuDown()
        {
            // Mirror of MenuUp: the negated test fires when the raw stick Y is above 0.5, e.g. Y =
            // 0.7 gives -0.7 < -0.5.
            if (
                (-gPad.ThumbSticks.Left.Y < -0.5 &&
                        (Main.elapsedKeystrokeMS > 250 || -gPadPrev.ThumbSticks.Left.Y >= -0.5))
                        ||
                (gPad.IsButtonDown(gPad.DPad.Down) &&
                        (Main.elapsedKeystrokeMS > 250 || !gPadPrev.IsButtonDown(gPadPrev.DPad.Down)))
                        ||
                (Main.currentKeyboardState.IsKeyDown(Keys.Down) &&
                        (Main.elapsedKeystrokeMS > 250 ||
                        !Main.previousKeyboardState.IsKeyDown(Keys.Down)) &&
                        MooControlIndex == MooSettings.ControllerOptions.FullKeyboard))
            {
                return true;
            }

            return false;
        }

        public bool MenuLeft()
        {
            // Horizontal navigation uses a 0.25 stick threshold, looser than the 0.5 used
            // vertically, with the same 250 ms hold-repeat rule.
            if (
                (gPad.ThumbSticks.Left.X < -0.25 &&
                        (Main.elapsedKeystrokeMS > 250 || !(gPadPrev.ThumbSticks.Left.X < -0.25)))
                        ||
                (gPad.IsButtonDown(gPad.DPad.Left) &&
                        (Main.elapsedKeystrokeMS > 250 || !gPadPrev.IsButtonDown(gPadPrev.DPad.Left)))
                        ||
                (Main.currentKeyboardState.IsKeyDown(Keys.Left) &&
                        (Main.elapsedKeystrokeMS > 250 ||
                        !Main.previousKeyboardState.IsKeyDown(Keys.Left)) &&
                        MooControlIndex == MooSettings.ControllerOptions.FullKeyboard))
            {
                return true;
            }

            return false;
        }

        public bool MenuRight()
        {
            if (
                (gPad.ThumbSticks.Left.X > 0.25 &&
                        (Main.elapsedKeystrokeMS > 250 || !(gPadPrev.ThumbSticks.Left.X > 0.25)))
                        ||
                (gPad.IsButtonDown(gPad.DPad.Right) &&
                        (Main.elapsedKeystrokeMS > 250 || !gPadPrev.IsButtonDown(gPadPrev.DPad.Right)))
                        ||
                (Main.currentKeyboardState.IsKeyDown(Keys.Right) &&
                        (Main.elapsedKeystrokeMS > 250 ||
                        !Main.previousKeyboardState.IsKeyDown(Keys.Right)) &&
                        MooControlIndex == MooSettings.ControllerOptions.FullKeyboard))
            {
                return true;
            }

            return false;
        }

        public bool MenuSelect()
        {
            // Select never repeats while held: A or Enter must be up in the previous state. It
            // also requires elapsedKeystrokeMS above zero.
            if (Main.elapsedKeystrokeMS > 0)
            {
                if (
                    ((gPad.IsButtonDown(gPad.Buttons.A)) &&
                        (!gPadPrev.IsButtonDown(gPadPrev.Buttons.A)))
                     ||
                    (Main.currentKeyboardState.IsKeyDown(Keys.Enter) &&
                        (!Main.previousKeyboardState.IsKeyDown(Keys.Enter) &&
                        MooControlIndex == MooSettings.ControllerOptions.FullKeyboard))
                    )
                {
                    return true;
                }
            }

            return false;
        }

        public bool MenuX()
        {
            // Only the pad's X button counts here; no keyboard key maps to this action.
            if (
                (Main.elapsedKeystrokeMS > 0) &&
                (gPad.IsButtonDown(gPad.Buttons.X)) &&
                (!gPadPrev.IsButtonDown(gPadPrev.Buttons.X))
                )
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}

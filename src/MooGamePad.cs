/*
 * Converts XNA gamepad input into a custom state struct and runs the menu-time logic that lets
 * players join and leave with a pad or the keyboard. GetState copies one pad's GamePadState into a
 * MooGamePadState, with thumbstick Y flipped and R1/L1 forced to Released. getGamepadState picks
 * the pad from a controller option, and getKeyboardState returns the shared keyboard state for
 * keyboard options. detectControllers is polled on pressStart and gameMenu screens. It uses
 * Main.elapsedKeystrokeMS as a debounce timer and, when storage is not yet connected, stores the
 * requesting controller in the two static fields before calling popStorage instead of joining.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace MooXna
{
    public static class MooGamePad
    {
        /// <summary>
        /// Set together just before popStorage is called, for a pad (its index and option) or the
        /// keyboard (PlayerIndex.One with FullKeyboard); nothing in this class reads them back.
        /// </summary>
        public static PlayerIndex requestedController;
        public static MooSettings.ControllerOptions requestedControllerType;
	
        /// <summary>
        /// Builds a fresh struct on each call, so earlier reads are not kept; callers that need a
        /// previous frame must hold their own copy.
        /// </summary>
        public static MooGamePadState GetState(PlayerIndex player)
        {
            MooGamePadState tempstate = new MooGamePadState();
            GamePadState temppadstate = new GamePadState();
            temppadstate = GamePad.GetState(player);
            tempstate.playerIndex = player;
            tempstate.Buttons.A = temppadstate.Buttons.A;
            tempstate.Buttons.B = temppadstate.Buttons.B;
            tempstate.Buttons.X = temppadstate.Buttons.X;
            tempstate.Buttons.Y = temppadstate.Buttons.Y;
            tempstate.Buttons.LeftShoulder = temppadstate.Buttons.LeftShoulder;
            tempstate.Buttons.RightShoulder = temppadstate.Buttons.RightShoulder;
            // No pad input feeds R1 or L1; the shoulder buttons go to LeftShoulder and
            // RightShoulder, so these two fields are always Released from this method.
            tempstate.Buttons.R1 = ButtonState.Released;
            tempstate.Buttons.L1 = ButtonState.Released;
            tempstate.leftTrigger = temppadstate.Triggers.Left;
            tempstate.rightTrigger = temppadstate.Triggers.Right;
            // The pad's Back button is exposed as Select, which detectControllers treats as a
            // leave request.
            tempstate.Buttons.Select = temppadstate.Buttons.Back;
            tempstate.Buttons.Start = temppadstate.Buttons.Start;
            tempstate.Buttons.R3 = temppadstate.Buttons.RightStick;
            tempstate.Buttons.L3 = temppadstate.Buttons.LeftStick;
            tempstate.DPad.Down = temppadstate.DPad.Down;
            tempstate.DPad.Up = temppadstate.DPad.Up;
            tempstate.DPad.Left = temppadstate.DPad.Left;
            tempstate.DPad.Right = temppadstate.DPad.Right;
            tempstate.ThumbSticks.Left = temppadstate.ThumbSticks.Left;
            // Y is negated on both sticks, so pushing a stick fully up reads -1 here instead of
            // XNA's +1; copyState does not negate again.
            tempstate.ThumbSticks.Left.Y = -1 * tempstate.ThumbSticks.Left.Y;
            tempstate.ThumbSticks.Right = temppadstate.ThumbSticks.Right;
            tempstate.ThumbSticks.Right.Y = -1 * temppadstate.ThumbSticks.Right.Y;
            // Polling a pad outside inGame also stops its vibration, so rumble left running by
            // gameplay is cut once menus read input.
            if (Main.currentGameState != Main.MooGameState.inGame) GamePad.SetVibration(player, 0, 0);
            return tempstate;
        }

        /// <summary>
        /// Handles sign-outs and joins for each of the four pads, then keyboard join or
        /// pad/keyboard leave; several branches return early so one frame does at most one keyboard
        /// action.
        /// </summary>
        public static void detectControllers()
        {
            GamePadState gamepadstate;
            // Advanced once per pad index that passes the state and timer checks, so index 0 pairs
            // with Gamepad1, index 1 with the next option, and so on; this relies on the options
            // after Gamepad1 following pad order.
            MooSettings.ControllerOptions tempController = MooSettings.ControllerOptions.Gamepad1;
            int tempindex,tempint;
            bool boolPlayerPresent;
            for (tempindex = 0; tempindex < 4; tempindex++)
            {
                gamepadstate = GamePad.GetState((PlayerIndex)tempindex);
                // A slot with no signed-in gamer whose profile still holds a controller option
                // counts as a sign-out; clearing the option stops the error from being raised
                // again on the next poll.
                if (SignedInGamer.SignedInGamers[(PlayerIndex)tempindex]==null && MooSettings.MooProfiles[tempindex].MooControlIndex!=MooSettings.ControllerOptions.None)
                {
                    Main.MooMenu.popError(String.Format("Player {0} signed out of their session.", (PlayerIndex)tempindex),false,false);
                    Main.boolPauseMenu = false;
                    MooSettings.MooProfiles[tempindex].MooControlIndex = MooSettings.ControllerOptions.None;
                    // With no controllers left the game returns to the press-start screen,
                    // otherwise to the game menu, and any running game thread is stopped.
                    if (Main.MooConsoleSettings.numControllers() == 0)
                    {
                        Main.currentGameState = Main.MooGameState.pressStart;
                    }
                    else
                    {
                        Main.currentGameState = Main.MooGameState.gameMenu;
                    }
                    if (Main.theGame != null)
                    {
                        Main.theGame.killThread("Intentional");
                    }
                }

                // Joining is only considered on these two screens, and the state may just have
                // been changed by the sign-out branch above.
                if (Main.currentGameState == Main.MooGameState.pressStart || Main.currentGameState==Main.MooGameState.gameMenu)
                {
                    // Debounce: input is ignored until 250 ms have passed, and the resets to 0 or
                    // -50 below restart this wait.
                    if (Main.elapsedKeystrokeMS >= 250)
                    {
                        // While an error is shown, only a pad with no profile assigned can dismiss
                        // it with A, and only once strictly more than 250 ms have passed.
                        if (Main.MooMenu.keyboardWaitingState == Main.MooMenu.KeyboardWaitingStates.error)
                        {
                            if (MooSettings.MooProfiles[tempindex].MooControlIndex==MooSettings.ControllerOptions.None && Main.elapsedKeystrokeMS > 250)
                            {
                                if (gamepadstate.Buttons.A == ButtonState.Pressed)
                                {
                                    Main.MooMenu.clearError();
                                }
                            }
                        }
                        else
                        {
                            // A pad joins only if it is connected and its controller option is not
                            // already held by another player.
                            if (gamepadstate.IsConnected && !Main.MooConsoleSettings.controllerOptionTaken(tempController))
                            {
                                if (gamepadstate.IsButtonDown(Buttons.Start) || gamepadstate.IsButtonDown(Buttons.A))
                                {
                                    Main.elapsedKeystrokeMS = 0;
                                    if (!Guide.IsVisible)
                                    {
                                        // Without storage the join is deferred: the requesting pad
                                        // is recorded and the storage prompt is opened instead.
                                        if (!Main.MooConsoleSettings.boolStorageConnected)
                                        {
                                            Main.elapsedKeystrokeMS = 0;
                                            requestedController = (PlayerIndex)tempindex;
                                            requestedControllerType = tempController;
                                            Main.MooConsoleSettings.popStorage();
                                        }
                                        else
                                        {
                                            boolPlayerPresent = false;
                                            // On PC any signed-in gamer lets the join go ahead;
                                            // elsewhere a gamer must be signed in on this exact
                                            // pad index.
                                            foreach (SignedInGamer tempuser in SignedInGamer.SignedInGamers)
                                            {
                                                if ((int)tempuser.PlayerIndex == tempindex || MooPlatforms.MooBaseConsolePrefs.boolPC)
                                                {
                                                    boolPlayerPresent = true;
                                                }
                                            }
                                            if (!boolPlayerPresent)
                                            {
                                                Main.elapsedKeystrokeMS = 0;
                                                if (!Guide.IsVisible)
                                                {
                                                    // Opens the sign-in guide with four panes and
                                                    // without requiring online profiles; a failure is
                                                    // only recorded in Program.debugMessage.
                                                    try { Guide.ShowSignIn(4, false); }
                                                    catch (Exception e)
                                                    {
                                                        Program.debugMessage = "Error showing friend invites " + e.ToString();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Setting -50 makes the next input wait 300 ms
                                                // instead of 250, which keeps the same press from
                                                // also acting as a menu selection.
                                                Main.elapsedKeystrokeMS = -50;
                                                // On consoles the first pad to join becomes
                                                // MainController.
                                                if (Main.MooConsoleSettings.numControllers() == 0 && !MooPlatforms.MooBaseConsolePrefs.boolPC) MooSettings.MainController = (PlayerIndex)tempindex;
                                                Main.MooConsoleSettings.addControllerOption(tempController);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        tempController = (MooSettings.ControllerOptions)((int)tempController + 1);
                    }
                }
            }
            MooGamePadState tempstate;
            // Keyboard join is checked only when no controller of any kind is assigned; once
            // something has joined, this section handles leaving instead.
            if (Main.currentGameState == Main.MooGameState.pressStart || Main.currentGameState == Main.MooGameState.gameMenu)
            {
                if (Main.elapsedKeystrokeMS >= 250)
                {
                    if (Main.MooConsoleSettings.numControllers() == 0)
                    {
                        if (Main.MooMenu.keyboardWaitingState == Main.MooMenu.KeyboardWaitingStates.error)
                        {
                            // Enter clears an error only while profile 0 has no controller,
                            // matching the rule the pads follow with A.
                            if (MooSettings.MooProfiles[0].MooControlIndex == MooSettings.ControllerOptions.None && Main.elapsedKeystrokeMS > 250)
                            {
                                if (Main.currentKeyboardState.IsKeyDown(Keys.Enter))
                                {
                                    Main.MooMenu.clearError();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (Main.currentKeyboardState.IsKeyDown(Keys.Enter))
                            {
                                if (!Main.MooConsoleSettings.boolStorageConnected)
                                {
                                    Main.elapsedKeystrokeMS = 0;
                                    // The keyboard always joins as player one using the
                                    // FullKeyboard option.
                                    requestedController = PlayerIndex.One;
                                    requestedControllerType = MooSettings.ControllerOptions.FullKeyboard;
                                    Main.MooConsoleSettings.popStorage();
                                    return;
                                }
                                else
                                {
                                    if(!Guide.IsVisible)
                                    {
                                        boolPlayerPresent = false;
                                        foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer tempuser in Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedInGamers)
                                        {
                                            // Unlike the pad path, there is no PC exception here:
                                            // a gamer must be signed in as PlayerIndex.One.
                                            if (tempuser.PlayerIndex == PlayerIndex.One)
                                            {
                                                boolPlayerPresent = true;
                                            }
                                        }
                                        if (!boolPlayerPresent)
                                        {
                                            Main.elapsedKeystrokeMS = 0;
                                            if (!Guide.IsVisible)
                                            {
                                                try { Guide.ShowSignIn(4, false); }
                                                catch (Exception e)
                                                {
                                                    Program.debugMessage = "Error showing friend invites " + e.ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Main.elapsedKeystrokeMS = -50;
                                            Main.MooConsoleSettings.addControllerOption(MooSettings.ControllerOptions.FullKeyboard);
                                            return;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else  // if there is already a controller available.
                    {
                        // Leaving is only possible on the login menu, or on the main menu when
                        // boolTrueXNA is set.
                        if (Main.currentGameState == Main.MooGameState.gameMenu)
                        {
                            if (Main.MooMenu.whichmenu == "login" || (Main.MooMenu.whichmenu == "main" && MooPlatforms.MooBaseConsolePrefs.boolTrueXNA))
                            {
                                if (Main.elapsedKeystrokeMS > 250)
                                {
                                    foreach (MooProfile profile in MooSettings.MooProfiles)
                                    {
                                        if (profile.MooControlIndex != MooSettings.ControllerOptions.None)
                                        {
                                            // Uses the profile's stored gPad rather than a fresh
                                            // poll, so a leave reacts to whatever state was last
                                            // saved on that profile.
                                            tempstate = profile.gPad;
                                            if (Main.MooMenu.keyboardWaitingState == Main.MooMenu.KeyboardWaitingStates.none)
                                            {
                                                // Escape removes only keyboard-based profiles, and
                                                // every one of them in the same pass; Select or B on
                                                // the stored pad state removes any profile.
                                                if (((Main.currentKeyboardState.IsKeyDown(Keys.Escape) && (profile.MooControlIndex==MooSettings.ControllerOptions.FullKeyboard || profile.MooControlIndex==MooSettings.ControllerOptions.LeftKeyboard || profile.MooControlIndex==MooSettings.ControllerOptions.RightKeyboard))) || tempstate.Buttons.Select == ButtonState.Pressed || tempstate.Buttons.B == ButtonState.Pressed)
                                                {
                                                    Main.MooConsoleSettings.removeControllerOption(profile.MooControlIndex);
                                                }
                                            }
                                        }
                                    }
                                }
                                // After the last controller is removed, the game goes back to the
                                // press-start screen.
                                if (Main.MooConsoleSettings.numControllers()==0)
                                {
                                    Main.currentGameState = Main.MooGameState.pressStart;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All three keyboard options return the same full keyboard state; any other option gets an
        /// empty KeyboardState with no keys down.
        /// </summary>
        public static KeyboardState getKeyboardState(MooSettings.ControllerOptions tempSetting)
        {
            switch (tempSetting)
            {
                case MooSettings.ControllerOptions.FullKeyboard:
                    return Main.currentKeyboardState;
                case MooSettings.ControllerOptions.LeftKeyboard:
                    return Main.currentKeyboardState;
                case MooSettings.ControllerOptions.RightKeyboard:
                    return Main.currentKeyboardState;
                default:
                    return new KeyboardState();
            }
        }

        /// <summary>
        /// Only Gamepad1 to Gamepad4 read a real pad; any other option gets a default struct with
        /// every button Released, zero sticks and triggers, and playerIndex One.
        /// </summary>
        public static MooGamePadState getGamepadState(MooSettings.ControllerOptions tempSetting)
        {
            if (tempSetting == MooSettings.ControllerOptions.Gamepad1)
            {
                return MooGamePad.GetState(PlayerIndex.One);
            }
            else if (tempSetting == MooSettings.ControllerOptions.Gamepad2)
            {
                return GetState(PlayerIndex.Two);
            }
            else if (tempSetting == MooSettings.ControllerOptions.Gamepad3)
            {
                return GetState(PlayerIndex.Three);
            }
            else if (tempSetting == MooSettings.ControllerOptions.Gamepad4)
            {
                return GetState(PlayerIndex.Four);
            }
            else
            {
                return new MooGamePadState();
            }
        }

        /// <summary>
        /// Plain value type: assignments and arguments copy it, so changing a copy does not change
        /// the profile or caller that supplied it.
        /// </summary>
        public struct MooGamePadState
        {
            public MooButtons Buttons;
            public MooGamePadDPad DPad;
            public MooGamePadThumbSticks ThumbSticks;
            public float leftTrigger, rightTrigger;
            public PlayerIndex playerIndex;

            /// <summary>
            /// Takes a ButtonState rather than a button id and ignores the instance, so callers
            /// pass a field such as Buttons.A; it returns true only for Pressed.
            /// </summary>
            public bool IsButtonDown(ButtonState tempstate)
            {
                if (tempstate == ButtonState.Pressed) return true;
                return false;
            }

            /// <summary>
            /// Overwrites this instance field by field from the argument; called on a copy of a
            /// struct, only that copy changes.
            /// </summary>
            public void copyState(MooGamePadState tempstate)
            {
                playerIndex = tempstate.playerIndex;
                Buttons.A = tempstate.Buttons.A;
                Buttons.B = tempstate.Buttons.B;
                Buttons.X = tempstate.Buttons.X;
                Buttons.Y = tempstate.Buttons.Y;
                Buttons.LeftShoulder = tempstate.Buttons.LeftShoulder;
                Buttons.RightShoulder = tempstate.Buttons.RightShoulder;
                Buttons.R1 = tempstate.Buttons.R1;
                Buttons.L1 = tempstate.Buttons.L1;
                leftTrigger = tempstate.leftTrigger;
                rightTrigger = tempstate.rightTrigger;
                Buttons.Select = tempstate.Buttons.Select;
                Buttons.Start = tempstate.Buttons.Start;
                Buttons.R3 = tempstate.Buttons.R3;
                Buttons.L3 = tempstate.Buttons.L3;
                DPad.Down = tempstate.DPad.Down;
                DPad.Up = tempstate.DPad.Up;
                DPad.Left = tempstate.DPad.Left;
                DPad.Right = tempstate.DPad.Right;
                ThumbSticks.Left = tempstate.ThumbSticks.Left;
                ThumbSticks.Right = tempstate.ThumbSticks.Right;
            }
        }

        /// <summary>
        /// Twelve button states; R1 and L1 are kept separate from the shoulder buttons and stay
        /// Released when filled by GetState.
        /// </summary>
        public struct MooButtons
        {
            public ButtonState A,B,X,Y,LeftShoulder,RightShoulder,R1,L1,Select,Start,R3,L3;
        }

        /// <summary>
        /// D-pad directions, each read straight from the pad with no remapping.
        /// </summary>
        public struct MooGamePadDPad
        {
            public ButtonState Left, Right, Up, Down;
        }

        /// <summary>
        /// Stick positions whose Y axis GetState has already negated relative to XNA.
        /// </summary>
        public struct MooGamePadThumbSticks
        {
            public Vector2 Left, Right;
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MooXna
{
    /// <summary>
    /// Short-lived visual or audio effect kept in one static list; every list access locks the list
    /// itself.
    /// </summary>
    class MooEffect
    {
        public enum Types
        {
            LargeExplosion,
            MediumExplosion,
            text,
            sound,
            hugeText,
            Blood,
            SmokeSmall,
            PlayerCorpse,
            GoryExplosion,
            GoryExplosionSkull,
            GoryExplosionBone,
            GoryExplosionRibs,
            Fire,
            PlayerBurntCorpse,
            textSmall,
            NonHit,
            Pop
        }


        static List<MooEffect> effectList = new List<MooEffect>();

        /// <summary>
        /// Remaining lifetime in seconds; an effect is removed once this reaches zero, so zero at
        /// construction means it is dropped on the next update.
        /// </summary>
        double remainingDuration = 0;
        Types type;
        Color color;
        Sprite sprite;
        string message;

        double scale = 1; // Used by Special Effects

        bool boolFloat = false;
        /// <summary>
        /// Set once the skull has started carrying a dead local player, so losing that state
        /// afterwards releases the link.
        /// </summary>
        bool boolInvokedYet = false; // Skull effect is invoked once being rendered in a dead player.
        bool boolGravity = false;
        bool boolRotate = false;
        bool boolFixedGroundAngle = false;
        float fixedGroundAngle = 0;

        /// <summary>
        /// -1 means no player is tied to this effect.
        /// </summary>
        int playerPositionID = -1;

        // Texture used to render.
        Texture2D texture = Main.texturePixel;

        // Name of the sound to play on launch.
        string sound = "";
        float rotaterate = 1.0f;
        float floatrate = 100f;



        /// <summary>
        /// Sets type-specific texture, size, lifetime and sound, builds the sprite centred on (x,
        /// y), then picks the animation and velocity.
        /// </summary>
        public MooEffect(int x, int y, MooEffect.Types effectType, string tempMessage, Color tempColor, float vx, float vy, int tempid)
        {
            int sizeX = 0;
            int sizeY = 0;
            int imageX = 0;
            int imageY = 0;

            double hitboxWidthPercent = 1;
            double hitboxHeightPercent = 1;
            double hitboxOffsetXPercent = 0;
            double hitboxOffsetYPercent = 0;


            type = effectType;
            color = tempColor;
            message = tempMessage;

            // OK, right here we will do rendering time modifiers for effect size, etc.
            switch (type)
            {
                case MooEffect.Types.LargeExplosion:
                    texture = Main.textureSFXExplosion;
                    int tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    sound = "big explosion";
                    break;
                // Corpses need the player's model texture and colour; a missing player or any
                // error gives a zero-lifetime effect that the next update removes.
                case MooEffect.Types.PlayerCorpse:
                case MooEffect.Types.PlayerBurntCorpse:
                    playerPositionID = tempid;
                    try
                    {
                        if (MooGame.playerDictionary.ContainsKey(playerPositionID))
                        {
                            texture = Main.texturePlayer[(int)MooGame.playerDictionary[playerPositionID].playerModel];
                            boolGravity = true;
                            boolRotate = true;
                            boolFixedGroundAngle = false;
                            rotaterate = 0.5f;
                            // Minus a quarter turn; used only when boolFixedGroundAngle is set,
                            // which corpses leave off.
                            fixedGroundAngle = -(float)(Math.PI / 2.0);

                            sizeX = 64;
                            sizeY = 128;
                            // The source frame is twice the drawn size, so a 128x256 frame draws
                            // at 64x128.
                            imageX = 128;
                            imageY = 256;
                            remainingDuration = 60;
                            if (type == Types.PlayerBurntCorpse)
                            {
                                this.color = Color.Black;
                            }
                            else
                            {
                                this.color = MooGame.playerDictionary[playerPositionID].color;
                            }

                            // Hitbox covers the middle 75% of width and a 30% band starting 35%
                            // down, i.e. a 48x38 box on a 64x128 corpse.
                            hitboxOffsetXPercent = 0.125;
                            hitboxWidthPercent = 0.75;

                            hitboxOffsetYPercent = 0.35;
                            hitboxHeightPercent = 0.3;
                        }
                        else
                        {
                            playerPositionID = -1;
                            remainingDuration = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        playerPositionID = -1;
                        remainingDuration = 0; // Drop if there's a bug.
                        Program.debugMessage = string.Format("Error drawing burnt corpse: {0}", e.ToString());
                    }
                    break;
                // Zero lifetime: the main effect only plays the splat and launches four pieces,
                // then is removed on the next update.
                case MooEffect.Types.GoryExplosion:
                    texture = Main.textureProjectiles;
                    int tempSize3 = 64;
                    imageX = tempSize3;
                    imageY = tempSize3;

                    sizeX = tempSize3;
                    sizeY = tempSize3;
                    remainingDuration = 0;
                    sound = "Splat";

                    // These adds go through the same list lock already held here; lock in C# is
                    // re-entrant on one thread, so this does not deadlock.
                    AddUnsynchronized(x, y, MooEffect.Types.GoryExplosionSkull, message, Color.White, vx, vy, tempid);
                    AddUnsynchronized(x, y, MooEffect.Types.GoryExplosionRibs, message, Color.White, vx, vy, tempid);
                    AddUnsynchronized(x, y, MooEffect.Types.GoryExplosionBone, message, Color.White, vx, vy, tempid);
                    AddUnsynchronized(x, y, MooEffect.Types.GoryExplosionBone, message, Color.White, vx, vy, tempid);

                    break;
                case MooEffect.Types.GoryExplosionSkull:
                case MooEffect.Types.GoryExplosionBone:
                case MooEffect.Types.GoryExplosionRibs:
                    texture = Main.textureProjectiles;
                    // Reuses the variable declared in the LargeExplosion case; switch sections
                    // share one scope.
                    tempSize1 = 64;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    // Scale shrinks the drawn rectangle: 64 * 0.75 = 48 pixels, centred on the
                    // origin.
                    scale = 0.75;
                    remainingDuration = 60;
                    boolGravity = true;
                    boolRotate = true;
                    break;
                case MooEffect.Types.MediumExplosion:
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    sound = "medium explosion";
                    break;
                case MooEffect.Types.Pop:
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    sound = "CarEject";
                    break;
                case MooEffect.Types.Blood:
                    boolGravity = true;
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    break;
                case MooEffect.Types.NonHit:
                    boolGravity = false;
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    break;
                case MooEffect.Types.SmokeSmall:
                    boolFloat = true;
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.5;
                    break;
                case MooEffect.Types.Fire:
                    boolFloat = true;
                    floatrate = 300;
                    texture = Main.textureSFXExplosion;
                    tempSize1 = 256;

                    imageX = tempSize1;
                    imageY = tempSize1;

                    sizeX = tempSize1;
                    sizeY = tempSize1;

                    remainingDuration = 0.25;
                    break;
                // A one-pixel placeholder that exists only to carry its sound; Update removes
                // sound effects on their first pass.
                case MooEffect.Types.sound:
                    sound = tempMessage;
                    texture = Main.texturePixel;
                    int tempSize2 = 1;

                    imageX = tempSize2;
                    imageY = tempSize2;

                    sizeX = tempSize2;
                    sizeY = tempSize2;

                    remainingDuration = 1;
                    break;
                case MooEffect.Types.hugeText:
                    texture = Main.texturePixel;
                    int tempSize4 = 1;

                    imageX = tempSize4;
                    imageY = tempSize4;

                    sizeX = tempSize4;
                    sizeY = tempSize4;

                    remainingDuration = 5;
                    break;
                case MooEffect.Types.text:
                case MooEffect.Types.textSmall:
                    texture = Main.texturePixel;
                    int tempSize5 = 1;

                    imageX = tempSize5;
                    imageY = tempSize5;

                    sizeX = tempSize5;
                    sizeY = tempSize5;

                    remainingDuration = 1;
                    boolFloat = true;
                    break;
                default:
                    texture = Main.texturePixel;
                    int tempSize6 = 1;

                    imageX = tempSize6;
                    imageY = tempSize6;

                    sizeX = tempSize6;
                    sizeY = tempSize6;

                    remainingDuration = 1;
                    break;
            }

            // Centres the scaled rectangle on (x, y); e.g. 256 at scale 1 at x=500 gives left 372.
            Rectangle position = new Rectangle(x - (int)((double)sizeX * scale) / 2, y - (int)((double)sizeY * scale) / 2, (int)((double)sizeX * scale), (int)((double)sizeY * scale));

            sprite = new Sprite(position, new Rectangle(0, 0, imageX, imageY),
                texture.Width, texture.Height,
                hitboxOffsetXPercent, hitboxOffsetYPercent, hitboxWidthPercent, hitboxHeightPercent);

            switch (type)
            {
                case MooEffect.Types.LargeExplosion:
                    sprite.currentAnimation = Sprite.Animations.effectLargeExplosion;
                    break;
                case MooEffect.Types.Blood:
                    sprite.currentAnimation = Sprite.Animations.effectBlood;
                    break;
                case MooEffect.Types.NonHit:
                    sprite.currentAnimation = Sprite.Animations.effectNonHit;
                    break;
                case MooEffect.Types.SmokeSmall:
                    sprite.currentAnimation = Sprite.Animations.effectSmallSmoke;
                    break;
                case MooEffect.Types.Fire:
                    sprite.currentAnimation = Sprite.Animations.effectFire;
                    break;
                case MooEffect.Types.PlayerCorpse:
                case MooEffect.Types.PlayerBurntCorpse:
                    // The pixel texture is one wide, so a corpse whose player lookup failed keeps
                    // no animation and no velocity.
                    if (texture.Width > 1)
                    {
                        sprite.currentAnimation = Sprite.Animations.playerDead;
                        sprite.vX = vx;
                        sprite.vY = vy;

                        if (type == MooEffect.Types.PlayerBurntCorpse)
                        {
                            sprite.animationSmoke = true;
                            sprite.animationSmokeRate = 2;
                        }
                    }
                    break;
                case MooEffect.Types.GoryExplosionBone:
                    sprite.currentAnimation = Sprite.Animations.effectGoreBone;
                    // Random whole-degree direction; the piece flies at a fixed speed plus the
                    // caller's velocity. Y is negated because screen Y grows downward.
                    sprite.angle = (float)(Main.randomizer.Next(360) / 360.0 * 2 * Math.PI);
                    sprite.vX = Math.Cos(sprite.angle) * 1000.0 + vx;
                    sprite.vY = -(Math.Sin(sprite.angle) * 1000.0)+ vy;
                    break;
                case MooEffect.Types.GoryExplosionSkull:
                    sprite.currentAnimation = Sprite.Animations.effectGoreSkull;
                    sprite.angle = (float)(Main.randomizer.Next(360) / 360.0 * 2 * Math.PI);
                    sprite.vX = Math.Cos(sprite.angle) * 750.0 + vx;
                    sprite.vY = -(Math.Sin(sprite.angle) * 750.0) + vy;
                    // Only the skull carries the player id, so only it can drag a dead player's
                    // position along.
                    playerPositionID = tempid;
                    break;
                case MooEffect.Types.GoryExplosionRibs:
                    sprite.currentAnimation = Sprite.Animations.effectGoreRibs;
                    sprite.angle = (float)(Main.randomizer.Next(360) / 360.0 * 2 * Math.PI);
                    sprite.vX = Math.Cos(sprite.angle) * 1250.0 + vx;
                    sprite.vY = -(Math.Sin(sprite.angle) * 1250.0) + vy;
                    break;
                case MooEffect.Types.MediumExplosion:
                    sprite.currentAnimation = Sprite.Animations.effectMediumExplosion;
                    break;
                case MooEffect.Types.Pop:
                    sprite.currentAnimation = Sprite.Animations.effectPop;
                    break;
            }
        }

        /// <summary>
        /// Adds locally, plays its sound, and on the host also sends the effect with velocity and
        /// id over the unreliable channel, so clients may miss some.
        /// </summary>
        public static void AddSynchronized(int x, int y, MooEffect.Types effectType, string tempMessage, Color tempColor, float vx, float vy, int tempid)
        {
            lock (effectList)
            {
                MooEffect tempEffect = new MooEffect(x, y, effectType, tempMessage, tempColor, vx, vy, tempid);
                effectList.Add(tempEffect);

                if (tempEffect.sound.Length > 0)
                {
                    MooSound.Play(tempEffect.sound);
                }

                // If we're the server, broadcast these things.
                if (Main.theGame.boolIsServer)
                    Main.theGame.broadcastPacket(Packets.specialEffectMoving.Encode(x, y, (int)effectType, tempMessage, tempColor, vx, vy, tempid), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);
            }
        }

        /// <summary>
        /// Same as above without velocity or player id; a different packet type is sent.
        /// </summary>
        public static void AddSynchronized(int x, int y, MooEffect.Types effectType, string tempMessage, Color tempColor)
        {
            lock (effectList)
            {
                MooEffect tempEffect = new MooEffect(x, y, effectType, tempMessage, tempColor, 0, 0, 0);
                effectList.Add(tempEffect);

                if (tempEffect.sound.Length > 0)
                {
                    MooSound.Play(tempEffect.sound);
                }

                // Broadcast these puppies everywhere!
                if (Main.theGame.boolIsServer)
                    Main.theGame.broadcastPacket(Packets.specialEffect.Encode(x, y, (int)effectType, tempMessage, tempColor), MooXna.MooNet.NetworkObject.MooChannel.Unreliable);
            }
        }

        /// <summary>
        /// Local only, never broadcast; used for effects each machine derives itself, and ignored
        /// outside the in-game states.
        /// </summary>
        public static void AddUnsynchronized(int x, int y, MooEffect.Types effectType, string tempMessage, Color tempColor, float vx, float vy, int tempid)
        {
            lock (effectList)
            {
                if (Main.theGame != null)
                {
                    if (Main.currentGameState == Main.MooGameState.inGame
                        || Main.currentGameState == Main.MooGameState.inGamePaused
                        || Main.currentGameState == Main.MooGameState.inGameDecided)
                    {
                        MooEffect tempEffect = new MooEffect(x, y, effectType, tempMessage, tempColor, vx, vy, tempid);
                        effectList.Add(tempEffect);

                        if (tempEffect.sound.Length > 0)
                        {
                            MooSound.Play(tempEffect.sound);
                        }
                    }
                }
            }
        }

        public static void AddUnsynchronized(int x, int y, MooEffect.Types effectType, string tempMessage, Color tempColor)
        {
            lock (effectList)
            {
                if (Main.theGame != null)
                {
                    if (Main.currentGameState == Main.MooGameState.inGame
                        || Main.currentGameState == Main.MooGameState.inGamePaused
                        || Main.currentGameState == Main.MooGameState.inGameDecided)
                    {
                        MooEffect tempEffect = new MooEffect(x, y, effectType, tempMessage, tempColor, 0, 0, 0);
                        effectList.Add(tempEffect);

                        if (tempEffect.sound.Length > 0)
                        {
                            MooSound.Play(tempEffect.sound);
                        }
                    }
                }
            }
        }

        public static void Clear()
        {
            lock (effectList)
            {
                effectList.Clear();
            }
        }

        /// <summary>
        /// Zero-lifetime effects are skipped so they are never drawn before removal.
        /// </summary>
        public static void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
            lock (effectList)
            {
                for (int i = effectList.Count - 1; i >= 0; i--)
                {
                    if (effectList[i].remainingDuration > 0)
                        effectList[i].DrawEffect(theSpriteBatch, elapsed);
                }
            }
        }

        public void DrawEffect(SpriteBatch theSpriteBatch, double elapsed)
        {
            // First we check for the text, which is not drawn from the standard pixel texture.
            if (type == Types.text)
            {
                // Each text is drawn twice: a black copy offset one pixel as a shadow, then the
                // coloured text. The text sits above the sprite position by its scaled height.
                theSpriteBatch.DrawString(Main.fontMediumBold, message, 
                    new Vector2(sprite.Destination.X + 1, (int)(sprite.Destination.Y - Main.fontMediumBold.MeasureString(message).Y * MooSettings.DisplayMultiplierReverse +1)), 
                    Color.Black, 
                    0,
                    new Vector2(0,0),
                    MooSettings.DisplayMultiplierReverse,
                    SpriteEffects.None, 1.0f);

                theSpriteBatch.DrawString(Main.fontMediumBold, message, 
                    new Vector2(sprite.Destination.X, (int)(sprite.Destination.Y - Main.fontMediumBold.MeasureString(message).Y * MooSettings.DisplayMultiplierReverse)), 
                    color,
                    0,
                    new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse,
                    SpriteEffects.None, 1.0f);
            }
            else if (type == Types.textSmall)
            {
                theSpriteBatch.DrawString(Main.fontSmallBold, message,
                    new Vector2(sprite.Destination.X + 1, (int)(sprite.Destination.Y - Main.fontSmallBold.MeasureString(message).Y * MooSettings.DisplayMultiplierReverse + 1)), 
                    Color.Black,
                    0,
                    new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse,
                    SpriteEffects.None, 1.0f);

                theSpriteBatch.DrawString(Main.fontSmallBold, message, 
                    new Vector2(sprite.Destination.X, (int)(sprite.Destination.Y - Main.fontSmallBold.MeasureString(message).Y * MooSettings.DisplayMultiplierReverse)), 
                    color,
                    0,
                    new Vector2(0, 0),
                    MooSettings.DisplayMultiplierReverse,
                    SpriteEffects.None, 1.0f);
            }
            else if (type == Types.hugeText)
            {
                // Huge text ignores the sprite position and is centred on the camera view.
                int centerX = (int)(Main.CameraPos.Width / 2 - Main.fontMediumBold.MeasureString(message).X / 2);
                int centerY = (int)(Main.CameraPos.Height / 2 - Main.fontMediumBold.MeasureString(message).Y / 2);
                theSpriteBatch.DrawString(Main.fontMediumBold, message, new Vector2(centerX + 1, centerY + 1), Color.Black);
                theSpriteBatch.DrawString(Main.fontMediumBold, message, new Vector2(centerX, centerY), color);
            }
            else if (type == Types.sound)
            {
                // No renderable features for "play sound" message.
            }
            else
            {                
                if (MooSettings.boolDebugBoxes)
                    theSpriteBatch.Draw(Main.textureTest, Main.CameraRender(sprite.hitBox), Color.Red);

                if (boolRotate)
                    theSpriteBatch.Draw(texture, sprite.DestinationRotate,
                        sprite.Source, 
                        new Color(color.R, color.G, color.B, sprite.getOpacity()), sprite.angle, sprite.PointRotate, SpriteEffects.None, 0);
                else
                    theSpriteBatch.Draw(texture, sprite.Destination,
                        sprite.Source, 
                        new Color(color.R, color.G, color.B, sprite.getOpacity()));
            }
        }

        /// <summary>
        /// Counts down in reverse so RemoveAt does not skip entries; sound effects are removed on
        /// their first update since their sound already played when added.
        /// </summary>
        public static void Update(double elapsed)
        {
            lock (effectList)
            {
                for (int i = effectList.Count - 1; i >= 0; i--)
                {
                    effectList[i].remainingDuration -= elapsed;
                    if (effectList[i].remainingDuration > 0 && effectList[i].type != Types.sound)
                        effectList[i].UpdateEffect(elapsed);
                    else
                        effectList.RemoveAt(i);
                }
            }
        }

        public void UpdateEffect(double elapsed)
        {
            // Floating effects rise at floatrate pixels per second, e.g. 300 for fire.
            if (boolFloat)
                sprite.Position.Y -= (float)(elapsed * floatrate);

            if (boolGravity)
            {
                // gravity here, so they keep moving.
                sprite.vY += (float)(elapsed * MooEntity.constGravity);

                // A bounce reported by the sprite ends the effect by zeroing its lifetime, so it
                // is removed next update.
                if (sprite.detectCollisionAndBounce(elapsed, 0.3d, false))
                {
                    remainingDuration = 0;
                }
                else
                {
                    // Positions are cut to whole pixels each step.
                    sprite.Position.X = (int)(sprite.Position.X + sprite.dX);
                    sprite.Position.Y = (int)(sprite.Position.Y + sprite.dY);
                }

                // Spin follows horizontal motion direction; nearly still pieces stop spinning.
                if (boolRotate && Math.Abs(sprite.dX) > 0.1)
                {
                    if (sprite.dX > 0)
                    {
                        sprite.angle += (float)((Math.Abs(sprite.dX) + Math.Abs(sprite.dY) / 100.0) * Math.PI * elapsed * rotaterate);
                    }
                    else
                    {
                        sprite.angle -= (float)((Math.Abs(sprite.dX) + Math.Abs(sprite.dY) / 100.0) * Math.PI * elapsed * rotaterate);

                    }
                }
            }

            // While the linked local player is dead, their sprite is pinned to this effect; once
            // they live again or stop being local, the link is dropped for good.
            if (playerPositionID > -1)
            {
                lock (Program.lockPlayers)
                {
                    if (MooGame.playerDictionary.ContainsKey(playerPositionID) 
                        && MooGame.playerDictionary[playerPositionID].playerType == MooSettings.PlayerTypes.LocalHuman
                        && MooGame.playerDictionary[playerPositionID].currentLife == MooEntity.LifeState.Invisible)
                    {
                        boolInvokedYet = true;
                        MooGame.playerDictionary[playerPositionID].sprite.Position.X = this.sprite.Position.X;
                        MooGame.playerDictionary[playerPositionID].sprite.Position.Y = this.sprite.Position.Y;
                    }
                    else if (boolInvokedYet || !MooGame.playerDictionary.ContainsKey(playerPositionID) || MooGame.playerDictionary[playerPositionID].playerType != MooSettings.PlayerTypes.LocalHuman)
                    {
                        playerPositionID = -1;
                    }
                }
            }

            if (boolFixedGroundAngle)
            {
                // detect if ground sprite is near
                if (sprite.checkFloor())
                    sprite.angle = fixedGroundAngle;
            }

            // Check the animation and update (no force advance)
            sprite.doAnimation(elapsed);
        }
    }
}

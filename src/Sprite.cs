/*
 * Holds one game object's position, velocity, sprite-sheet cell and hit box. Over elapsed time it
 * advances the frame animation and emits trail effects, and it resolves movement against the
 * current level's tile grid. Setting currentAnimation loads that animation's timing and effect
 * flags and jumps to its first cell. doAnimation, called with the elapsed time, then steps frames,
 * chains to a follow-up animation or loops, and calls doParticles for smoke, fire or blood. The
 * collision methods set dX and dY from vX, vY and elapsed, and build a projected hit box from
 * them. They then scan every tile of Main.theGame.currentLevel.BoundMapData that the box covers,
 * and clip, bounce, teleport through a hazard or place a hazard. Destination, Source and
 * getOpacity then give the drawing rectangle, sheet cell and alpha from the state those steps
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using MooXna.MooNet;

namespace MooXna
{
    /// <summary>
    /// Each instance carries all drawing, animation and movement state for one object. Many fields
    /// are public and are written directly from outside as well as by these methods; the head-stomp
    /// code here changes other players' sprite velocities.
    /// </summary>
    public class Sprite
    {
        /// <summary>
        /// pCurrentAnimation backs currentAnimation. pNextAnimation is the animation doAnimation
        /// switches to once the last frame's time is used up. Animations.none means no chaining,
        /// and the setter resets it to none on every change before a case may set it.
        /// </summary>
        private Animations pCurrentAnimation;
        private Animations pNextAnimation;
        /// <summary>
        /// 1-based cell index of the animation's first frame in this sprite's own sheet, counted
        /// left to right and then top to bottom. animationNumFrames consecutive cells from there
        /// make up the animation, so the last frame is animationFirstFrame + animationNumFrames -
        /// 1.
        /// </summary>
        private int animationFirstFrame=1;
        private int animationNumFrames=1;
        /// <summary>
        /// When set, doParticles emits a smoke or fire effect at Center once per interval. The
        /// animation setter turns animationSmoke on for bulletRocket, and its reset block does not
        /// include either flag.
        /// </summary>
        public bool animationSmoke = false;
        public bool animationFire = false;
        /// <summary>
        /// Drawing modifiers read by getOpacity and Destination. Some setter cases turn them on;
        /// the setter's common reset block does not include them.
        /// </summary>
        private bool animationFadeOut = false;
        private bool animationShrink = false;
        private bool animationGrow = false;
        /// <summary>
        /// When true, the animationFrameDuration getter scales the stored duration by horizontal
        /// speed. The walking and vehicleMoving cases turn it on, and the reset block does not
        /// include it.
        /// </summary>
        private bool animationBasedOnSpeed=false;

        /// <summary>
        /// After the last frame, true wraps back to the first frame and false leaves the sprite on
        /// its last frame.
        /// </summary>
        private bool animationRepeat = true;
        /// <summary>
        /// Makes doParticles emit blood, but only while the last step moved more than one pixel on
        /// either axis.
        /// </summary>
        private bool animationBlood = false;

        /// <summary>
        /// Time since the last frame advance, kept as a remainder across advances rather than
        /// zeroed, so that leftover time is not lost.
        /// </summary>
        private double elapsedFrameAnimationTime =0;
        /// <summary>
        /// Time since the current animation was set. getOpacity and Destination derive fade and
        /// scale from it.
        /// </summary>
        private double elapsedTotalAnimationTime =0;
        /// <summary>
        /// For effects, the full lifetime used by the fade and by shrinking; for multi-frame
        /// animations, the time a cycle must last before the last frame may be left. The default 0
        /// means no hold.
        /// </summary>
        private double animationTotalDuration = 0;
        /// <summary>
        /// Unscaled per-frame duration; read it through animationFrameDuration, which may scale it
        /// by speed.
        /// </summary>
        private double pAnimationFrameDuration=.5;

        /// <summary>
        /// Intervals between trail effects, and countdowns toward the next one. The countdowns
        /// start at 0, so the first effect appears on the first doParticles call after a flag turns
        /// on.
        /// </summary>
        private double animationFireRate = .1;
        private double delaySmoke=0;
        private double delayFire = 0;
        private double delayBlood=0;
        private double animationBloodRate = .1;
        public double animationSmokeRate = .25;

        /// <summary>
        /// Fraction of size removed over a shrink: at .5 the sprite scales from full size down to
        /// half before the period ends.
        /// </summary>
        private float shrinkMinimum = .5F;

        public double elapsedExistence = 0;
        /// <summary>
        /// Facing read by flipEffect, where only Left mirrors the image. For hazard sprites,
        /// detectCollisionAndStop reads it to orient the entry and exit of a mooHole.
        /// </summary>
        public Directions Direction = Directions.None;

        /// <summary>
        /// Top-left corner in world pixels, with positive Y pointing down as the movement checks
        /// assume.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// vX and vY are velocities per unit of elapsed time. dX and dY are the displacement for
        /// the current step, written by the collision methods and read by hitBoxProjected and
        /// doParticles.
        /// </summary>
        public double vX = 0, vY = 0, dX = 0, dY = 0;
        public float angle = 0F;
        /// <summary>
        /// World size of the sprite. The texture fields hold the current cell's top-left corner and
        /// size within the sheet, plus the whole sheet's size; currentAnimationFrame reads and
        /// writes the cell position from them.
        /// </summary>
        public int Width, Height;
        private int TexturePositionX, TexturePositionY,
                    TextureFullWidth, TextureFullHeight,
                    TextureWidth, TextureHeight;
        public bool Visible = true;
        private Vector2 StartPosition;

        /// <summary>
        /// Hit box as fractions of Width and Height; the defaults make it the full sprite
        /// rectangle. hitBox multiplies these out each time it is read.
        /// </summary>
        public double hitBoxWidth = 1;
        public double hitBoxHeight = 1;
        public double hitBoxOffsetX = 0;
        public double hitBoxOffsetY = 0;

        /// <summary>
        /// Returns full alpha unless fading, and holds full alpha for the first
        /// animationFrameDuration. Alpha then falls linearly to zero at animationTotalDuration. For
        /// effectSmallSmoke (frame .15, total .5) at .325 elapsed, the ratio is 1 - .175/.35 = .5,
        /// so alpha is 127. For effectFire the frame duration is 0, so the fade runs over the whole
        /// .25.
        /// </summary>
        public byte getOpacity()
        {
            if (animationFadeOut == true && elapsedTotalAnimationTime > animationFrameDuration)
            {
                double opacityRatio = 1.0 - (elapsedTotalAnimationTime - animationFrameDuration) / (animationTotalDuration - animationFrameDuration);
                return (byte)(opacityRatio * 255.0);
            }
            return 255;
        }
        /// <summary>
        /// Animation states the currentAnimation setter maps to cell ranges and timing. A value
        /// with no case, such as none or snippyInvisible, keeps the previous first frame and gets
        /// only the default timing.
        /// </summary>
        public enum Animations
        {
            none,
            playerStanding, playerWalking, playerWalkingFull, playerJumping, playerJumpingFlip, playerDead, playerInPinkCar, playerInChopper, playerDucking, armPistol, armUZI, armOranges, armFreeze, armFire, armRocket, armGrenade, armMine, armTranq, armMooHole, snippyNormal, snippyHurt, snippyDead, snippyInvisible, bullet, bulletIce, bulletFire, bulletRocket, bulletGrenade, bulletMine, bulletTranq, bulletMooHole, glyphTalk, glyphKeyNone, glyphKeyAll, glyphKeyLeft, glyphKeyRight, glyphGamepad1, glyphGamepad2, glyphGamepad3, glyphGamepad4, weaponPistol, weaponUZI, weaponOranges, weaponFreeze, weaponRocket, weaponGrenade, weaponMine, weaponTranq, weaponMooHole, weaponHealth, weaponFire, hazardMooHole, vehicleStopped, vehicleMoving, vehicleJumping, vehicleDead,vehicleChopperOn, vehicleChopperStopped, effectLargeExplosion, effectMediumExplosion, effectBlood, effectSmallSmoke, effectGoreSkull, effectGoreRibs, effectGoreBone, effectFire, effectNonHit, effectPop
        }
        public enum Directions 
        { 
            None, Left, Right, Up, Down 
        };
        /// <summary>
        /// Assigning the value already set does nothing, so callers may assign every update without
        /// restarting the animation or losing frame time.
        /// </summary>
        public Animations currentAnimation
        {
            get
            {
                return pCurrentAnimation;
            }
            set
            {
                if (value != pCurrentAnimation)
                {
                    // Every change first restores single-frame, half-interval, repeating defaults
                    // with no blood and no follow-up. The case below then overrides only what
                    // differs.
                    animationNumFrames = 1;
                    animationFrameDuration = .5F;
                    elapsedFrameAnimationTime = 0;
                    elapsedTotalAnimationTime = 0;
                    animationTotalDuration = 0;
                    animationRepeat = true;
                    animationBlood = false;
                    pNextAnimation = Animations.none;
                    // Each case picks a cell number within this sprite's own sheet. The same
                    // number shows different images on a player sheet and on a bullet sheet, which
                    // is why unrelated states share values such as 1 or 12.
                    switch (value)
                    {
                        case Animations.playerStanding:
                            {

                                animationFirstFrame = 1;
                                break;
                            }
                        case Animations.playerDead:
                            {
                                animationFirstFrame = 3;
                                animationBlood = true;
                                break;
                            }
                        case Animations.playerWalking:
                            {
                                animationFirstFrame = 1;
                                animationNumFrames = 2;
                                // Speed-based timing: the .2 base becomes shorter as horizontal
                                // speed passes 700 and longer below it, through the
                                // animationFrameDuration getter.
                                animationBasedOnSpeed = true;
                                animationFrameDuration = .2F;
                                break;
                            }
                        case Animations.playerWalkingFull:
                            {
                                animationFirstFrame = 8;
                                animationBasedOnSpeed = true;
                                animationNumFrames = 4;
                                animationFrameDuration = .15F;
                                break;
                            }
                        case Animations.playerInPinkCar:
                            {
                                animationFirstFrame = 4;
                                break;
                            }
                        case Animations.playerJumping:
                            {
                                animationFirstFrame = 7;
                                break;
                            }
                        case Animations.playerJumpingFlip:
                            {
                                animationFirstFrame = 12;
                                // Flip and duck start upright, clearing any rotation left from
                                // earlier states.
                                angle = 0f;
                                break;
                            }
                        case Animations.playerDucking:
                            {
                                animationFirstFrame = 12;
                                angle = 0f;
                                break;
                            }
                        case Animations.bullet:
                            {
                                animationFirstFrame = 1;
                                break;
                            }
                        case Animations.bulletIce:
                            {
                                animationFirstFrame = 2;
                                break;
                            }
                        case Animations.bulletRocket:
                            {
                                animationFirstFrame = 3;
                                // Turns on the smoke trail for this sprite; nothing in the setter
                                // turns it off again.
                                animationSmoke = true;
                                break;
                            }
                        case Animations.bulletGrenade:
                            {
                                animationFirstFrame = 4;
                                break;
                            }
                        case Animations.bulletMine:
                            {
                                animationFirstFrame = 5;
                                break;
                            }
                        case Animations.bulletTranq:
                            {
                                animationFirstFrame = 6;
                                break;
                            }
                        case Animations.bulletMooHole:
                            {
                                animationFirstFrame = 7;
                                break;
                            }
                        case Animations.bulletFire:
                            {
                                animationFirstFrame = 23;
                                break;
                            }
                        case Animations.glyphTalk:
                            {
                                animationFirstFrame = 8;
                                break;
                            }
                        case Animations.glyphKeyAll:
                            {
                                animationFirstFrame = 9;
                                break;
                            }
                        case Animations.glyphKeyLeft:
                            {
                                animationFirstFrame = 10;
                                break;
                            }
                        case Animations.glyphKeyRight:
                            {
                                animationFirstFrame = 11;
                                break;
                            }
                        case Animations.glyphGamepad1:
                            {
                                animationFirstFrame = 12;
                                break;
                            }
                        case Animations.glyphGamepad2:
                            {
                                animationFirstFrame = 14;
                                break;
                            }
                        case Animations.glyphGamepad3:
                            {
                                animationFirstFrame = 15;
                                break;
                            }
                        case Animations.glyphGamepad4:
                            {
                                animationFirstFrame = 16;
                                break;
                            }
                        case Animations.glyphKeyNone:
                            {
                                animationFirstFrame = 13;
                                break;
                            }
                       

                        case Animations.armPistol:
                            {
                                animationFirstFrame = 2;
                                break;
                            }
                        case Animations.armUZI:
                            {
                                animationFirstFrame = 3;
                                break;
                            }
                        case Animations.armOranges:
                            {
                                animationFirstFrame = 4;
                                break;
                            }
                        case Animations.armFreeze:
                            {
                                animationFirstFrame = 5;
                                break;
                            }
                        case Animations.armRocket:
                            {
                                animationFirstFrame = 6;
                                break;
                            }
                        case Animations.armGrenade:
                            {
                                animationFirstFrame = 7;
                                break;
                            }
                        case Animations.armMine:
                            {
                                animationFirstFrame = 8;
                                break;
                            }
                        case Animations.armTranq:
                            {
                                animationFirstFrame = 9;
                                break;
                            }
                        case Animations.armMooHole:
                            {
                                animationFirstFrame = 10;
                                break;
                            }
                        case Animations.armFire:
                            {
                                animationFirstFrame = 11;
                                break;
                            }
                        case Animations.weaponPistol:
                            {
                                animationFirstFrame = 1;
                                break;
                            }
                        case Animations.weaponUZI:
                            {
                                animationFirstFrame = 2;
                                break;
                            }
                        case Animations.weaponOranges:
                            {
                                animationFirstFrame = 3;
                                break;
                            }
                        case Animations.weaponFreeze:
                            {
                                animationFirstFrame = 4;
                                break;
                            }
                        case Animations.weaponRocket:
                            {
                                animationFirstFrame = 5;
                                break;
                            }
                        case Animations.weaponGrenade:
                            {
                                animationFirstFrame = 7;
                                break;
                            }
                        case Animations.weaponMine:
                            {
                                animationFirstFrame = 8;
                                break;
                            }
                        case Animations.weaponTranq:
                            {
                                animationFirstFrame = 9;
                                break;
                            }
                        
                        case Animations.weaponMooHole:
                            {
                                animationFirstFrame = 11;
                                break;
                            }   
                        case Animations.hazardMooHole:
                            {
                                animationFirstFrame = 10;
                                break;
                            }
                        case Animations.weaponHealth:
                            {
                                animationFirstFrame = 6;
                                break;
                            }
                        case Animations.weaponFire:
                            {
                                animationFirstFrame = 13;
                                break;
                            }
                        case Animations.vehicleStopped:
                            {
                                animationFirstFrame = 1;
                                break;
                            }
                        case Animations.vehicleMoving:
                            {
                                animationFirstFrame = 1;
                                animationNumFrames = 2;
                                animationBasedOnSpeed = true;
                                animationFrameDuration = .2F;
                                break;
                            }
                        case Animations.vehicleChopperOn:
                            {
                                animationFirstFrame = 1;
                                animationNumFrames = 2;
                                // A .02 interval over two cells makes the rotor alternate almost
                                // every update, independent of speed.
                                animationFrameDuration = .02F;
                                break;
                            }
                        case Animations.vehicleChopperStopped:
                            {
                                animationFirstFrame = 3;
                                break;
                            }
                        case Animations.vehicleJumping:
                            {
                                animationFirstFrame = 3;
                                break;
                            }
                        case Animations.vehicleDead:
                            {
                                animationFirstFrame = 4;
                                break;
                            }
                        case Animations.playerInChopper:
                            {
                                animationFirstFrame = 5;
                                break;
                            }
                        // One-frame, non-repeating effect. The sprite grows from nothing to full
                        // size over the first .15, then fades out by .5. doAnimation never
                        // advances it, so only elapsedTotalAnimationTime changes what is drawn.
                        case Animations.effectLargeExplosion:
                            {
                                animationFirstFrame = 3;
                                animationFrameDuration = .15;
                                animationNumFrames = 1;
                                animationTotalDuration = .5;
                                animationFadeOut = true;
                                animationGrow = true;
                                animationRepeat = false;
                                break;
                            }
                        case Animations.effectBlood:
                            {
                                animationFirstFrame = 4;
                                animationFrameDuration = .15;
                                animationNumFrames = 1;
                                animationTotalDuration = .5;
                                animationFadeOut = true;
                                animationGrow = true;
                                animationRepeat = false;
                                break;
                            }
                        case Animations.effectNonHit:
                            {
                                animationFirstFrame = 7;
                                animationFrameDuration = .15;
                                animationNumFrames = 1;
                                animationTotalDuration = .5;
                                animationFadeOut = true;
                                animationGrow = true;
                                animationRepeat = false;
                                break;
                            }
                        case Animations.effectSmallSmoke:
                            {
                                animationFirstFrame = 5;
                                animationFrameDuration = .15;
                                animationNumFrames = 1;
                                animationTotalDuration = .5;
                                animationFadeOut = true;
                                animationGrow = true;
                                animationRepeat = false;
                                break;
                            }
                        // A frame duration of 0 selects the branches in Destination and getOpacity
                        // that use animationTotalDuration instead. The fire shrinks and fades
                        // together from the moment it is set, over .25.
                        case Animations.effectFire:
                            {
                                animationFirstFrame = 6;
                                animationFrameDuration = 0;
                                animationNumFrames = 1;
                                animationTotalDuration = .25;
                                animationFadeOut = true;
                                animationShrink = true;
                                animationRepeat = false;
                                break;
                            }
                        // Gore pieces hold full alpha for 59 and fade over the final 1 of their 60
                        // lifetime. They do not grow, and they leave blood while moving.
                        case Animations.effectGoreSkull:
                            {
                                animationFirstFrame = 17;
                                animationFrameDuration = 59;
                                animationNumFrames = 1;
                                animationTotalDuration = 60;
                                animationFadeOut = true;
                                animationGrow = false;
                                animationRepeat = false;
                                animationBlood = true;
                                break;
                            }
                        case Animations.effectGoreBone:
                            {
                                animationFirstFrame = 18;
                                animationFrameDuration = 59;
                                animationNumFrames = 1;
                                animationTotalDuration = 60;
                                animationFadeOut = true;
                                animationGrow = false;
                                animationRepeat = false;
                                animationBlood = true;
                                break;
                            }
                        case Animations.effectGoreRibs:
                            {
                                animationFirstFrame = 19;
                                animationFrameDuration = 59;
                                animationNumFrames = 1;
                                animationTotalDuration = 60;
                                animationFadeOut = true;
                                animationGrow = false;
                                animationRepeat = false;
                                animationBlood = true;
                                break;
                            }
                        case Animations.effectMediumExplosion:
                            {
                                animationFirstFrame= 2;
                                animationFrameDuration=.1;
                                animationNumFrames=1;
                                animationTotalDuration=.5;
                                animationRepeat=false;
                                animationFadeOut=true;
                                animationGrow=true;

                                break;

                            }
                        case Animations.effectPop:
                            {
                                animationFirstFrame = 1;
                                animationFrameDuration = .1;
                                animationNumFrames = 1;
                                animationTotalDuration = .5;
                                animationRepeat = false;
                                animationFadeOut = true;
                                animationGrow = true;

                                break;

                            }
                        case Animations.snippyNormal:
                            {
                                animationFirstFrame = 1;
                                // Two cells at .1 each, but animationTotalDuration 5 makes
                                // doAnimation hold the second cell. With one frame before it, the
                                // check is .1 + time on cell 2 < 5, so cell 2 shows for about 4.9
                                // and cell 1 for .1 before the cycle repeats.
                                animationFrameDuration = .1F;
                                animationNumFrames=2;
                                animationTotalDuration = 5;
                                animationRepeat = true;
                                break;

                            }
                        case Animations.snippyDead:
                            {
                                animationFirstFrame = 4;
                                break;

                            }
                        case Animations.snippyHurt:
                            {
                                animationFirstFrame = 3;
                                // One cell shown for 1, then doAnimation switches to snippyNormal
                                // through pNextAnimation even though this animation has only one
                                // frame.
                                animationFrameDuration = 1;
                                animationNumFrames = 1;
                                pNextAnimation = Animations.snippyNormal;
                                break;

                            }
                    }
                    // Writes the texture cell for the first frame. The timing fields above are
                    // already reset, so the first frame is shown for a full interval.
                    currentAnimationFrame = animationFirstFrame;
                    pCurrentAnimation = value;
                }
            }
        }

        /// <summary>
        /// Frame length read by doAnimation, getOpacity and Destination. With speed-based timing it
        /// returns the stored value times 700 / vX as a positive number: walking's .2 becomes .4 at
        /// vX 350 and .1 at vX 1400. At vX 0 the double division gives infinity, so frames stop
        /// advancing while the sprite stands still.
        /// </summary>
        public double animationFrameDuration
        {
            get
            {
                if (animationBasedOnSpeed)
                {
                    return Math.Abs(pAnimationFrameDuration*(700 / vX));
                }
                else
                {
                    return pAnimationFrameDuration;
                }
            }
            set
            {
                pAnimationFrameDuration = value;
            }
        }




        /// <summary>
        /// Each enabled trail counts its own delay down by elapsed and, once the delay reaches
        /// zero, spawns one unsynchronized effect at Center and restarts the delay. At most one
        /// effect per trail is created per call, however large elapsed is.
        /// </summary>
        public void doParticles(double elapsed)
        {
            if (animationSmoke == true)
            {
                delaySmoke -= elapsed;
                if (delaySmoke <= 0)
                {
                    MooEffect.AddUnsynchronized((int)Center.X, (int)Center.Y, MooEffect.Types.SmokeSmall, "", Color.White);
                    delaySmoke = animationSmokeRate;
                }
            }
            if (animationFire == true)
            {
                delayFire -= elapsed;
                if (delayFire <= 0)
                {
                    MooEffect.AddUnsynchronized((int)Center.X, (int)Center.Y, MooEffect.Types.Fire, "", Color.White);
                    delayFire = animationFireRate;
                }
            }
            if( animationBlood == true)
            {
                // dX and dY are the step last computed by a collision method. A stationary sprite
                // therefore neither bleeds nor counts its blood delay down.
                if (Math.Abs(dX) > 1 || Math.Abs(dY)>1)
                {
                    delayBlood -= elapsed;
                    if (delayBlood <= 0)
                    {
                        MooEffect.AddUnsynchronized((int)Center.X, (int)Center.Y, MooEffect.Types.Blood, "", Color.White);
                        delayBlood = animationBloodRate;

                    }
                }
            
            }
        }

        /// <summary>
        /// Called once per update with the elapsed time. Timers advance before the particles and
        /// frame checks, so both see this update's time.
        /// </summary>
        public void doAnimation(double elapsed)
        {
            elapsedFrameAnimationTime += elapsed;
            elapsedTotalAnimationTime += elapsed;
            doParticles(elapsed);
            // Single-frame animations never advance here, but one with a next animation chains to
            // it. Their lifetime shows up only through elapsedTotalAnimationTime in getOpacity and
            // Destination.
            if ((animationNumFrames > 1 || pNextAnimation != Animations.none) && (elapsedFrameAnimationTime > animationFrameDuration ))
            {
                // Holds the last frame while the cycle is shorter than animationTotalDuration. The
                // cycle time is estimated as the frames before this one times the frame duration,
                // plus the time spent on this frame. With the default total of 0 this never holds.
                if (currentAnimationFrame == animationFirstFrame + animationNumFrames - 1 && ((currentAnimationFrame - animationFirstFrame) * animationFrameDuration + elapsedFrameAnimationTime < animationTotalDuration))
                {
                    return;
                }

                // Advances at most one frame per call, even if elapsed spans several intervals.
                // The remainder carries over: with .2 frames and .25 accumulated, the next frame
                // starts with .05 already counted.
                if (currentAnimationFrame < animationFirstFrame + animationNumFrames - 1)
                {
                    currentAnimationFrame += 1;
                    elapsedFrameAnimationTime %= animationFrameDuration;
                    return;
                }
                    
                    

                // Chaining goes through the currentAnimation setter, which resets all timing and
                // jumps to the new animation's first cell before the remainder is taken.
                if (pNextAnimation != Animations.none)
                {
                    currentAnimation = pNextAnimation;
                    elapsedFrameAnimationTime %= animationFrameDuration;
                    return;
                }

                // A non-repeating animation with no follow-up falls through and stays on its last
                // cell; effects end that way.
                if (animationRepeat == true)
                {
                    currentAnimationFrame = animationFirstFrame;
                    elapsedFrameAnimationTime %= animationFrameDuration;
                }
            }
        }
        /// <summary>
        /// Takes the world rectangle, the first sheet cell's rectangle and the full sheet size. The
        /// sheet size is needed to turn frame numbers into cell positions. The hit box keeps its
        /// whole-sprite defaults.
        /// </summary>
        public Sprite(Microsoft.Xna.Framework.Rectangle theLocationAndSize, Microsoft.Xna.Framework.Rectangle theTextureLocationAndSize, int fullWidth, int fullHeight)
        {
            Position = new Vector2(theLocationAndSize.X, theLocationAndSize.Y);
            Width = theLocationAndSize.Width;
            Height = theLocationAndSize.Height;
            TexturePositionX = theTextureLocationAndSize.X;
            TexturePositionY = theTextureLocationAndSize.Y;
            TextureWidth = theTextureLocationAndSize.Width;
            TextureHeight = theTextureLocationAndSize.Height;
            TextureFullWidth = fullWidth;
            TextureFullHeight = fullHeight;
            StartPosition = new Vector2(theLocationAndSize.X, theLocationAndSize.Y);
        }
        public Sprite(Microsoft.Xna.Framework.Rectangle theLocationAndSize, Microsoft.Xna.Framework.Rectangle theTextureLocationAndSize, int fullWidth, int fullHeight,double hitx, double hity, double hitw, double hith)
        {
            // Same as the other constructor, but with a custom hit box.
            Position = new Vector2(theLocationAndSize.X, theLocationAndSize.Y);
            Width = theLocationAndSize.Width;
            Height = theLocationAndSize.Height;
            //the following four are a coefficient percentages where x = (hitx * Width) etc
            hitBoxOffsetX = hitx;
            hitBoxOffsetY = hity;
            hitBoxWidth = hitw;
            hitBoxHeight = hith;
            TexturePositionX = theTextureLocationAndSize.X;
            TexturePositionY = theTextureLocationAndSize.Y;
            TextureWidth = theTextureLocationAndSize.Width;
            TextureHeight = theTextureLocationAndSize.Height;
            TextureFullWidth = fullWidth;
            TextureFullHeight = fullHeight;
            StartPosition = new Vector2(theLocationAndSize.X, theLocationAndSize.Y);
        }

        /// <summary>
        /// Drawing mirror for the current facing; every direction except Left draws unflipped.
        /// </summary>
        public SpriteEffects flipEffect
        {
            get
            {
                if (Direction == Directions.Left)
                    return SpriteEffects.FlipHorizontally;
                else
                    return SpriteEffects.None;
            }
        }
        /// <summary>
        /// Converts between a 1-based, row-major frame number and the texture cell position, using
        /// the integer number of cells per sheet row. On a 128-wide sheet of 32-wide cells (4 per
        /// row), frame 6 becomes index 5, column 1, row 1, so the cell is at (32, 32); the getter
        /// turns (32, 32) back into 1 + 1*4 + 1 = 6.
        /// </summary>
        private int currentAnimationFrame
        {
            get
            {
                int xFrames = TextureFullWidth / TextureWidth;

                int xFrame = TexturePositionX / TextureWidth;
                int yFrame = TexturePositionY / TextureHeight;

                return xFrame + (yFrame * xFrames) + 1;
            }
            set
            {
                int frame = value - 1;
                int xFrames = TextureFullWidth / TextureWidth;

                int xFrame = frame % xFrames;
                int yFrame = (frame - xFrame) / xFrames;

                TexturePositionX = xFrame * TextureWidth;
                TexturePositionY = yFrame * TextureHeight;
            }
        }
        /// <summary>
        /// does a collision check for a move operation and reports whether the player would hit a wall
        /// </summary>
        public bool detectXCollisionForMove(double elapsed, double deltaX, double deltaY)
        {
            // Moves the hit box by the given deltas, not by dX and dY, and takes the covered tiles
            // as floor of left/top to ceiling of right/bottom, exclusive. With 32-pixel tiles, X
            // 40 to Right 72 covers columns 1 and 2, while X 40 to Right 64 covers only column 1.
            // Convert.ToInt16 throws an OverflowException for tile indices beyond the Int16 range.
            Rectangle hitBoxProjected = new Rectangle((int)(hitBox.X + deltaX), (int)(hitBox.Y + deltaY), hitBox.Width, hitBox.Height);
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Bottom) / Level.tileHeight));
            int checkTile;
            // Direction comes from the field dX, not deltaX. While dX is zero no tile reports a
            // wall, and only out-of-map cells return true.
            double tempVX = dX;

            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    //check bounds of array
                    if (y < 0 || y >= Main.theGame.currentLevel.BoundMapData.GetLength(0))
                    {
                        return true;
                    }
                    if (x < 0 || x >= Main.theGame.currentLevel.BoundMapData[y].GetLength(0))
                    {
                        return true;
                    }


                    // The upper part of a tile value, its value divided by 256, decides how it
                    // collides. In this method only class 1 blocks sideways movement.
                    checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;

                    if (tempVX > 0 && checkTile == 1) //moving right
                    {
                        return true;

                    }
                    else if (tempVX < 0 && checkTile == 1) // moving left
                    {
                        return true;


                    }



                }
            }
            return false;
        }
        /// <summary>
        /// Reports a pit when no column under the given box has a class 1 or class 3 tile anywhere
        /// from the box's top row down to the last map row. Cells outside the map are skipped
        /// rather than counted as floor, so columns off the map edge also count as pits.
        /// </summary>
        public bool detectPitForMove(Rectangle tempHitbox)
        {
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(tempHitbox.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(tempHitbox.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(tempHitbox.Right) / Level.tileWidth));
            int hitDown = Main.theGame.currentLevel.BoundMapData.GetLength(0);
            int checkTile;

            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    //check bounds of array
                    if (y <= Main.theGame.currentLevel.BoundMapData.GetUpperBound(0) && y >= 0 && x <= Main.theGame.currentLevel.BoundMapData[y].GetUpperBound(0) && x >= 0)
                    {
                        checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;

                        if (checkTile == 1 || checkTile == 3)
                        {
                            return false;

                        }
                        
                    }
                }

            }
            return true;
        }
        public bool detectCollisionAndStop(double elapsed, bool boolPortals, int playerID)
        {
            // Computes this step's move. A positive move under one pixel is raised to one, because
            // hitBoxProjected truncates toward zero and would otherwise round a small rightward
            // move to no move. A small leftward move already lands one pixel left after
            // truncation.
            dX = vX * elapsed;
            dY = vY * elapsed;
            if (dX > 0 && dX < 1)
            {
                dX = 1;
            }
            // Tile range covered by the projected box, as in detectXCollisionForMove. The clipped
            // values are kept in locals and written back to the fields only after the scan, so
            // every tile is tested against the same unclipped projection.
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Bottom) / Level.tileHeight));
            int checkTile;
            bool mooHoled = false;
            MooHazard mooHoleHazard = null;
            double tempVX = vX;
            double tempVY = vY;
            double tempDX = dX;
            double tempDY = dY;
            // The hazard list is locked for the whole scan, teleport and stomp handling. The
            // mooHole lookups and the hazard sprites read below therefore see a consistent list.
            lock (MooHazard.hazards)
            {
                for (int x = hitLeft; x < hitRight; x++)
                {
                    for (int y = hitUp; y < hitDown; y++)
                    {
                        //check bounds of array
                        if (y < 0 || y >= Main.theGame.currentLevel.BoundMapData.GetLength(0))
                        {
                            // Leaving the map returns true at once, with dX and dY already set to
                            // the unclipped move and velocities untouched; the caller decides what
                            // leaving the map means.
                            return true;
                        }
                        if (x < 0 || x >= Main.theGame.currentLevel.BoundMapData[y].GetLength(0))
                        {
                            return true;
                        }

                        if (boolPortals)
                        {
                            // Only when portals are enabled; if several covered tiles hold a
                            // mooHole, the one found last in the scan is used.
                            MooHazard tempHole = MooHazard.tileCovered(new Vector2(x, y), MooHazard.hazardType.mooHole);
                            if (tempHole != null)
                            {
                                mooHoled = true;
                                mooHoleHazard = tempHole;
                            }
                        }

                        checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;

                        // Downward moves stop on class 1 or class 3 tiles, but only on a top face
                        // the bottom edge crosses in this step and only where the tile above is
                        // not class 1. With 32-pixel tiles, a bottom at 90 moving 10 reaches 100,
                        // crosses the top of row 3 at 96, and is clipped to dY = 6 with vY set to
                        // 0.
                        if (tempDY > 0) // moving down
                        {
                            if (checkTile == 1 || checkTile == 3)
                            {
                                if (y * Level.tileHeight >= hitBox.Bottom && y * Level.tileHeight < hitBoxProjected.Bottom && Main.theGame.currentLevel.BoundMapData[y - 1][x] / 256 != 1)
                                {
                                    tempDY = y * Level.tileHeight - hitBox.Bottom;
                                    tempVY = 0;
                                }
                            }
                        }
                        else if (tempDY < 0 && checkTile == 1) // moving up
                        {
                            if ((y + 1) * Level.tileHeight <= hitBox.Top)
                            {
                                if ((y + 1) * Level.tileHeight > hitBoxProjected.Top && Main.theGame.currentLevel.BoundMapData[y + 1][x] / 256 != 1)//checking if it's the bottom of a block
                                {
                                    tempDY = (y + 1) * Level.tileHeight - hitBox.Top;
                                    tempVY = 0;

                                }

                            }

                        }
                        // Horizontal clipping follows the same pattern against the left face of a
                        // tile, for rightward moves, or its right face, for leftward moves. The
                        // velocity on that axis is zeroed.
                        if (tempDX > 0 && checkTile == 1) //moving right
                        {
                            if (x * Level.tileWidth >= hitBox.Right && x * Level.tileWidth < hitBoxProjected.Right && Main.theGame.currentLevel.BoundMapData[y][x - 1] / 256 != 1) //checking if left side of block
                            {
                                tempDX = x * Level.tileWidth - hitBox.Right;
                                tempVX = 0;
                            }

                        }
                        else if (tempDX < 0 && checkTile == 1) // moving left
                        {
                            if ((x + 1) * Level.tileWidth <= hitBox.Left)
                            {
                                if ((x + 1) * Level.tileWidth > hitBoxProjected.Left && Main.theGame.currentLevel.BoundMapData[y][x + 1] / 256 != 1)//checking left
                                {
                                    tempDX = (x + 1) * Level.tileWidth - hitBox.Left;
                                    tempVX = 0;
                                }

                            }



                        }


                    }
                }
                // Entering a mooHole discards the tile clipping and moves the sprite to the linked
                // hazard. The speed going into the hole, reduced to 90%, becomes the speed coming
                // out, and the sideways component carries over on the other axis.
                if (mooHoled)
                {
                    double tempVX2 = 0;
                    double tempVY2 = 0;
                    double offsetX = 0;
                    double offsetY = 0;
                    MooHazard target = mooHoleHazard.destinationHazard;
                    // The entry hazard's facing picks which velocity is the speed into the hole.
                    // For example, falling at vY 500 into an Up hole and leaving a Left hole gives
                    // vX = -450, with the old vX becoming vY.
                    if (mooHoleHazard.sprite.Direction == Sprite.Directions.Up || mooHoleHazard.sprite.Direction == Sprite.Directions.Down)
                    {
                        tempVY2 = (float)Math.Abs(vY) * .9;

                        tempVX2 = vX;
                    }
                    else if (mooHoleHazard.sprite.Direction == Sprite.Directions.Left || mooHoleHazard.sprite.Direction == Sprite.Directions.Right)
                    {
                        tempVY2 = (float)Math.Abs(vX) * .9;
                        tempVX2 = vY;

                    }
                    // Each exit places the sprite just outside the target tile on the side it
                    // faces, keeping the sprite's offset relative to the entry hazard along the
                    // other axis. Up and Down exits then call snapToTiles(false) to push the
                    // sprite sideways out of any solid tile it now overlaps.
                    if (mooHoleHazard.destinationHazard.sprite.Direction == Sprite.Directions.Up)
                    {
                        vY = -tempVY2;
                        vX = tempVX2;
                        Position.X -= (float)(mooHoleHazard.sprite.Position.X - target.sprite.Position.X + offsetX);
                        Position.Y = target.sprite.Position.Y - Height;
                        snapToTiles(false);

                    }
                    else if (mooHoleHazard.destinationHazard.sprite.Direction == Sprite.Directions.Down)
                    {
                        vY = tempVY2;
                        vX = tempVX2;
                        Position.X -= (float)(mooHoleHazard.sprite.Position.X - target.sprite.Position.X + offsetX);
                        Position.Y = target.sprite.Position.Y + Level.tileHeight;
                        snapToTiles(false);
                    }
                    else if (mooHoleHazard.destinationHazard.sprite.Direction == Sprite.Directions.Left)
                    {
                       vX = -tempVY2;
                       vY = tempVX2;
                       Position.Y -= (float)(mooHoleHazard.sprite.Position.Y - target.sprite.Position.Y + offsetY);
                       Position.X = target.sprite.Position.X - Width; ;

                    }
                    else if (mooHoleHazard.destinationHazard.sprite.Direction == Sprite.Directions.Right)
                    {
                        vX = tempVY2;
                        vY = tempVX2;
                        Position.Y -= (float)(mooHoleHazard.sprite.Position.Y - target.sprite.Position.Y + offsetY);
                        Position.X = target.sprite.Position.X + Level.tileWidth;
                    }
                    // The step's move is zeroed so the caller does not also apply the pre-teleport
                    // displacement.
                    dX = 0; dY = 0;
                    // Only sprites that belong to a known player notify the player's tapMooHole
                    // with the exit hazard's owner id. On the server they also broadcast a short
                    // medium vibration.
                    if (MooGame.playerDictionary.ContainsKey(playerID))
                    {

                        MooGame.playerDictionary[playerID].tapMooHole.Tap(mooHoleHazard.destinationHazard.ownerid);

                        if (Main.theGame.boolIsServer == true)
                        {
                            Main.theGame.broadcastPacket(Packets.playerVibrate.Encode(playerID, (int)Main.VibrationPattern.Medium, .15F), MooNet.NetworkObject.MooChannel.Unreliable);
                            MooGame.playerDictionary[playerID].delayPlayerVibrateMedium = .15F;
                        }

                    }
                }
                else
                {
                    // No teleport: the clipped move and the velocities, possibly zeroed, become
                    // the sprite's values.
                    dX = tempDX;
                    dY = tempDY;
                    vX = tempVX;
                    vY = tempVY;

                    //head stomper
                    if (Main.theGame.boolIsServer == true && MooGame.playerDictionary.ContainsKey(playerID) && MooGame.playerDictionary[playerID].perk == MooSettings.PerkTypes.HeadStomp && vY > MooGame.playerDictionary[playerID].constJumpSpeed * .75)
                    {
                        Player headStomper = MooGame.playerDictionary[playerID];


                        foreach (KeyValuePair<int, Player> kvpTarget in MooGame.playerDictionary)
                        {
                            if (kvpTarget.Key != playerID)
                            {
                                // A target qualifies when its hit box meets the stomper's
                                // projected box, and the stomper's bottom is no lower than the top
                                // quarter of the target's box. It must also be in none of the
                                // excluded life states.
                                if (kvpTarget.Value.sprite.hitBox.Intersects(headStomper.sprite.hitBoxProjected))
                                {
                                    //check allowance
                                    if (kvpTarget.Value.sprite.hitBox.Top + (kvpTarget.Value.sprite.hitBox.Height / 4) >= headStomper.sprite.hitBox.Bottom)
                                    {
                                        if (kvpTarget.Value.currentLife != 0 && kvpTarget.Value.currentLife != MooEntity.LifeState.Dead && kvpTarget.Value.currentLife != MooEntity.LifeState.Invulnerable && kvpTarget.Value.currentLife != MooEntity.LifeState.TakingDamage && kvpTarget.Value.currentLife != MooEntity.LifeState.ridingVehicle)
                                        {

                                            // Bounces with constJumpSpeed 600 and a falling speed
                                            // of 500: since 500 > 300, stomperBump starts at -300
                                            // and minus 500 becomes -800, so the stomper's vY ends
                                            // at -300, upward. The target gets +500 downward, and
                                            // the damage is 500 / 600 * 25, about 20.8.
                                            double targetBump = 0.0, stomperBump = 0.0;
                                            if (headStomper.sprite.vY > headStomper.constJumpSpeed / 2)
                                            {
                                                stomperBump = (-headStomper.constJumpSpeed / 2);
                                            }
                                            else
                                            {
                                                stomperBump = (-headStomper.sprite.vY / 2);
                                            }
                                            targetBump = headStomper.sprite.vY;
                                            stomperBump -= headStomper.sprite.vY;


                                             //does damage based on the headstomper's velocity and bounces the player and headstomper away from each other
                                    Main.theGame.broadcastPacket(Packets.positionBump.Encode(playerID, 0, (float)stomperBump, false), NetworkObject.MooChannel.Unreliable);
                                    Main.theGame.broadcastPacket(Packets.positionBump.Encode(kvpTarget.Key, 0, (float)targetBump, false), NetworkObject.MooChannel.Unreliable);
                                    kvpTarget.Value.doHurt((headStomper.sprite.vY / headStomper.constJumpSpeed) * 25, playerID, kvpTarget.Value.noteStomp(playerID), MooEntity.LifeState.TakingDamage, MooSettings.killType.stompKill);
                                    // The stomp is counted as a kill stat only if the target's
                                    // life meter is at or below zero after doHurt.
                                    if (kvpTarget.Value.lifeMeter <= 0)
                                    {
                                        MooSettings.Stat.publishStat(headStomper.playerID, MooSettings.StatType.HeadStomps, 1);
                                    }
                                    kvpTarget.Value.sprite.vY += targetBump;
                                    headStomper.sprite.vY += stomperBump;
                                            if (Main.theGame.boolIsServer)
                                            {
                                                MooEffect.AddSynchronized(kvpTarget.Value.sprite.hitBox.Center.X, kvpTarget.Value.sprite.hitBox.Top, MooEffect.Types.Pop, "", Color.White);

                                            }
                                        }
                                    }
                                        

                                }
                                
                            }
                           
                        }

                    }

                    
                }
            }

            // False means the sprite stayed inside the map. Whether it was clipped, stopped or
            // teleported shows only in dX, dY, vX, vY and Position.
            return false;
        }

        /// <summary>
        /// Pushes the sprite out of the first class 1 tile that overlaps its current hit box, on
        /// one axis only. With vertical true it goes above a tile whose top is at or below
        /// Position.Y, otherwise below it. With false it goes left or right the same way. It uses
        /// Width and Height, not the hit box size.
        /// </summary>
        public void snapToTiles(bool vertical)
        {
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBox.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBox.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBox.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBox.Bottom) / Level.tileHeight));
            int checkTile;
            bool mooHoled = false;
            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    //check bounds of array
                    if (y < 0 || y >= Main.theGame.currentLevel.BoundMapData.GetLength(0) ||
                        x < 0 || x >= Main.theGame.currentLevel.BoundMapData[y].GetLength(0))
                    {
                        break;
                    }

                    checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;

                    // The flag makes sure only the first solid tile found moves the sprite, so
                    // later tiles in the same scan cannot push it back.
                    if (checkTile == 1 && !mooHoled && vertical == true)
                    {
                        if (y * Level.tileHeight >= Position.Y)
                        {
                            Position.Y = y * Level.tileHeight - Height;
                        }
                        else
                        {
                            Position.Y = (y + 1) * Level.tileHeight;
                        }
                        mooHoled = true;
                     
                    }
                    else if (checkTile == 1 && !mooHoled && !vertical)
                    {
                        if (x * Level.tileWidth >= Position.X)
                        {
                            Position.X = x * Level.tileWidth - Width;
                        }
                        else
                        {
                            Position.X = (x + 1) * Level.tileWidth;
                        }
                        mooHoled = true;

                    }


                }
            }
        }
        /// <summary>
        /// Movement for bouncing objects. It sets dX and dY, clips them to the distance to the
        /// first face crossed, and afterwards reverses and damps the velocity. It returns true only
        /// when the projected box leaves the map, and false otherwise.
        /// </summary>
        public bool detectCollisionAndBounce(double elapsed, double deceleration, bool sticky)
        {
            dX = vX * elapsed;
            dY = vY * elapsed;
            bool bouncedY = false;
            bool bouncedX = false;
            bool stop = false;
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Bottom) / Level.tileHeight));
            int checkTile;
            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    //check bounds of array
                    if (y < 0 || y >= Main.theGame.currentLevel.BoundMapData.GetLength(0))
                    {
                        return true;
                    }
                    if (x < 0 || x >= Main.theGame.currentLevel.BoundMapData[y].GetLength(0))
                    {
                        return true;
                    }


                    checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;

                    // Unlike detectCollisionAndStop, only class 1 tiles bounce, and the face tests
                    // use <=. A box that ends exactly on a face in this step still bounces, and a
                    // vY of zero is checked as downward.
                    if (vY >= 0 && checkTile == 1) //moving down
                    {
                    
                        if (y * Level.tileHeight >= hitBox.Bottom)
                        {
                            if (y * Level.tileHeight <= hitBoxProjected.Bottom && Main.theGame.currentLevel.BoundMapData[y - 1][x] / 256 != 1)
                            {
                                dY = y * Level.tileHeight - hitBox.Bottom;
                               
                                bouncedY = true;
                                
                                // A sticky object stops on the first floor contact instead of
                                // bouncing; stop zeroes both velocities below.
                                if (sticky == true)
                                {

                                    stop = true;
                                }
                            }

                        }
                        
                    }
                    else if (vY < 0 && checkTile == 1) // moving up
                    {
                     
                        if ((y + 1) * Level.tileHeight <= hitBox.Top)
                        {
                            if ((y + 1) * Level.tileHeight >= hitBoxProjected.Top && Main.theGame.currentLevel.BoundMapData[y + 1][x] / 256 != 1)//checking if it's the bottom of a block
                            {
                                dY = (y + 1)  * Level.tileHeight - hitBox.Top;
                   
                                bouncedY = true;

                            }

                        }
                      
                    }
                    if (vX > 0 && checkTile == 1) //moving right
                    {
                     
                        if (x * Level.tileWidth >= hitBox.Right)
                        {
                            if (x * Level.tileWidth <= hitBoxProjected.Right && Main.theGame.currentLevel.BoundMapData[y][x-1] / 256 != 1) //checking if left side of block
                            {
                                dX = x * Level.tileWidth - hitBox.Right;

                               
                                bouncedX =true;
                            }

                        }
                       
                    }
                    else if (vX < 0 && checkTile == 1) // moving left
                    {
                 
                        if ((x + 1) * Level.tileWidth <= hitBox.Left)
                        {
                            if ((x + 1) * Level.tileWidth >= hitBoxProjected.Left &&  Main.theGame.currentLevel.BoundMapData[y][x+1] / 256 != 1)//checking left
                            {
                                dX = (x + 1) * Level.tileWidth - hitBox.Left;

                                
                                bouncedX = true;
                            }

                        }
                   
                    }
                    

                }

            }
            // Each axis that hit a face reverses, then both velocities are scaled by the
            // deceleration. Without a bounce, an object resting on the floor only loses horizontal
            // speed, which works like rolling friction.
            if (bouncedX == true)
            {
                vX *= -1;


            }

            if (bouncedY == true)
            {
                vY *= -1;
            }
            if (bouncedY == true || bouncedX ==true)
            {
                vX *= deceleration;
                vY *= deceleration;
            }
            else if (checkFloor() == true)
            {
                vX *= deceleration;
            }
            // Because && binds tighter than ||, stop zeroes an axis on its own, while otherwise an
            // axis is zeroed only if it bounced and now moves one pixel or less per step. With
            // deceleration .5 and elapsed .016, vY 200 bounces to -100 (1.6 pixels, kept); the
            // next bounce gives 50 (0.8 pixels, zeroed).
            if (bouncedX == true && Math.Abs(vX * elapsed) <= 1 || stop == true)
            {
                vX = 0;
            }
            if(bouncedY == true && Math.Abs(vY * elapsed) <= 1 || stop == true)
            {
                vY = 0;
            }
            return false;
        }
        /// <summary>
        /// Uses the face tests of detectCollisionAndBounce to find where a projectile strikes a
        /// wall. It records that tile, in tile units rather than pixels, and the way the struck
        /// face points. It returns true when a face was hit or the box left the map.
        /// </summary>
        public bool detectCollisionAndCreateHazard(double elapsed, MooHazard.hazardType hazType, int playerID)
        {
            dX = vX * elapsed;
            dY = vY * elapsed;
            Sprite.Directions direction = Sprite.Directions.Up;
            bool hazardDeployed = false;
            Vector2 location = new Microsoft.Xna.Framework.Vector2();
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Bottom) / Level.tileHeight));
            int checkTile;
            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    //check bounds of array
                    if (y < 0 || y >= Main.theGame.currentLevel.BoundMapData.GetLength(0))
                    {
                        return true;
                    }
                    if (x < 0 || x >= Main.theGame.currentLevel.BoundMapData[y].GetLength(0))
                    {
                        return true;
                    }


                    // The facing recorded is the side the face looks out of: Up for a top face hit
                    // while falling, Down for an underside, Left for a wall's left face hit while
                    // moving right, and Right for its right face. A later matching tile or axis
                    // overwrites an earlier one.
                    checkTile = Main.theGame.currentLevel.BoundMapData[y][x] / 256;
                    if (vY >= 0 && checkTile == 1) //moving down
                    {

                        if (y * Level.tileHeight >= hitBox.Bottom)
                        {
                            if (y * Level.tileHeight <= hitBoxProjected.Bottom && Main.theGame.currentLevel.BoundMapData[y - 1][x] / 256 != 1)
                            {
                                direction = Sprite.Directions.Up;
                                location = new Microsoft.Xna.Framework.Vector2(x ,y );
                                hazardDeployed = true;
                            }

                        }

                    }
                    else if (vY < 0 && checkTile == 1) // moving up
                    {

                        if ((y + 1) * Level.tileHeight <= hitBox.Top)
                        {
                            if ((y + 1) * Level.tileHeight >= hitBoxProjected.Top && Main.theGame.currentLevel.BoundMapData[y + 1][x] / 256 != 1)//checking if it's the bottom of a block
                            {
                                direction = Sprite.Directions.Down;
                                location = new Microsoft.Xna.Framework.Vector2(x, y);
                                hazardDeployed = true;

                            }

                        }

                    }
                    if (vX > 0 && checkTile == 1) //moving right
                    {

                        if (x * Level.tileWidth >= hitBox.Right)
                        {
                            if (x * Level.tileWidth <= hitBoxProjected.Right && Main.theGame.currentLevel.BoundMapData[y][x - 1] / 256 != 1) //checking if left side of block
                            {
                                direction = Sprite.Directions.Left;
                                location = new Microsoft.Xna.Framework.Vector2(x , y );
                                hazardDeployed = true;
                            }

                        }

                    }
                    else if (vX < 0 && checkTile == 1) // moving left
                    {

                        if ((x + 1) * Level.tileWidth <= hitBox.Left)
                        {
                            if ((x + 1) * Level.tileWidth >= hitBoxProjected.Left && Main.theGame.currentLevel.BoundMapData[y][x + 1] / 256 != 1)//checking left
                            {
                                direction = Sprite.Directions.Right;
                                location = new Microsoft.Xna.Framework.Vector2(x , y );
                                hazardDeployed = true;

                            }

                        }

                    }


                }

            }
            // Only the server adds the hazard. Clients still get true, so they can end the
            // projectile the same way without creating a duplicate hazard.
            if (hazardDeployed && Main.theGame.boolIsServer)
            {
                    MooHazard.add(location, hazType, playerID, direction);
                
            }



            return hazardDeployed;
        }

        /// <summary>
        /// detects if the sprite's projected hitbox collides with tiles
        /// </summary>
        public bool detectCollision()
        {
            // Tile range of the projected box; dX and dY must already hold this step's move, since
            // hitBoxProjected reads them.
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBoxProjected.Y) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBoxProjected.Bottom) / Level.tileHeight));
            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    // Any covered cell outside the map counts as a collision, before its tile
                    // value is read.
                    if (y >= Main.theGame.currentLevel.BoundMapData.GetUpperBound(0) || y < 0)
                    {
                        return true;
                    }
                    if (x >= Main.theGame.currentLevel.BoundMapData[y].GetUpperBound(0) || x < 0)
                    {
                        return true;
                    }

                    if (Main.theGame.currentLevel.BoundMapData[y][x] / 256 == 1)
                    {
                        return true;
                    }



                }

            }
            return false;
        }
        /// <summary>
        /// returns if the sprite is standing on a tile
        /// </summary>
        public bool checkFloor()
        {
            // Looks only at the one-pixel band just under the hit box. With 32-pixel tiles, a
            // bottom at 96 scans row 3, whose top 96 touches, so it returns true. A bottom at 95
            // scans row 2, whose top 64 is above the box, so it returns false; the sprite must
            // rest exactly on the surface.
            int hitLeft = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBox.X) / Level.tileWidth));
            int hitUp = Convert.ToInt16(Math.Floor(Convert.ToDouble(hitBox.Bottom) / Level.tileHeight));
            int hitRight = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBox.Right) / Level.tileWidth));
            int hitDown = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(hitBox.Bottom + 1) / Level.tileHeight));
            for (int x = hitLeft; x < hitRight; x++)
            {
                for (int y = hitUp; y < hitDown; y++)
                {
                    if (y > Main.theGame.currentLevel.BoundMapData.GetUpperBound(0) || y < 0)
                    {
                        return false;
                    }
                    if (x > Main.theGame.currentLevel.BoundMapData[y].GetUpperBound(0) || x < 0)
                    {
                        return false;
                    }

                    // A rising sprite is never on the floor, even when touching a tile top. Class
                    // 3 counts as floor here, matching the downward stop in
                    // detectCollisionAndStop.
                    if (vY >= 0)
                    {

                        if (Main.theGame.currentLevel.BoundMapData[y][x] / 256 == 1 || Main.theGame.currentLevel.BoundMapData[y][x] / 256 == 3)
                        {
                            if (y * Level.tileHeight >= hitBox.Bottom)
                            {
                                return true;
                            }
                        }
                    }

                }

            }
            return false;
        }


        /// <summary>
        /// Centre of the full sprite rectangle, with half sizes rounded down by integer division,
        /// not of the hit box. doParticles spawns effects here.
        /// </summary>
        public Vector2 Center
        {
            get
            {
                return new Vector2(Position.X + Width / 2, Position.Y + Height / 2);
            }

        }
        public Rectangle hitBox
        {
            get
            {
                    // Ducking keeps the width but lowers the box by 20% of its height and keeps
                    // 60% of it. With Position.Y 100, Height 64 and hitBoxHeight 1, the box starts
                    // at 112 (112.8 truncated) and is 38 tall.
                    if (currentAnimation == Animations.playerDucking)
                    {
                        return new Rectangle((int)(Position.X + Width * hitBoxOffsetX), (int)(Position.Y + Height * hitBoxOffsetY + Height * hitBoxHeight * .2), (int)(Width * hitBoxWidth), (int)(Height * hitBoxHeight * .6));

                    }
                   return new Rectangle((int)(Position.X + Width * hitBoxOffsetX), (int)(Position.Y + Height * hitBoxOffsetY), (int)(Width * hitBoxWidth), (int)(Height * hitBoxHeight));
            }

        }
        /// <summary>
        /// The unscaled world rectangle, ignoring the hit-box fractions.
        /// </summary>
        public Rectangle fullHitBox
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
            }
        }
        /// <summary>
        /// The hit box moved by this step's dX and dY. The sums are truncated toward zero, which is
        /// why detectCollisionAndStop raises tiny positive moves to one pixel.
        /// </summary>
        private Rectangle hitBoxProjected
        {
            get
            {
                return new Rectangle((int)(hitBox.X + dX), (int)(hitBox.Y + dY), hitBox.Width, hitBox.Height);
            }
        }
        /// <summary>
        /// World rectangle to draw, passed through Main.CameraRender. Grow and shrink scale it
        /// about its centre.
        /// </summary>
        public Rectangle Destination
        {
            get
            {

                if (animationGrow == true)
                {
                    double newW = Width;
                    double newH = Height;
                    double x = Position.X;
                    double y = Position.Y;
                    double modifier = 1;
                    // Grow rises linearly from zero to full size over animationFrameDuration, or
                    // over animationTotalDuration when the frame duration is 0, and stays at full
                    // size afterwards.
                    if (elapsedTotalAnimationTime < animationFrameDuration && animationFrameDuration > 0)
                    {
                        modifier = (elapsedTotalAnimationTime / animationFrameDuration);
                    }
                    else if (elapsedTotalAnimationTime < animationTotalDuration && animationFrameDuration == 0)
                    {
                        modifier = (elapsedTotalAnimationTime / animationTotalDuration);

                    }
                    newW *= modifier;
                    newH *= modifier;
                    x += ((Width - newW) / 2);
                    y += ((Height - newH) / 2);

                    return Main.CameraRender(new Rectangle((int)x, (int)y, (int)newW, (int)newH));
                }
                else if(animationShrink== true)
                {
                    double newW = Width;
                    double newH = Height;
                    double x = Position.X;
                    double y = Position.Y;
                    // Shrink starts its modifier at 0, so once its period has passed the rectangle
                    // has zero size. During the period, effectFire at .125 of .25 gets 1 - .5*.5 =
                    // .75, so a 32-pixel sprite draws 24 wide, inset by 4 on each side.
                    double modifier = 0;
                    if (elapsedTotalAnimationTime < animationFrameDuration && animationFrameDuration > 0)
                    {
                        modifier = 1.0-shrinkMinimum*(elapsedTotalAnimationTime / animationFrameDuration);
                    }
                    else if (elapsedTotalAnimationTime < animationTotalDuration && animationFrameDuration == 0)
                    {
                        modifier = 1 - shrinkMinimum*(elapsedTotalAnimationTime / animationTotalDuration);

                    }
                    newW *= modifier;
                    newH *= modifier;
                    x += ((Width - newW) / 2);
                    y += ((Height - newH) / 2);

                    return Main.CameraRender(new Rectangle((int)x, (int)y, (int)newW, (int)newH));
                }
                else
                {
                    return Main.CameraRender(new Rectangle((int)Position.X, (int)Position.Y, Width, Height));
                }
            }
        }
        /// <summary>
        /// Rotation origin at the centre of the current sheet cell, in texture pixels, for drawing
        /// with a rotation angle.
        /// </summary>
        public Vector2 PointRotate
        {
            get
            {
                return new Vector2(Source.Width / 2, Source.Height / 2);
            }
        }
        /// <summary>
        /// Drawing with an origin places that origin at the rectangle's position. Destination is
        /// therefore shifted by half the sprite size, scaled by Main.cameraZoom, so a rotated
        /// sprite stays where the unrotated one would be drawn.
        /// </summary>
        public Rectangle DestinationRotate
        {
            get
            {
                return new Rectangle((int)(Destination.X + ((Width / 2) * Main.cameraZoom)), (int)(Destination.Y + (Height / 2) * Main.cameraZoom), Destination.Width, Destination.Height);
            }
        }
        /// <summary>
        /// The current animation cell in the sheet, as last written by currentAnimationFrame.
        /// </summary>
        public Rectangle Source
        {
            get
            {
                return new Rectangle(TexturePositionX, TexturePositionY, TextureWidth, TextureHeight);
            }
        }
        /// <summary>
        /// Centre of the hit box, not of the full sprite, with half sizes rounded down.
        /// </summary>
        public Vector2 hitBoxCenter
        {
            get
            {
                return new Vector2(hitBox.X + hitBox.Width / 2, hitBox.Y + hitBox.Height / 2);
            }

        }
        
    }
}

/*
 * Draws an on-screen helper character that can be hurt and killed. The currentLife override
 * switches animation and health for each state, doHurt subtracts damage and picks a random reply,
 * and Update runs the shared timers so hurt states expire and a dead Snippy turns invisible after
 * its death delay. Draw shows it at the top centre of the camera with its message in a grey box,
 * tinted by statedColor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MooXna
{
    public class Snippy : MooEntity
    {
        public string message = "";

        public Snippy()
        {
            sprite = new Sprite(new Rectangle(0, 0, 128, 128), new Rectangle(0, 0, 128, 128), 128 * 2, 128 * 2);
            sprite.currentAnimation = Sprite.Animations.snippyNormal;
        }

        /// <summary>
        /// Side effects run before the new value is stored, so the Active case still sees the old
        /// state: returning from TakingDamage keeps the reduced health, any other way in refills it
        /// to 100. The Invisible case also covers FadeIn, Stillborn, OutOfBounds and Alive, which
        /// share its value; states without a case only change the value.
        /// </summary>
        public override MooEntity.LifeState currentLife
        {
            get { return pCurrentLife; }
            set
            {
                if (pCurrentLife != value)
                {
                    switch (value)
                    {
                        case LifeState.Active:
                            if (pCurrentLife != LifeState.TakingDamage)
                            {
                                lifeMeter = 100;
                            }
                            sprite.currentAnimation = Sprite.Animations.snippyNormal;
                            break;
                        case LifeState.TakingDamage:
                            sprite.currentAnimation = Sprite.Animations.snippyHurt;
                            // While this 0.25 s hurt timer runs, doHurt ignores further damage.
                            delayHurtTime = 0.25;
                            break;
                        case LifeState.Invisible:
                            sprite.currentAnimation = Sprite.Animations.snippyInvisible;
                            MooGame.boolDebugInfo = false;
                            lifeMeter = 0;
                            break;
                        case LifeState.Dead:
                            sprite.currentAnimation = Sprite.Animations.snippyDead;
                            MooGame.boolDebugInfo = false;
                            lifeMeter = 0;
                            // Update turns Dead into Invisible once this 5 s delay has counted
                            // down.
                            delayDeath = 5;
                            break;
                    }
                    pCurrentLife = value;
                }
            }
        }

        public override void Update(double elapsed)
        {
            UpdateTimerVariables(elapsed);
            sprite.doAnimation(elapsed);

            // UpdateTimerVariables runs first, so this check sees the death delay already reduced
            // for this frame.
            if (currentLife == LifeState.Dead && delayDeath <= 0)
            {
                currentLife = LifeState.Invisible;
            }
        }
        public override void Draw(SpriteBatch theSpriteBatch, double elapsed)
        {
            if (currentLife != LifeState.Invisible)
            {
                string msgstring;
                // The backdrop is sized from the measured text scaled by DisplayMultiplierReverse,
                // the same scale the string is drawn with, so box and text match.
                if (message.Length > 0)
                {
                    msgstring = "Snippy says:\n" + message;
                    theSpriteBatch.Draw(Main.texturePixel, new Rectangle(Main.CameraPos.Width / 2, 1, (int)(Main.fontMedium.MeasureString(msgstring).X * MooSettings.DisplayMultiplierReverse), (int)(Main.fontMedium.MeasureString(msgstring).Y * MooSettings.DisplayMultiplierReverse)), new Color(150, 150, 150, 150));
                    theSpriteBatch.DrawString(Main.fontMedium, msgstring, new Vector2(Main.CameraPos.Width / 2 + 1, 0), Color.White, 0, new Vector2(0.0f, 0.0f), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1.0f);
                }
                theSpriteBatch.DrawString(Main.fontMediumBold, "Snippy", new Vector2(Main.CameraPos.Width / 2 + 1 - 128, 118), Color.Blue, 0, new Vector2(0.0f, 0.0f), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1.0f);
                theSpriteBatch.DrawString(Main.fontSmall, "Press G to disable\nPress H to hurt\nPress F2 to toggle debug info", new Vector2(Main.CameraPos.Width / 2 + 1 - 128, 148), Color.Blue, 0, new Vector2(0.0f, 0.0f), MooSettings.DisplayMultiplierReverse, SpriteEffects.None, 1.0f);
                theSpriteBatch.Draw(Main.textureSnippy, new Rectangle(Main.CameraPos.Width / 2 - 128, 0, 128, 128), sprite.Source, statedColor);
            }
        }
        public override void Reset() {
            throw new System.Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Clears the debug flag and message on every call, even when the hit is ignored. Damage
        /// lands only when no hurt timer runs and Snippy is neither Dead nor Invisible: 100 health
        /// and 30 damage leaves 70, a reply and state tempState, while 120 damage leaves -20 and
        /// Dead.
        /// </summary>
        public override void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, MooSettings.killType tempKillType)
        {
            MooGame.boolDebugInfo = false;
            message = "";
            if (delayHurtTime <= 0 && currentLife != LifeState.Dead && currentLife != LifeState.Invisible)
            {
                lifeMeter -= damageAmount;
                if (lifeMeter <= 0)
                {
                    currentLife = LifeState.Dead;
                    message = "eep.";
                }
                else
                {
                    // Next(10) returns 0 to 9; five values pick a line and the other five leave
                    // the message empty.
                    switch (Main.randomizer.Next(10))
                    {
                        case 0:
                            message = "Why would you do that???";
                            break;
                        case 1:
                            message = "Tell my wife I love her.";
                            break;
                        case 2:
                            message = "If you kill me now, you'll never find out where I hid the gold!";
                            break;
                        case 3:
                            message = "Oh god, I have a family!";
                            break;
                        case 4:
                            message = "Why are you hurting me? I just want to love you.";
                            break;
                        default:
                            message = "";
                            break;
                    }
                    currentLife = tempState;
                }
            }
        }
    }
}

/*
 * Holds the state shared by every game entity: life and action states, damage and effect timers,
 * health, colour and cached network packets. Subclasses implement Update, Draw, Reset and doHurt,
 * and Snippy, for one, calls UpdateTimerVariables from Update so timers count down and timed
 * states go back to Active. Changes to life, action and health raise boolStatusChangedSinceUpdate,
 * and boolPositionChangedSinceUpdate reports whole-pixel movement, so callers can tell when new
 * status or position data exists. The colour properties turn team, health and life state into
 * tints for drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static MooXna.Packets;

namespace MooXna
{
    public abstract class MooEntity
    {
        public string status;
        /// <summary>
        /// Starts true, so the first check after construction reports a change; the lifeMeter,
        /// currentLife and currentAction setters raise it again only when the value actually
        /// differs.
        /// </summary>
        public bool boolStatusChangedSinceUpdate = true;
        /// <summary>
        /// The last four names are aliases of value 0, so they compare equal to Invisible and
        /// neither comparisons nor switch cases can tell the five apart.
        /// </summary>
        public enum LifeState
        {
            Invisible = 0,
            Active = 1,
            Dead = 2,
            TakingDamage = 3,
            Frozen = 4,
            ridingVehicle = 5,
            trippingBalls = 6,
            Invulnerable = 7,
            TakingFakeDamage = 8,
            OnFire = 9,
            FadeIn = Invisible,
            Stillborn = Invisible,
            OutOfBounds = Invisible,
            Alive = Invisible,
        };
        public enum ActionStates{stopped = 0,moving = 1,jumping=2,falling=3,ducking=4}
        
        MooSettings.PerkTypes pPerk = MooSettings.PerkTypes.None;
        public MooSettings.PerkTypes perk
        {
            get { return pPerk; }
            set { pPerk = value; }
        }

        /// <summary>
        /// Records which player last applied the Fire tap to this entity; its playerID stays -1
        /// until Tap is called.
        /// </summary>
        public MooTap tapFire = new MooTap(MooTap.TapType.Fire);

        public InstancePacket cachedPositionPacket;
        public InstancePacket cachedPositionBumpPacket;
        public InstancePacket cachedStatusPacket;
        /// <summary>
        /// Binds each cached packet that has data, taking Program.lockCachePacket separately for
        /// each one, so another holder of that lock can run between the three binds.
        /// </summary>
        protected void UpdateNetworkPacket()
        {
            if (cachedPositionPacket.hasData)
            {
                lock (Program.lockCachePacket)
                {
                    cachedPositionPacket.BindFromCache();
                }
            }

            if (cachedPositionBumpPacket.hasData)
            {
                lock (Program.lockCachePacket)
                {
                    cachedPositionBumpPacket.BindFromCache();
                }
            }

            if (cachedStatusPacket.hasData)
            {
                lock (Program.lockCachePacket)
                {
                    cachedStatusPacket.BindFromCache();
                }
            }
        }


        public double pConstJumpSpeed = 750;
        /// <summary>
        /// With the Jump perk the getter returns 1.25 times the base, e.g. 750 gives 937.5; the
        /// setter always stores the unscaled base.
        /// </summary>
        public double constJumpSpeed
        {
            get
            {
                if (perk == MooSettings.PerkTypes.Jump)
                {
                    return pConstJumpSpeed * 1.25;
                }
                else
                {
                    return pConstJumpSpeed;
                }
            }
            set
            {
                pConstJumpSpeed = value;
            }
        }

        protected LifeState pCurrentLife;
        protected ActionStates pCurrentAction;

        protected double prevVX = 0;
        protected double prevVy = 0;
        protected Vector2 prevPosition = new Vector2(0,0);

        protected double delayFreezeTime = 0;
        protected double delayFireTime = 0;
        protected double delayTranqTime = 0;
        protected double delayDeath = 0;
        protected double constMoveSpeed;
        protected double constAccMove;
        protected double constDecMove;
        public double delayHurtTime = 0;
        public double delayFakeHurtTime = 0;
        public double delayInvulnerable = 0;
        public double delayUseKey = 0;
        public double delayWeaponSwitch = 0;

        public const double constGravity = 1200;

        public string name = "";
        public Sprite sprite;
        double pLifeMeter;
        /// <summary>
        /// Setting the same value leaves the change flag alone; any different value, including a
        /// negative one after damage, is stored and raises it.
        /// </summary>
        public double lifeMeter
        {
            get
            {
                return pLifeMeter;
            }
            set
            {
                if (pLifeMeter != value)
                {
                    pLifeMeter = value;
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }
		public double mass;
        
        Color pColor = Color.White;
        /// <summary>
        /// While team is not None the colour from MooGame.teamColor is returned and the stored
        /// colour is ignored, though the setter still saves it.
        /// </summary>
        public Color color
        {
        	get {
				if (team != MooSettings.Team.None)
					return MooGame.teamColor(team);
				return pColor;
        	}
        	set {
        		pColor = value;
        	}
        }
        public MooSettings.Team team = MooSettings.Team.None;

        public abstract void Update(double elapsed);
        public abstract void Draw(SpriteBatch theSpriteBatch, double elapsed);
        public abstract void Reset();
        public abstract void doHurt(double damageAmount, int attackerID, string messageIfDead, LifeState tempState, MooSettings.killType tempKillType);

        /// <summary>
        /// Compares truncated whole-number position and velocity with the last values recorded, and
        /// updates those only when a change is reported, so slow drift adds up: X going 10.2 then
        /// 10.9 reports false, and a later 11.1 reports true against the stored 10.2.
        /// </summary>
        public virtual bool boolPositionChangedSinceUpdate()
        {
            if (((int)sprite.Position.X) != ((int)prevPosition.X) || ((int)sprite.Position.Y) != ((int)prevPosition.Y) || ((int)sprite.vX) != ((int)prevVX) || ((int)sprite.vY) != ((int)prevVy))
            {
                prevVX = sprite.vX;
                prevVy = sprite.vY;
                prevPosition = sprite.Position;
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual LifeState currentLife
        {
            get
            {
                return pCurrentLife;
            }
            set
            {
                if (pCurrentLife != value)
                {
                    pCurrentLife = value;
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }

        public virtual ActionStates currentAction
        {
            get
            {
                return pCurrentAction;
            }
            set
            {
                if (pCurrentAction != value)
                {
                    pCurrentAction = value;
                    boolStatusChangedSinceUpdate = true;
                }
            }
        }

        /// <summary>
        /// Final velocity of body 1 after a one-dimensional elastic collision with body 2; with
        /// equal masses it returns v2, so the bodies swap velocities. If m1 + m2 is zero the double
        /// division gives NaN or infinity.
        /// </summary>
        protected static double collision(double v1, double m1, double v2, double m2)
        {
            return (v1 * ((m1 - m2) / (m1 + m2))) + (v2 * ((2 * m2) / (m1 + m2)));
        }
        /// <summary>
        /// Final velocity of body 2 after the same collision, with v2 its velocity before impact;
        /// with equal masses it returns v1. For v1 = 10, m1 = 1, v2 = 0, m2 = 3 it gives 5, while
        /// collision gives -5.
        /// </summary>
        public static double collisionB(double v1, double m1, double v2, double m2)
        {
            return (v1 * ((2 * m1) / (m1 + m2))) - (v2 * ((m1 - m2) / (m1 + m2)));
        }

        /// <summary>
        /// Thresholds are checked in order: 33 or less red, 66 or less yellow, above 100 aqua,
        /// otherwise lime; e.g. 50 is yellow, 80 lime, 120 aqua.
        /// </summary>
        protected Color healthBarColor
        {
            get
            {
                if (lifeMeter <= 33.0)
                    return Color.Red;
                else if (lifeMeter <= 66.0)
                    return Color.Yellow;
                else if (lifeMeter > 100.0)
                {
                    return Color.Aqua;
                }
                return Color.Lime;
            }
        }

        /// <summary>
        /// Tints the sprite by life state; states with no branch, including Active and Dead, fall
        /// back to color, which already applies the team colour.
        /// </summary>
        protected Color statedColor
        {
            get
            {
                if (currentLife == LifeState.Frozen)
                {
                    return Color.Aquamarine;
                }
                else if (currentLife == LifeState.TakingDamage)
                {
                    return Color.Red;
                }
                else if (currentLife == LifeState.OnFire)
                {
                    return Color.Orange;
                }
                else if (currentLife == LifeState.trippingBalls)
                {
                    return Color.Lime;
                }
                else if (currentLife == LifeState.Invulnerable)
                {
                    // Millisecond / 10 changes every 10 ms, so the alpha switches between 0 and
                    // 128 every 10 ms and the entity blinks.
                    if (System.DateTime.Now.Millisecond / 10 % 2 == 0)
                    {
                        return new Color(color.R, color.G, color.B, (byte)0);
                    }
                    else
                    {
                        return new Color(color.R, color.G, color.B, (byte)128);
                    }
                }
                else
                {
                    return color;
                }
            }
        }

        /// <summary>
        /// Each timer counts down by elapsed only while still positive, so it ends at most one step
        /// below zero, e.g. 0.1 left with elapsed 0.25 ends at -0.15. The state returns below go
        /// through the currentLife property, so an override such as Snippy's setter runs for them.
        /// </summary>
        protected void UpdateTimerVariables(double elapsed)
        {
            if (delayUseKey > 0)
            {
                delayUseKey -= elapsed;
            }
            if (delayDeath > 0)
            {
                delayDeath -= elapsed;
            }
            if (delayHurtTime > 0)
            {
                delayHurtTime -= elapsed;
            }
            if (delayFakeHurtTime > 0)
            {
                delayFakeHurtTime -= elapsed;
            }
            if (delayInvulnerable > 0)
            {
                delayInvulnerable -= elapsed;
            }
            if (delayFreezeTime > 0)
            {
                delayFreezeTime -= elapsed;
            }
            if (delayFireTime > 0)
            {
                delayFireTime -= elapsed;
            }
            if (delayTranqTime > 0)
            {
                delayTranqTime -= elapsed;
            }
            if (delayWeaponSwitch > 0)
            {
                delayWeaponSwitch -= elapsed;
            }

            // When the hurt timer runs out while fire time remains, the state moves to OnFire. It
            // writes the backing field directly, so it raises the status-changed flag itself.
            if (currentLife == LifeState.TakingDamage && delayHurtTime <= 0 && delayFireTime > 0)
            {
                sprite.animationFire = true;
                pCurrentLife = LifeState.OnFire;
                boolStatusChangedSinceUpdate = true;
            }
            else if (currentLife == LifeState.TakingDamage && delayHurtTime <= 0)
            {
                currentLife = LifeState.Active;
            }

            // There is no timer check for OnFire here, so a state set to OnFire above stays until
            // other code changes it.
            if (currentLife == LifeState.TakingFakeDamage && delayFakeHurtTime <= 0)
            {
                currentLife = LifeState.Active;
            }
            if (currentLife == LifeState.Invulnerable && delayInvulnerable <= 0)
            {
                currentLife = LifeState.Active;
            }
            if (currentLife == LifeState.Frozen && delayFreezeTime <= 0)
            {
                currentLife = LifeState.Active;
            }
            if (currentLife == LifeState.trippingBalls && delayTranqTime <= 0)
            {
                currentLife = LifeState.Active;
            }
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace MooXna
{
    /// <summary>
    /// A vehicle that keeps the base class's default animations and sets only its handling, weapon
    /// and texture.
    /// </summary>
    public class vehiclePimplePig : Vehicle
    {
        public vehiclePimplePig(int x, int y)
            : base(x, y, 0.066d, 0.0625d, 0.882d, 0.867d)
        {
            // The constants below are the only tuning; the base class applies them, so changing
            // them changes handling without touching logic.
            this.mass = 2500;
            this.xOffset = 100;
            this.yOffset = 0;

            this.weaponIndex = 8;
            constMoveSpeed = 2000;
            constAccMove = 1500;
            constDecMove = 150;
            name = "Pimplepig";
            this.vehicleTex = Main.texturePimplePig;
        }
    }

    /// <summary>
    /// Airborne, fueled vehicle that swaps animations between stopped and running states.
    /// </summary>
    public class vehicleChopper : Vehicle
    {
        public vehicleChopper(int x, int y)
            : base(x, y, 0.066d, 0.0625d, 0.882d, 0.8d)
        {
            weaponIndex = 9;
            mass = 1000;
            xOffset = 100;
            yOffset = 0;
            boolFueled = true;

            constMoveSpeed = 1000;
            constAccMove = 500;
            constDecMove = 1500;
            constJumpSpeed = 1500;
            // Marks the chopper as airborne from construction, so it starts off the ground rules
            // that apply to land vehicles.
            airborne = true;

            // The stopped animation is set now so the sprite is valid before the first update
            // picks a state.
            this.sprite.currentAnimation = Sprite.Animations.vehicleChopperStopped;
            this.animationJump = Sprite.Animations.vehicleChopperOn;
            this.animationMoving = Sprite.Animations.vehicleChopperOn;
            this.animationStopped = Sprite.Animations.vehicleChopperStopped;
            this.animationRider = Sprite.Animations.playerInChopper;

            name = "Chopper";
            vehicleTex = Main.textureChopper;
        }
    }

}

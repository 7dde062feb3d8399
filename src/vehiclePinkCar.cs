/*
 * Configures the pink car as a heavy Vehicle: mass 3000, top speed 1400, its seat offset, name and
 * texture, with the base defaults otherwise.
 */
using Microsoft.Xna.Framework;


namespace MooXna
{
    public class vehiclePinkCar : Vehicle
    {
        public vehiclePinkCar(int x, int y)
            : base(x, y,.05,.05,.89,.67) 
        {
            mass = 3000;
            xOffset = 90;
            yOffset = -23;
            constMoveSpeed = 1400;
            constAccMove = 1000;
            constDecMove = 100;
            name = "Ol' Pinky";
            vehicleTex = Main.texturePinkCar;
        }
    }
}

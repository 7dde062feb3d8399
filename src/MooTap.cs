/*
 * Records which player last applied one kind of effect, such as Fire, to an entity: Tap stores
 * that player's id and Reset sets it back to -1, meaning none.
 */
namespace MooXna
{
    public class MooTap
    {
        public enum TapType
        {
            AirAttack,
            PendingExplosion,
            Momentum,
			tapTranq,
            Fire
        }
		public TapType type;
        public int playerID = -1;

        public MooTap(TapType tempType)
        {
            type = tempType;
        }

        public void Reset()
        {
            playerID = -1;
        }
        public void Tap(int tempPid)
        {
            playerID = tempPid;
        }
    }
}

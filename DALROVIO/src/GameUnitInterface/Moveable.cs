/*
 * Tells a unit when it leaves or enters a tile, and gives its speed.
 */
namespace DALROVIO.GameUnitInterface
{
	public interface Moveable
	{
		void ExitTile(int oldTilePosX, int oldTilePosY);
		void EnterTile(int newTilePosX, int newTilePosY);
		float MovementSpeed{get;}
	}
}

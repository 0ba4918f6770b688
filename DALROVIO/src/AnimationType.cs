/*
 * Lists the animation states a unit can be in, from none through dying.
 */
namespace DALROVIO
{
	public enum AnimationType
	{
		kNone,
		kIdle,
		kMovement,
		kAttack,
		kDie
	}
}

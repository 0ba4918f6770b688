/*
 * Exposes a unit's attack strength and attack range.
 */
namespace DALROVIO.GameUnitInterface
{
	public interface Attacker
	{
		float AttackStrength{get;}
		float AttackRange{get;}
	}
}

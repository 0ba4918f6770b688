/*
 * Lets a unit take damage, report its health and rank its hostility.
 */
namespace DALROVIO.GameUnitInterface
{
	public interface Damageable
	{
		bool IsDead();
		
		void ApplyDamage(GameUnit source,float damage);
		float MaxHp {get;}
		float Hp{get;}
		void OnAttack(GameUnit attacker);
		int HostilityRanking {get;}
	}
}

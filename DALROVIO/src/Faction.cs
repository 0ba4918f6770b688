/*
 * Names two unit sides as unsigned values, with the local user at zero.
 */
namespace DALROVIO
{
	public enum Faction : uint
	{
		kLocalUser=0x0000,
		kHostile=0x0100
	}
}

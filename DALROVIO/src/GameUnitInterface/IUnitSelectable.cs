namespace DALROVIO.GameUnitInterface
{
	/// <summary>
	/// Marks a unit that the player can select; SelectionManager leaves out every other unit.
	/// </summary>
	public interface IUnitSelectable
	{
	}
}

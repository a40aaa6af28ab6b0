namespace SELLELIN.Panels
{
	/// <summary>
	/// Order in which SquarePanel fills its cells: Column fills across each row before moving
	/// down, Row fills down each column before moving across.
	/// </summary>
	public enum PlacementOrder
	{
		Column,
		Row
	}
}

namespace SELLELIN.Controls
{
	/// <summary>
	/// Corner, edge centre or centre of a container that a point is measured from.
	/// </summary>
	public enum Origin
	{
		TopLeft,
		TopCenter,
		TopRight,
		CenterLeft,
		CenterCenter,
		CenterRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

	/// <summary>
	/// Side of the ItemSelector's track that the items (and the ticks' origin) are placed on.
	/// </summary>
	public enum ItemPlacement
	{
		Top_Left,
		Bottom_Right
	}
}

namespace SELLELIN.Tools
{
	/// <summary>
	/// A basic class that serves as a wrapper around items that are kept in
	/// the recycling collection.  When an item is added to the recycling collection
	/// a generation value associated with it is determined.  A higher generation
	/// value means that the item is less likely to be reused.  
	/// </summary>
	/// <typeparam name="T">The type of item that is being stored in the recycling collection.</typeparam>
	class RecycleItem<T>
	{
		public T Item { get; set; }
		/// <summary>
		/// Defaults to 0 until set. Higher means less likely to be reused.
		/// </summary>
		public int Generation { get; set; }
		public RecycleItem(T item)
		{
			Item = item;
		}

		public override string ToString()
		{
			// Shows only the generation, for example "Generation = 2".
			return string.Format("Generation = {0}", Generation);
		}
	}
}

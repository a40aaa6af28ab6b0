using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services {
	/// <summary>
	/// Represents a unique ID for a view.
	/// </summary>
	public class ViewID : IEquatable<ViewID> {

		/// <summary>
		/// The ID of this view ID.
		/// </summary>
		public Int32 ID { get; private set; }
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="id">What ID to store.</param>
		public ViewID(Int32 id) {
			ID = id;
		}

		/// <summary>
		/// Tests equality of this <see cref="ViewID"/> to another one by comparing IDs.
		/// </summary>
		/// <param name="other">Another <see cref="ViewID"/> to compare with.</param>
		/// <returns>True when their IDs are the same, false otherwise.</returns>
		public Boolean Equals(ViewID other) {
			// Throws on a null argument because other is dereferenced directly; Equals(Object) is
			// the null-tolerant path.
			return ID == other.ID;
		}
        /// <summary>
        /// Tests equality of this <see cref="ViewID"/>, or the provided object if it is not a <see cref="ViewID"/>.
        /// </summary>
        /// <param name="obj">The object to test for equality. This is turned into a <see cref="ViewID"/> if possible, otherwise, the default equality tester is used.</param>
        /// <returns>True when their IDs are the same, false otherwise or if the object is not a <see cref="ViewID"/> object.</returns>
        public override Boolean Equals(Object obj) {
			ViewID other = obj as ViewID;
			if (other != null)
				return (this.ID == other.ID);
			// A non-ViewID argument goes to reference equality, which is always false for a ViewID
			// instance compared with a different type.
			return base.Equals(obj);
		}
		/// <summary>
		/// Gets a hash code for this view ID based on the ID of this view ID.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode() {
			// Hash depends only on ID so it stays consistent with both Equals overloads for use as
			// a dictionary key.
			return ID.GetHashCode();
		}
	}
}

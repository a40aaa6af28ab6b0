namespace SELLELIN.ApplianceManager.ServiceImplementations.Navigation {
	/// <summary>
	/// The step a navigation is at; None when no navigation runs.
	/// </summary>
	public enum NavigationState {
		None,
		RequestNavigateAway,
		RequestNavigateOut,
		RequestNavigateIn,
		RequestNavigateTo,
		Navigating
	}
}

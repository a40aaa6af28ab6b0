/*
 * Moves between targets in a tree of navigation nodes and keeps back and forward stacks. Each
 * public navigation resolves a target, then runs on the UI thread under a lock. First the current
 * target is asked to leave. Next, nodes between it and the shared ancestor are asked to navigate
 * out, nodes down to the target are asked to navigate in, and finally the target itself is asked.
 * Only if all agree are the steps applied, the host shown the target and the history updated. Any
 * refusal resets the state and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using MvvmPearls.Threading;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ServiceImplementations.Navigation {
	public class NavigationController : INavigationController {
		//========================================================
		// PROPERTIES AND ACCESSORS
		//========================================================

		public INavigationHost Host { get; set; }
		public INavigationTarget Home { get; set; }

		public bool IsNavigating {
			// This is true during every phase of an attempt; CleanUpNavigation sets the state back
			// to None after completion or refusal.
			get { return m_state != NavigationState.None; }
		}

		public NavigationState NavigationState {
			get { return m_state; }
			private set { m_state = value; }
		}

		public INavigationTarget Current { get; private set; }

		public IEnumerable<INavigationTarget> BackHistory {
			get { return m_back; }
		}

		public IEnumerable<INavigationTarget> ForwardHistory {
			get { return m_forward; }
		}
		//========================================================
		// EVENTS DECLARATION
		//========================================================

		public event EventHandler<NavigationEventArgs> NavigatingAway;
		public event EventHandler<NavigationEventArgs> NavigationStarted;
		public event EventHandler<NavigationEventArgs> NavigationCompleted;

		//========================================================
		// CLASS FUNCTION DECLARATIONS
		//========================================================

		public bool Navigate(IAppliance appliance) {
			// Only direct children of Home are searched, matching an ApplianceNavTarget whose view
			// model's Model == the given appliance; with no match the result is false.
			foreach( var screen in Home.Children ) {
				var applnav = screen as ApplianceNavTarget;
				if( applnav != null ) {
					if( applnav.ViewModel.Model == appliance ) {
						return Navigate(screen);
					}
				}
			}
			return false;
		}

		public bool Navigate(NavigationPath path) {
			ServicesContainer.Log.Write(SELLELIN.AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Navigate(path) [" + path + "]");
			INavigationTarget startNode = null;

			if( path.IsAbsolute ) {
				// An absolute path must start with the Home segment, which is consumed here so
				// walking begins at Home's children.
				if( Home == null || path.Current != "Home" ) {
					return false;
				}
				startNode = Home;
				path = path.Next;
			}
			else {
				startNode = Current;
			}

			// Walking stops at the first segment that cannot be followed, and navigation goes to
			// the deepest node reached, e.g. Home/A/Missing/B ends at A.
			while( path != null ) {
				if( path.UpLevel ) {
					if( startNode.Parent == null )
						break;
					startNode = startNode.Parent;
				}
				else {
					var child = startNode.Children.FirstOrDefault(c => c.Name == path.Current);
					if( child == null )
						break;
					startNode = child;
				}
				path = path.Next;
			}
			return Navigate(startNode);
		}

		public bool Navigate(INavigationTarget target) {
			ServicesContainer.Log.Write(SELLELIN.AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Navigate(target) [" + target.Description + "]");
			return Navigate(target, UpdateHistory);
		}

		public bool Back() {
			// Peek, not Pop, is used here: the entry stays on the stack until Back_UpdateHistory
			// runs, so a refused navigation leaves history unchanged.
			return m_back.Any() && Navigate(m_back.Peek(), Back_UpdateHistory);
		}

		public bool Forward() {
			return m_forward.Any() && Navigate(m_forward.Peek(), Forward_UpdateHistory);
		}

		//========================================================
		// PRIVATE AND PROTECTED MEMBER FUNCTIONS
		//========================================================

		bool Navigate(INavigationTarget target, Action updateHistory) {
			lock( m_lock ) {
				var tsc = new System.Threading.Tasks.TaskCompletionSource<bool>();
				// The caller blocks until the UI-thread work sets the result; the lock keeps a
				// second caller from overwriting m_target and the path fields mid-attempt.
				Execute.OnUIThread(() => {
					var res = Nav(target, updateHistory);
					tsc.SetResult(res);
				});
				tsc.Task.Wait();
				return tsc.Task.Result;
			}
		}

		bool Nav(INavigationTarget target, Action updateHistory) {
			m_target = target;
			m_historyFunc = updateHistory;
			// The common ancestor splits the move: nodes below it on the current side are left,
			// and nodes below it on the target side are entered.
			m_commonRoot = TreeUtility.FindCommonAncestor(Current, m_target, node => node.Parent);
			//
			// do we already have a current target
			//
			if( Current != null ) {
				//
				//request to navigate away
				//
				if( !NavAway() ) {
					return false;
				}
				//
				// request to navigate out of all
				//
				if( !NavOut() ) {
					return false;
				}
			}
			else {
				// With no current target there is nothing to leave, but ApplyNav still enumerates
				// this field.
				m_navOutPath = Enumerable.Empty<INavigationTarget>();
			}
			//
			//request to navigate into all
			//
			if( !NavIn() ) {
				return false;
			}
			//
			//request to navigate to
			//
			if( !NavTo() ) {
				return false;
			}
			ApplyNav();
			return true;
		}

		bool NavAway() {
			NavigationState = NavigationState.RequestNavigateAway;
			if( Current.RequestNavigateAway() ) {
				return true;
			}
			// On refusal, the pending target and history action are cleared so nothing from this
			// attempt is applied later.
			CleanUpNavigation();
			return false;
		}

		bool NavOut() {
			NavigationState = NavigationState.RequestNavigateOut;
			BuildNavOutPath();
			foreach( var item in m_navOutPath ) {
				if( !item.RequestNavigateOut() ) {
					CleanUpNavigation();
					return false;
				}
			}
			return true;
		}

		void BuildNavOutPath() {
			m_navOutPath = TreeUtility.PathToParent(Current, m_commonRoot, node => node.Parent);
			if( m_commonRoot != null ) {
				//
				//remove the last element as it is the same in both paths and returns the correct level we should start navigating in node
				//
				m_navOutPath = m_navOutPath.Take(m_navOutPath.Count() - 1);
			}
		}

		bool NavIn() {
			NavigationState = NavigationState.RequestNavigateIn;
			BuildNavInPath();
			foreach( var item in m_navInPath ) {
				if( !item.CanNavigateIn() ) {
					CleanUpNavigation();
					return false;
				}
			}
			return true;
		}

		void BuildNavInPath() {
			// The path is reversed so that nodes are entered from the top down; the common root
			// then comes first and, being already entered, is skipped.
			m_navInPath = TreeUtility.PathToParent(m_target, m_commonRoot, node => node.Parent).Reverse();
			if( m_commonRoot != null ) {
				m_navInPath = m_navInPath.Skip(1);
			}
		}

		bool NavTo() {
			NavigationState = NavigationState.RequestNavigateTo;
			if( m_target.CanNavigateTo() ) {
				return true;
			}
			CleanUpNavigation();
			return false;
		}

		void ApplyNav() {
			// No node can refuse from here; the order is away, then out bottom-up, then in
			// top-down, then the target.
			NavigationState = NavigationState.Navigating;
			//
			//away first
			//
			if( Current != null ) {
				NavigatingAway.Raise(this, new NavigationEventArgs(Current));
				Current.NavigateAway();
			}
			//
			//out
			//
			m_navOutPath.ForEach(node => node.NavigateOut());
			//
			//in
			//
			m_navInPath.ForEach(node => node.NavigateIn());
			//
			//running
			//
			NavigationStarted.Raise(this, new NavigationEventArgs(m_target));
			INavigationTarget destination = m_target;
			destination.NavigateTo();
			Host.NavigateTo(destination);
			// History runs after the host shows the target, so Current still names the old target
			// during NavigatingAway and NavigationStarted. It must run before CleanUpNavigation,
			// because UpdateHistory reads m_target.
			m_historyFunc();
			CleanUpNavigation();
			NavigationCompleted.Raise(this, new NavigationEventArgs(destination));
		}

		void CleanUpNavigation() {
			m_target = null;
			m_historyFunc = null;
			NavigationState = NavigationState.None;
		}

		void UpdateHistory() {
			// Any navigation that is not Back or Forward discards forward history.
			m_forward.Clear();
			if( Current != null ) {
				m_back.Push(Current);
			}
			Current = m_target;
		}

		void Back_UpdateHistory() {
			if( Current != null ) {
				m_forward.Push(Current);
			}
			// The popped entry is the same one Back peeked and navigated to.
			Current = m_back.Pop();
		}

		void Forward_UpdateHistory() {
			if( Current != null ) {
				m_back.Push(Current);
			}
			Current = m_forward.Pop();
		}

		//========================================================
		// INTERNAL AND PRIVATE MEMBERS
		//========================================================
		INavigationTarget m_commonRoot;
		IEnumerable<INavigationTarget> m_navOutPath;
		IEnumerable<INavigationTarget> m_navInPath;
		NavigationState m_state = NavigationState.None;
		INavigationTarget m_target;
		Action m_historyFunc;
		/// <summary>
		/// The top of each stack is the next target for Back or Forward respectively.
		/// </summary>
		Stack<INavigationTarget> m_back = new Stack<INavigationTarget>();
		Stack<INavigationTarget> m_forward = new Stack<INavigationTarget>();
		object m_lock = new object();
	}
}

/*
 * Lets the user drag a new connection out of a map element. StartMove adds a provisional entry
 * whose fixed end is the element, DoMove moves its free end with the pointer, and FinishMove
 * hit-tests the drop point, then either attaches the entry or takes it back out. AdjustInput picks
 * the direction: when true the element is the output end and the user drags the input end,
 * otherwise the reverse. Entry and Collection are set in StartMove and used by every later call,
 * so StartMove has to run first.
 */
using System;
using Newtonsoft.Json;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Media;
using SELLELIN.Tools.Services;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class CreateElemConnectAction : ElementAction
	{
		#region Public fields

		public bool AdjustInput { get; private set; }

		#endregion

		#region Controlled Accessors

		/// <summary>
		/// Connect item found under the drop point by GetHit; StartMove clears it so FinishMove
		/// only sees a hit from this drag.
		/// </summary>
		private IConnectItem m_hit;

		#endregion
		#region Private fields

		private MapEntryViewModel Entry { get; set; }
		private IList<MapEntryViewModel> Collection { get; set; }

		#endregion
		#region Init

		public CreateElemConnectAction(View.Mapper mapper, MapElementView view, MapElementViewModel elem, bool adjustInput) :
			base(mapper, view, elem)
		{
			AdjustInput = adjustInput;
		}

		#endregion

		public override void StartMove(Point startPoint)
		{
			VerifyNotComplete();
			OnStarted ();
			m_hit = null;

			MapEntry entry = new MapEntry();
			Entry = new MapEntryViewModel(entry)
			{
				RightToLeftMap = Map.RightToLeftMap
			};

			MapColumn column;
			// With AdjustInput the entry goes into the column facing the element's input side with
			// the element as its output end; otherwise it goes into the output-facing column with
			// the element as its input end.
			if (AdjustInput)
			{
				column = Element.Column.GetFacingConnections (Facing.INPUT);
				Collection = Map.GetEntryCollection (column);
				Entry.Output = Element;
			}
			else
			{
				column = Element.Column.GetFacingConnections (Facing.OUTPUT);
				Collection = Map.GetEntryCollection (column);
				Entry.Input = Element;
			}
			Entry.Column = column;
			Collection.Add(Entry);
			Map.DeselectAll();
			Map.SetSelected(Entry,true);

			if (AdjustInput)
			{
				Entry.AdjustingInput = true;
			}
			else
			{
				Entry.AdjustingOutput = true;
			}
			// Locked to this action and raised to ZOrder 1 while it is being dragged; FinishMove
			// undoes both whatever the outcome.
			Entry.LockView (this);
			Entry.ZOrder = 1;
		}

		public override void DoMove(Point curPoint)
		{
			VerifyNotComplete();
			curPoint = Mapper.GetRelativePoint(curPoint);
			if (Entry != null)
			{
				// Only the free end follows the pointer: StartPoint while the input is adjusted,
				// EndPoint otherwise.
				if (AdjustInput)
				{
					Entry.StartPoint = curPoint;
				}
				else
				{
					Entry.EndPoint = curPoint;
				}
			}
		}

		public override void FinishMove(Point endPoint)
		{
			VerifyNotComplete();
			endPoint = Mapper.GetRelativePoint(endPoint);

			// FilterHits lets only IConnectItemView visuals reach GetHit, which stops at the first
			// one that carries a connect item.
			VisualTreeHelper.HitTest (Mapper,
				FilterHits,
				GetHit,
				new PointHitTestParameters (endPoint));

			if (m_hit != null)
			{
				string message = "";
				if (AdjustInput)
				{
					if (Map.ValidateConnection (m_hit, Entry.Output, true, out message))
					{
						// A valid connection can still return a message, shown as a type
						// conversion warning; the user is asked only if there is both a message
						// and a query service, and declining leaves Complete false.
						if (string.IsNullOrEmpty (message) || Map.QueryBehavior.QueryService == null || 
                            Map.QueryBehavior.QueryService.Query(QueryType.INFO, "Type Conversion Warning", 
                            $"Warning: {message}{Environment.NewLine}Proceed with connection?"))

						{
							Entry.Input = m_hit;
							Entry.Attach ();
							Complete = true;
						}
					}
					else
					{
						Map.NotifyBehavior.OnNotify (false, "Connection Failed", message);
					}
				}
				else
				{
					// ValidateConnection takes the input end first, so here the dropped-on item is
					// passed second as the output.
					if (Map.ValidateConnection (Entry.Input, m_hit, true, out message))
					{
						if (string.IsNullOrEmpty (message) || Map.QueryBehavior.QueryService == null || 
                            Map.QueryBehavior.QueryService.Query(QueryType.INFO, "Type Conversion Warning", 
                            $"Warning: {message}{Environment.NewLine}Proceed with connection?"))
						{
							Entry.Output = m_hit;
							Entry.Attach ();
							Complete = true;
						}
					}
					else
					{
						Map.NotifyBehavior.OnNotify (false, "Connection Failed", message);
					}
				}

			}

			// A missed, rejected or declined drop takes the provisional entry back out of its
			// collection.
			if (!Complete)
			{
				Collection.Remove(Entry);
			}

			if (AdjustInput)
			{
				Entry.AdjustingInput = false;
			}
			else
			{
				Entry.AdjustingOutput = false;
			}

			Entry.UnlockView (this);
			Entry.ZOrder = 0;
			Mapper.Refresh ();
			OnFinished ();
		}

		/// <summary>
		/// Other visuals are skipped but their children are still searched; a connect item view is
		/// tested itself without descending into it.
		/// </summary>
		HitTestFilterBehavior FilterHits (DependencyObject o)
		{
			if (o is IConnectItemView)
			{
				return HitTestFilterBehavior.ContinueSkipChildren;
			}
			return HitTestFilterBehavior.ContinueSkipSelf;
		}

		/// <summary>
		/// Because of FilterHits the cast always finds a connect item view here; views without a
		/// ConnectItem are passed over.
		/// </summary>
		HitTestResultBehavior GetHit(HitTestResult result)
		{
			IConnectItem item = (result.VisualHit as IConnectItemView).ConnectItem;
			if (item != null)
			{
				m_hit = item;
				return HitTestResultBehavior.Stop;
			}
			return HitTestResultBehavior.Continue;
		}

		protected override void OnUndo ()
		{
			if (this.ConstEdited)
			{
				Undo ();
			}
			else
			{
				Collection.Remove(Entry);
			}
		}

		protected override void OnRedo ()
		{
			if (this.ConstEdited)
			{
				Redo ();
			}
			else
			{
				Collection.Add(Entry);
			}
		}

		/// <summary>
		/// The entry is disposed only when it was undone, and so is out of the map, and ConstEdited
		/// is not set.
		/// </summary>
		public override void Dispose()
		{
			if (Undone && !this.ConstEdited)
			{
				Entry.Dispose ();
			}
			base.Dispose();
		}

	}
}

/*
 * Creates a connection by dragging from a given connect item, using the same start, move and
 * finish cycle as the element version. StartMove adds a new entry to the collection of the item's
 * map item column facing the chosen side and fixes one end to the item; DoMove drags the other
 * end; FinishMove validates whatever lies under the drop point and keeps or discards the entry.
 * Entry and Collection exist only after StartMove, which every later call relies on, and undo and
 * redo just remove or re-add that entry.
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
	public class CreateParamConnectAction : MouseMapAction
	{
		#region Public fields

		public bool AdjustInput { get; private set; }

		/// <summary>
		/// The end that stays fixed during the drag; its MapItem's column decides which entry
		/// collection receives the new connection.
		/// </summary>
		public IConnectItem ConnectItem { get; private set; }

		#endregion

		#region Controlled Accessors

		/// <summary>
		/// Set by GetHit during FinishMove's hit test; reset in StartMove so only this drop counts.
		/// </summary>
		private IConnectItem m_hit;

		#endregion
		#region Private fields

		private MapEntryViewModel Entry { get; set; }
		private IList<MapEntryViewModel> Collection { get; set; }

		#endregion
		#region Init

		public CreateParamConnectAction(View.Mapper mapper, IConnectItem item, bool adjustInput) : 
            base(mapper)
		{
			ConnectItem = item;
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
			if (AdjustInput)
			{
                // Adjusting the input means the fixed item is the output, so the entry lives in
                // the input-facing column; the else branch mirrors this.
                column = ConnectItem.MapItem.Column.GetFacingConnections(Facing.INPUT);
                Collection = Map.GetEntryCollection (column);
				Entry.Output = ConnectItem;
			}
			else
			{
                column = ConnectItem.MapItem.Column.GetFacingConnections(Facing.OUTPUT);
                Collection = Map.GetEntryCollection (column);
				Entry.Input = ConnectItem;
			}
			Entry.Column = column;
			Collection.Add(Entry);
			// Selection is reduced to the new entry alone.
			Map.DeselectAll();
            Map.SetSelected(Entry, true);

			if (AdjustInput)
			{
				Entry.AdjustingInput = true;
			}
			else
			{
				Entry.AdjustingOutput = true;
			}
			Entry.LockView (this);
			Entry.ZOrder = 1;
		}

		public override void DoMove(Point curPoint)
		{
			VerifyNotComplete();
			curPoint = Mapper.GetRelativePoint(curPoint);
			// Moves the loose end: StartPoint for a dragged input, EndPoint for a dragged output,
			// both in mapper-relative coordinates.
			if (AdjustInput)
			{
				Entry.StartPoint = curPoint;
			}
			else
			{
				Entry.EndPoint = curPoint;
			}
		}

		public override void FinishMove(Point endPoint)
		{
			VerifyNotComplete();
            endPoint = Mapper.GetRelativePoint(endPoint);

            // Only IConnectItemView visuals are tested and the search stops at the first one with
            // a connect item.
            VisualTreeHelper.HitTest(Mapper,
				FilterHits,
				GetHit,
				new PointHitTestParameters(endPoint));

			if (m_hit != null)
			{
				string message = "";
				if (AdjustInput)
				{
					if (Map.ValidateConnection (m_hit, Entry.Output, true, out message))
                    {
						// No message, or no query service, means the connection is made straight
						// away; otherwise the warning is shown and the user's answer decides.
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
					// Arguments are input then output, so the fixed item comes first and the hit
					// second.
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

			// Without a completed connection the entry is removed again; the reset of flags, lock
			// and ZOrder below runs either way.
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
		/// Non-matching visuals are skipped while their children are still searched; a matching
		/// view is tested but not its children.
		/// </summary>
		HitTestFilterBehavior FilterHits (DependencyObject o)
		{
			if (o is IConnectItemView)
			{
				return HitTestFilterBehavior.ContinueSkipChildren;
			}
			return HitTestFilterBehavior.ContinueSkipSelf;
		}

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

		/// <summary>
		/// Undo and redo move the same entry instance out of and back into Collection.
		/// </summary>
		protected override void OnUndo ()
		{
			Collection.Remove(Entry);
		}

		protected override void OnRedo ()
		{
			Collection.Add(Entry);
		}

		/// <summary>
		/// An undone entry is no longer in the map and is disposed here.
		/// </summary>
		public override void Dispose()
		{
			if (Undone)
			{
				Entry.Dispose ();
			}
			base.Dispose();
		}

	}
}

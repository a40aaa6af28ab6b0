/*
 * Base class for map actions driven by mouse input on the Mapper view. It keeps the view and
 * passes its ViewModel to the base action. It offers empty virtual handlers for move, click,
 * double-click and right-click that subclasses override as needed. The Started and Finished events
 * let subclasses tell listeners when an interaction begins and ends.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using System;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public abstract class MouseMapAction : BaseMapAction
	{
        #region Events
        public event Action<object> Started;
        protected void OnStarted()
        {
            // The null check covers an event that has no subscribers.
            if (Started != null)
            {
                Started(this);
            }
        }

        public event Action<object> Finished;
        protected void OnFinished()
        {
            if (Finished != null)
            {
                Finished(this);
            }
        }
        #endregion
        
        #region Properties

		public View.Mapper Mapper { get; private set; }

		#endregion

		#region Construction
		public MouseMapAction(View.Mapper mapper)
            : base(mapper.ViewModel)
        {
            Mapper = mapper;
        }
        #endregion

        #region Methods
        public virtual void StartMove(Point startPoint) { }
        public virtual void DoMove(Point curPoint) { }
        public virtual void FinishMove(Point endPoint) { }
        public virtual void Click(Point endPoint) { }
        public virtual void DoubleClick(Point endPoint) { }
        /// <summary>
        /// Subclasses report right-click support by overriding this; the default is false.
        /// </summary>
        public virtual bool HandlesRightClick => false;
        public virtual void RightClick(Point endPoint) { }
        #endregion
    }
}

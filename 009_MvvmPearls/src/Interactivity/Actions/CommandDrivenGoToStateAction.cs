/*
 * A GoToStateAction whose target state name comes from the invoke parameter instead of a fixed
 * StateName, and which always uses transitions.
 */
using System;
using System.Windows;
using Microsoft.Expression.Interactivity.Core;

namespace MvvmPearls.Interactivity.Actions
{
    public class CommandDrivenGoToStateAction : GoToStateAction
    {
        public CommandDrivenGoToStateAction()
        {
            this.UseTransitions = true;
        }

        protected override void Invoke(object o)
        {
            try
            {
                // A non-string parameter makes the cast throw. That exception, and any exception
                // from the base state change, is discarded by the empty catch.
                this.StateName = (string)o;
                base.Invoke(this.StateName);
            }
            catch (Exception)
            {
            }
        }
    }
}

using System;
using System.Reflection;
using System.Reflection.Emit;

namespace SELLELIN.Tools
{
    // ONLY USE THIS CLASS FOR SITUATIONS WHERE
    // THE DELEGATE WOULD BE LEFT DANGLING/REFERENCED
    // ANYWAY
    //
    // DO NOT USE THIS JUST TO SAVE ON YOUR -= STATEMENTS
    public class WeakDelegate
    {
        /// <summary>
        /// Holds the delegate target weakly, so this wrapper does not keep it alive.
        /// </summary>
        WeakReference	m_TargetRef;
		MethodInfo		m_Method;

		public WeakDelegate(Delegate del)
		{
			m_TargetRef = new WeakReference(del.Target);
			m_Method = del.Method;
		}

        public object Invoke(params Object[] args)
        {
			// Once the target has been collected, Invoke does nothing and returns null.
			object	target = m_TargetRef.Target;
			if( target != null )
				return m_Method.Invoke(target, args);
            return null;
        }
    }
}

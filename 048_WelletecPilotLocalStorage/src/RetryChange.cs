/*
 * Describes what to retry: one identity, one object, or neither, which All uses.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
	public class RetryChange
	{
		public static RetryChange ByIdentity(Guid identity)
		{
			return new RetryChange {Identity = identity};
		}
		
		public static RetryChange ByObject(INObject obj)
		{
            if(obj == null)
                throw new ArgumentNullException("obj");
			return new RetryChange {Object = obj};
		}

	    public static RetryChange All()
	    {
	        return new RetryChange();
	    }

	    /// <summary>
	    /// Private, so instances come only from the three factories, and the setters are private
	    /// too.
	    /// </summary>
	    private RetryChange()
		{
		}

		public Guid? Identity { get; private set; }
		public INObject Object { get; private set; }
	}
}

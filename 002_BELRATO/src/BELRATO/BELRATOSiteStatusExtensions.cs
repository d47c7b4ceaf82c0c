using System;

namespace BCAPI
{
	public static class BCAPISiteStatusExtensions
	{
		public static Boolean isExpired(this BCAPISiteStatus val)
		{
			return val.HasFlag( BCAPISiteStatus.TRIAL_EXPIRED );
		}
		
		public static Boolean isPaid(this BCAPISiteStatus val)
		{
			return val.HasFlag( BCAPISiteStatus.PAID );
		}
		
		public static Boolean isManageable(this BCAPISiteStatus val)
		{
			return (!val.HasFlag( BCAPISiteStatus.DELETED ) && !val.HasFlag( BCAPISiteStatus.DISABLED ));
		}
	}
}

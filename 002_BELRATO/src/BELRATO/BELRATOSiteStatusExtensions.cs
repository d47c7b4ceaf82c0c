using System;

namespace BELRATO
{
	public static class BELRATOSiteStatusExtensions
	{
		public static Boolean isExpired(this BELRATOSiteStatus val)
		{
			return val.HasFlag( BELRATOSiteStatus.TRIAL_EXPIRED );
		}
		
		public static Boolean isPaid(this BELRATOSiteStatus val)
		{
			return val.HasFlag( BELRATOSiteStatus.PAID );
		}
		
		public static Boolean isManageable(this BELRATOSiteStatus val)
		{
			return (!val.HasFlag( BELRATOSiteStatus.DELETED ) && !val.HasFlag( BELRATOSiteStatus.DISABLED ));
		}
	}
}

using System;

namespace BELRATO
{
	public class BELRATOStartPage : BCRESTObject
	{
		public String absolutePath { get; set;}

		public BELRATOStartPage()
		{
			
		}
		
		public override void		CopyFrom(BCRESTObject other)
		{
			base.CopyFrom(other);
		}
	}
}

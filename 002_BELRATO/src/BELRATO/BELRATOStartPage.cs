using System;

namespace BCAPI
{
	public class BCAPIStartPage : BCRESTObject
	{
		public String absolutePath { get; set;}

		public BCAPIStartPage()
		{
			
		}
		
		public override void		CopyFrom(BaseBCResponse other)
		{
			base.CopyFrom(other);
		}
	}
}

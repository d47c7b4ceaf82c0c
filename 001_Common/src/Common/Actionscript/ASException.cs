using System;

namespace Common.Actionscript
{
	// Exception raised for player API errors and uncaught AS exceptions
	public class ASException : Exception
	{
		public ASException(Player.Error apeError) : base(apeError.ToString())
		{
			playerError = apeError;
		}

		public ASException(string msg) : base(msg)
		{
		}

		public Player.Error playerError { get; private set; }
	}
}

namespace Torleria.OPC.Generation8
{
	using System;
	using InSAT.MasterOpc.Common;

	public class UserException : System.Exception
	{
		// конструктор исключительной ситуации, 
		// message - сообщение для вывода в log
		public UserException(string message, IServices service)
		{
			// With a null service the message is not logged, only thrown.
			if( service != null )
				service.Logger.AddMessage(message);
			// Constructing this type always throws a plain System.Exception carrying the message.
			throw new System.Exception(message);
		}
	}
}

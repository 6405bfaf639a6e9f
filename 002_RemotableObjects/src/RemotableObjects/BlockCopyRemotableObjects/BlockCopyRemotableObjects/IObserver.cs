using System;

namespace BlockCopyRemotableObjects
{
	/// <summary>
	/// Summary description for IObserver.
	/// </summary>
	public interface IObserver
	{
        /// <summary>
        /// Callback taking plain text; this interface sets no format or null rule.
        /// </summary>
        void Notify(string text);
	}
}

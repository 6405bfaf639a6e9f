/*
 * Lazily creates one Cache on the first GetInstance call and returns that same instance on later
 * calls.
 */
namespace BlockCopyRemotableObjects
{
	/// <summary>
	/// Singleton Class
	/// </summary>
	public class Cache
	{
		private static Cache _cache;

		private Cache()
		{
		}

		public static Cache GetInstance()
		{
			if(_cache == null)
			{
				_cache = new Cache();
			}
			return _cache;
		}
	}
}

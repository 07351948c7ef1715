/*
 * Holds the minute limit after which cached list entries count as stale.
 */
using System.Security.Cryptography;

namespace SyteLio.ServerAccess
{
    public class Cache
    {
        protected Cache()
        {
		}


        public static double OutdateMin = 1;
	}
}

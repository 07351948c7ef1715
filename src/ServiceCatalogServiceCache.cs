/*
 * Wraps the service catalog web service and caches its replies in Hashtables keyed by the string
 * form of an ObjectId. Data partition content at and below a node, and service lists below a node,
 * are kept with no expiry. Data partition lists expire after Cache.OutdateMin minutes. The add and
 * update helpers patch the content-at cache after local changes, and the bypass call refetches it.
 * Some methods swallow remote failures and return null or an empty array, while others let them
 * reach the caller.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Net;
using EvnoRex;
using EvnoRex.ConfigurationManager;
using SyteLio.ServerAccess;


namespace SyteLio.ServerAccess
{
	public class ServiceCatalogServiceCache
	{
		private WSServiceCatalogImplService serviceCat_; 


		/// <summary>
		/// Key string mapped to the local time of the last successful data partition list fetch,
		/// compared with Cache.OutdateMin.
		/// </summary>
		private Hashtable listDataPartitionsAtTime_ = new Hashtable();
        /// <summary>
        /// Key string mapped to the ObjectId array from that fetch, kept in step with
        /// listDataPartitionsAtTime_ by updateListDataPartitionsAtCache.
        /// </summary>
        private Hashtable listDataPartitionsAtMap_ = new Hashtable();
        private Hashtable dataPartitionContentBelow =  new Hashtable();
        /// <summary>
        /// Key string mapped to content-at results; a cached null still counts as a hit.
        /// </summary>
        private Hashtable dataPartitionContentAt = new Hashtable();
        /// <summary>
        /// Two levels: key string mapped to an inner Hashtable that maps a name filter ("" for
        /// none) to the matching ObjectId array.
        /// </summary>
        private Hashtable listServiceBelowHash = new Hashtable();



		/// <summary>
		/// Constructor.
		/// </summary>
		public ServiceCatalogServiceCache(string url, string userId, string userPwd)
		{
			serviceCat_ = new WSServiceCatalogImplService(url);
			serviceCat_.Credentials = new NetworkCredential( userId, userPwd );
			serviceCat_.PreAuthenticate = true;
			// Read once per instance, with 30000 when the setting is absent; a non-integer value
			// makes Convert.ToInt32 throw, so construction fails.
			serviceCat_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
		}


		/// <summary>
		/// Determines which DataPartitions exist at the base of the Hierarchy
		/// and returns the list to the caller.
		/// </summary>
		public ContentDescriptor[] getDataPartitionContentAt(ObjectId root)
		{
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.getDataPartitionContentAt " +
                    ObjectIdTools.toString(root));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            ContentDescriptor[] ret = null;
            bool cachHit = false;
           // ContainsKey decides a hit, so a null reply stored earlier is returned again without a
           // remote call.
           if (dataPartitionContentAt.ContainsKey(ObjectIdTools.toString(root)))
            {
                ret = (ContentDescriptor[])dataPartitionContentAt[ObjectIdTools.toString(root)];
                cachHit = true;
            }
           else
           {
               // A failed remote call is reported and swallowed. The method then returns null and
               // caches nothing, so the next call tries the server again.
               try
               {

                   ret = serviceCat_.getDataPartitionContentAt(root);

                   dataPartitionContentAt.Add(ObjectIdTools.toString(root), ret);
               }
               catch (Exception e)
               {
                   ErrorReporting.ErrorUtil.ReportSilentException(e);
               }
           }
            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.getDataPartitionContentAt: " + span.TotalMilliseconds + "ms cachHit=" + cachHit);

            return ret;

		}

        /// <summary>
        /// Appends cd by copying the cached list into an array one longer, so three entries become
        /// four with cd at index 3, and a cached null becomes a one-element array. If parentOid was
        /// never cached, nothing happens. No duplicate check is made, and errors are swallowed.
        /// </summary>
        public void addToGetDataPartitionContentAtCache(ObjectId parentOid, ContentDescriptor cd)
        {
            try
            {
                if (dataPartitionContentAt.ContainsKey(ObjectIdTools.toString(parentOid)))
                {
                    ContentDescriptor[] tmp = (ContentDescriptor[])dataPartitionContentAt[ObjectIdTools.toString(parentOid)];
                    ContentDescriptor[] cdArray;
                    if (tmp == null)
                    {
                        cdArray = new ContentDescriptor[1];

                    }
                    else
                    {
                        cdArray = new ContentDescriptor[tmp.Length + 1];
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            cdArray[i] = tmp[i];
                        }

                    }
                    cdArray[cdArray.Length - 1] = cd;
                    // Storing a new array leaves any array handed out earlier unchanged.
                    dataPartitionContentAt[ObjectIdTools.toString(parentOid)] = cdArray;
                    
                }
            }
            catch { }
        }
        /// <summary>
        /// Replaces in place the first cached descriptor whose externalId equals cd's. With no
        /// match or an uncached parentOid, nothing changes. Callers still holding the array see the
        /// new descriptor.
        /// </summary>
        public void updateGetDataPartitionContentAtCache(ObjectId parentOid, ContentDescriptor cd)
        {
            try
            {
                if (dataPartitionContentAt.ContainsKey(ObjectIdTools.toString(parentOid)))
                {
                    ContentDescriptor[] tmp = (ContentDescriptor[])dataPartitionContentAt[ObjectIdTools.toString(parentOid)];
                    // A cached null array, null element or null externalId throws here, and the
                    // empty catch ends the method.
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        if (tmp[i].externalId.Equals(cd.externalId))
                        {
                            tmp[i] = cd;
                            return;
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Always asks the server, then stores the reply over any cached list. A remote failure
        /// propagates and leaves the cache untouched, because the store comes after the call.
        /// </summary>
        public ContentDescriptor[] getDataPartitionContentAtBypassCache(ObjectId root)
        {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.getDataPartitionContentAtBypassCache " +
                    ObjectIdTools.toString(root));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            ContentDescriptor[] ret = null;
            String cachHit = "ByPassed/Added";

            ret = serviceCat_.getDataPartitionContentAt(root);
            // Both branches end with the reply stored; the branch only picks the cachHit label.
            if (dataPartitionContentAt.ContainsKey(ObjectIdTools.toString(root)))
            {
                cachHit = "ByPassed/Updated";
                dataPartitionContentAt.Remove(ObjectIdTools.toString(root));
                dataPartitionContentAt.Add(ObjectIdTools.toString(root), ret);
            }
            else
            {
                dataPartitionContentAt.Add(ObjectIdTools.toString(root), ret);
            }
                


            
            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.getDataPartitionContentAtBypassCache: " + span.TotalMilliseconds + "ms cachHit=" + cachHit);

            return ret;

        }

        /// <summary>
        /// Permanent cache like getDataPartitionContentAt but without error handling: a remote
        /// exception reaches the caller and stores nothing, while a null reply is cached.
        /// </summary>
        public ContentDescriptor[] getDataPartitionContentBelow(ObjectId root)
        {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.getDataPartitionContentBelow " +
                    ObjectIdTools.toString(root));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            ContentDescriptor[] ret = null;

            if (dataPartitionContentBelow.ContainsKey(ObjectIdTools.toString(root)))
            {
                ret = (ContentDescriptor[])dataPartitionContentBelow[ObjectIdTools.toString(root)];
                
            }
            else
            {
                ret = serviceCat_.getDataPartitionContentBelow(root);
                dataPartitionContentBelow.Add(ObjectIdTools.toString(root), ret);
            }

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.getDataPartitionContentBelow: " + span.TotalMilliseconds + "ms");

            return ret;

        }


		/// <summary>
		/// Return the list of Services at the particular location.
		/// </summary>
		public ObjectId[] listServicesAt(String name, ObjectId oid)
		{
            try
            {
                if (name == null)
                {
                    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listServicesAt " +
                        ObjectIdTools.toString(oid));
                }
                else
                {
                    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listServicesAt " + name + " " +
                        ObjectIdTools.toString(oid));
                }
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            // This one extension value gets null at once, with no remote call.
            if (oid.extension == "8~Transcriptionist")
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesAt: 0ms (Transcriptionist!))");
                return null;
            }
            // Uncached: every call reaches the server, exceptions propagate, and a null name is
            // passed through.
            ObjectId[]ret = serviceCat_.listServicesAt(name,oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesAt: " + span.TotalMilliseconds + "ms");
            return ret;
            
		}

        /// <summary>
		/// Return the list of Services below the ObjectId passed in.
		/// </summary>
		public ObjectId[] listMultipleServicesBelow(String[] name, ObjectId oid)
		{
            // A null name array makes name.Length throw inside this try, which only skips the
            // per-name messages.
            try
            {

                    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listMultipleServicesBelow " +
                        ObjectIdTools.toString(oid));
                    for (int i = 0; i < name.Length; i++)
                    {
                        ErrorReporting.ErrorUtil.ReportSilentMsg("--> " + name[i]);
                    }
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            // Uncached; a failure goes to ReportException, not the silent channel, and the caller
            // gets an empty array.
            try
            {
                ObjectId[] ret = serviceCat_.listMultipleServicesBelow(name, oid);

                DateTime dt2 = DateTime.Now;
                TimeSpan span = dt2 - dt1;
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesBelow: " + span.TotalMilliseconds + "ms");
                return ret;
            }
            catch (Exception e)
            {
                ErrorReporting.ErrorUtil.ReportException(e);
                return new ObjectId[0];
            }

		}

		/// <summary>
		/// Return the list of Services below the ObjectId passed in.
		/// </summary>
		public ObjectId[] listServicesBelow(String name, ObjectId oid)
		{
            try
            {
                if (name == null)
                {
                    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listServicesBelow " +
                        ObjectIdTools.toString(oid));
                }
                else
                {
                    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listServicesBelow " + name + " " +
                        ObjectIdTools.toString(oid));
                }
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
          
             // Any exception from here on, including from the recursive call, is reported and
             // becomes an empty array, which is not stored.
             try
             {
                 if (oid.extension == "8~Transcriptionist")
                 {
                     ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesBelow: 0ms (Transcriptionist)");
                     return null;
                 }
                 // A missing name is stored under the empty string, since Hashtable keys cannot be
                 // null.
                 string namex = name;
                 if (namex == null)
                 {
                     namex = "";
                 }
                ObjectId[] ret = null;

                 if (listServiceBelowHash.ContainsKey(ObjectIdTools.toString(oid)))
                 {
                     Hashtable  ht = (Hashtable)listServiceBelowHash[ObjectIdTools.toString(oid)];

                     if (ht.ContainsKey(namex))
                     {
                         ret = (ObjectId[])ht[namex];
                        ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesBelow: 0ms (Hash)");
                         return ret;
                     }
                 }
                 else
                 {
                     // The outer entry is created before any fetch. The recursive call below then
                     // finds it and does not Add the key again, which would throw. The lookup
                     // after the fetch also always finds an inner table.
                     listServiceBelowHash.Add(ObjectIdTools.toString(oid), new Hashtable());
                 }



                if (ret == null)
                {
                    if (name == null)
                    {
                        // If the server replies null, ret.Length throws and the catch returns an
                        // empty array, with nothing cached under "".
                        ret = serviceCat_.listServicesBelow(name, oid);
                        Console.WriteLine("---------> count=" + ret.Length);
                    }
                    else
                    {
                        // The recursive call fetches or reuses the unfiltered list cached under
                        // "", so once it is cached each further filter on this oid is computed
                        // locally.
                        ObjectId[] all = listServicesBelow(null, oid);
                        System.Collections.ArrayList tmp = new System.Collections.ArrayList();

                        foreach (ObjectId oidx in all)
                        {
                            // A case-sensitive, culture-sensitive substring match. With extensions
                            // "5~Radiology", "6~Cardiology" and "7~Billing", the name "ology"
                            // keeps the first two, and an empty name keeps all. If the full fetch
                            // failed, all is empty and an empty result is stored under this name.
                            if (oidx.extension.IndexOf(name) >= 0)
                            {
                                tmp.Add(oidx);
                            }
                        }
                        ret = new ObjectId[tmp.Count];
                        for (int i = 0; i < tmp.Count; i++)
                        {
                            ret[i] = (ObjectId)tmp[i];
                        }

                    }
                    Hashtable ht = (Hashtable)listServiceBelowHash[ObjectIdTools.toString(oid)];
                    // The indexer replaces an entry that the recursive call may have stored
                    // under the same key, as it does for an empty filter.
                    ht[namex] = ret;
                }

                DateTime dt2 = DateTime.Now;
                TimeSpan span = dt2 - dt1;
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listServicesBelow: " + span.TotalMilliseconds + "ms");
                return ret;
            }
            catch (Exception e)
            {
                ErrorReporting.ErrorUtil.ReportException(e);
                return new ObjectId[0];
            }
            
		}


		/// <summary>
		/// Get the list of dataPartitions at the particular Object given.
		/// </summary>
		public ObjectId[] listDataPartitionsAt(ObjectId oid)
		{
          try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>ServiceCatalogServiceCache.listDataPartitionAt " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            String key = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            DateTime lastTime;
            TimeSpan span;

            
                // Refresh when the key was never fetched or its last successful fetch is more than
                // Cache.OutdateMin minutes old. With 1, an entry 50 seconds old (0.83) is served
                // from the map, and one 90 seconds old (1.5) is fetched again.
                if (listDataPartitionsAtTime_.ContainsKey(key))
                {
                    lastTime = (DateTime)listDataPartitionsAtTime_[key];
                    span = now.Subtract(lastTime);
                    if (span.TotalMinutes > Cache.OutdateMin)
                    {
                        updateListDataPartitionsAtCache(oid);
                    }

                }
                else
                {
                    updateListDataPartitionsAtCache(oid);
                }
    
            // If the refresh failed, this is the older list, or null for a never-fetched key. The
            // unchanged timestamp makes the next call retry.
            ObjectId[] ret = (ObjectId[])listDataPartitionsAtMap_[key];

            DateTime dt2 = DateTime.Now;
            span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>ServiceCatalogServiceCache.listDataPartitionsAt: " + span.TotalMilliseconds + "ms");
            return ret;
		}

		/// <summary>
		/// Returns the ObjectId representing the Company of the Hierarchy.
		/// </summary>
		public ObjectId getCompanyObjectId()
		{
            
			// Uncached and unlogged; remote exceptions reach the caller.
			return serviceCat_.getCompanyObjectId();
            
		}

        /// <summary>
        /// The list and its timestamp are both written only when the remote call returns. A failure
        /// is reported and swallowed, and any earlier entry and time stay.
        /// </summary>
        private void updateListDataPartitionsAtCache(ObjectId oid)
        {
            try
            {

                String key = ObjectIdTools.toString(oid);
                // Taken before the remote call, so an entry's age counts from when the request
                // began.
                DateTime now = DateTime.Now;
                ObjectId[] tmp = serviceCat_.listDataPartitionsAt(oid);
                //Update the time
                if (listDataPartitionsAtTime_.ContainsKey(key))
                {
                    // Removing first lets Add replace the key, which Add alone would reject as a
                    // duplicate.
                    listDataPartitionsAtTime_.Remove(key);
                }
                listDataPartitionsAtTime_.Add(key, now);

                //Update the content
                if (listDataPartitionsAtMap_.ContainsKey(key))
                {
                    listDataPartitionsAtMap_.Remove(key);
                }
                listDataPartitionsAtMap_.Add(key, tmp);

            }
            catch (Exception e)
            {    ErrorReporting.ErrorUtil.ReportException(e);
            }
            
        }	
	}
}

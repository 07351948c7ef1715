using System;
using System.Collections;
using System.Security.Cryptography;
using System.Net;
using EvnoRex;
using EvnoRex.ConfigurationManager;
using SyteLio.ServerAccess;
using SyteLio.ErrorReporting;

namespace SyteLio.ServerAccess
{
	/// <summary>
	/// Wraps the transcriber web service and caches two things: whole profiles by ObjectId, which
	/// stay until a save or delete drops them, and listContent results by string key, which expire
	/// after Cache.OutdateMin minutes.
	/// </summary>
	public class TranscriberSetCache
	{
		private WSTranscriberSetImplService transcriberSet_;
		/// <summary>
		/// Maps the string form of an ObjectId to the time its listContent entry was fetched.
		/// DateTime.MinValue marks an entry as stale so the next read refetches it.
		/// </summary>
		private Hashtable listContentTime_ = new Hashtable();
		private Hashtable listContentMap_ = new Hashtable();
		/// <summary>
		/// Keyed by the ObjectId instance itself, so a hit depends on ObjectId equality and
		/// hashing, not on its string form. Entries are removed only by save or delete.
		/// </summary>
		private Hashtable profileHash = new Hashtable();

		/// <summary>
		/// Constructor.
		/// </summary>
		public TranscriberSetCache(string url, string userId, string userPwd)
		{
			transcriberSet_ = new WSTranscriberSetImplService(url);
			transcriberSet_.Credentials = new NetworkCredential( userId, userPwd );
			transcriberSet_.PreAuthenticate = true;
			// Reads the timeout in milliseconds from configuration and defaults to 30000. A value
			// that is not numeric makes Convert.ToInt32 throw, so construction fails.
			transcriberSet_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
		}

		/// <summary>
		/// Retrieves the TranscriberProfile for the Transcriber which has
		/// the specified external ID, within the specified Company and
		/// DataCollection.
		/// </summary>
		public TranscriberProfile getTranscriberByExternalId(ObjectId oid, string id)
		{
            // Logging is best-effort. A failure while formatting or reporting must not stop the
            // remote call.
            try
            {
                // The log label names listDataPartitionAt even though this method is
                // getTranscriberByExternalId.
                ErrorUtil.ReportSilentMsg(">>>TranscriberSetCache.listDataPartitionAt " +
                    ObjectIdTools.toString(oid) + " " +
                    id);
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

			// This call is not cached, so every call goes to the server.
			TranscriberProfile ret = transcriberSet_.getTranscriberByExternalId(oid,id);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.getTranscriberByExternalId: " + span.TotalMilliseconds + "ms");


            return ret;
            
		}

		/// <summary>
		/// Return the list of values stored within a TranscriberProfile
		/// </summary>
		public TranscriberProfile getTranscriber(ObjectId oid)
		{
            try
            {
                ErrorUtil.ReportSilentMsg(">>>TranscriberSetCache.getTranscriber " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }

            DateTime dt1 = DateTime.Now;

            TranscriberProfile ret = null;
            // Only a miss calls the server. A null profile is cached as well, so a later call
            // returns null without asking the server again.
            if (profileHash.Contains(oid))
            {
                ret = (TranscriberProfile)profileHash[oid];

            }
            else
            {
                ret = transcriberSet_.getTranscriber(oid);

                // Add throws if the key already exists. That can only happen if another thread
                // inserts between the Contains check and this line, because Hashtable gives no
                // protection for a check followed by an add.
                profileHash.Add(oid, ret);
            }

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.getTranscriber: " + span.TotalMilliseconds + "ms");


            return ret;
		}
		
		/// <summary>
		/// Removes the Object specified by the ObjectId from the underlying
		/// permanent storage. This may also delete any child Objects.
		/// </summary>
		public void deleteTranscriber(ObjectId oid)
		{
            try
            {
                ErrorUtil.ReportSilentMsg(">>>TranscriberSetCache.deleteTranscriber " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            // Marks the cache stale before the remote delete, so the cache is invalidated even if
            // the delete then throws. The cached profile in profileHash is dropped as well.
            outdateListContentCache(ObjectIdTools.toString(oid));
            profileHash.Remove(oid);
			transcriberSet_.deleteTranscriber(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.deleteTranscriber: " + span.TotalMilliseconds + "ms");

		}
		
		/// <summary>
		/// Adds or updates a Transcriber with the Object specified by the ObjectId
		/// and list of values specified by the structure passed in. The ObjectId
		/// passed in must have an extension type of Transcriber.TRANSCRIBER_KEY.
		/// </summary>
		public ObjectId saveTranscriber(ObjectId oid, TranscriberProfile tp)
		{
            try
            {
                ErrorUtil.ReportSilentMsg(">>>TranscriberSetCache.saveTranscriber " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            // Same ordering as in deleteTranscriber. Any listContent entry that names this oid is
            // marked stale before the save, and its cached profile is dropped, so getTranscriber
            // fetches the saved one.
            outdateListContentCache(ObjectIdTools.toString(oid));
            profileHash.Remove(oid);
			ObjectId ret = transcriberSet_.saveTranscriber(oid,tp);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.saveTranscriber: " + span.TotalMilliseconds + "ms");

            return ret;
            
		}

		/// <summary>
		/// Return the list of Transcribers which contain the ObjectId passed in
		/// in their externalIds.
		/// </summary>
		public ContentDescriptor[] listContent(ObjectId oid)
		{
            try
            {
                ErrorUtil.ReportSilentMsg(">>>TranscriberSetCache.listContent " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            String key = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            DateTime lastTime;
            TimeSpan span;


            // Refetches when there is no entry yet or when the entry is older than
            // Cache.OutdateMin. For example, with OutdateMin = 1, an entry fetched 90 seconds ago
            // gives TotalMinutes = 1.5 and is refetched. An entry marked with MinValue always
            // counts as expired.
            if (listContentTime_.Contains(key))
            {
                lastTime = (DateTime)listContentTime_[key];
                span = now.Subtract(lastTime);
                if (span.TotalMinutes>Cache.OutdateMin)
                {
                    updateListContentCache(oid);
                }
     
            }
            else
            {
                updateListContentCache(oid);
            }

            // If the refresh threw, the exception has already propagated out of this method.
            // Otherwise this read returns the array just stored, which may itself be null.
            ContentDescriptor[] ret = (ContentDescriptor[])listContentMap_[key];

            DateTime dt2 = DateTime.Now;
            span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.listContent: " + span.TotalMilliseconds + "ms");
            return ret;
            
		}

        private void updateListContentCache(ObjectId oid)
        {
            DateTime dt1 = DateTime.Now;
            String key = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            // The remote call happens before either map is touched, so a failure leaves the old
            // time and content in place.
            ContentDescriptor[] tmp = transcriberSet_.listContent(oid);
            //Update the time
            if (listContentTime_.ContainsKey(key))
            {
                listContentTime_.Remove(key);
            }
            listContentTime_.Add(key, now);

            //Update the content
            if (listContentMap_.ContainsKey(key))
            {
                listContentMap_.Remove(key);
            }
            listContentMap_.Add(key, tmp);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorUtil.ReportSilentMsg(">>>>TranscriberSetCache.updateListContentCache: " + span.TotalMilliseconds + "ms");
        }

        /// <summary>
        /// The key is the string form of an ObjectId. If that key is cached directly, only its
        /// timestamp is reset. Otherwise every cached list that contains the key is marked stale.
        /// </summary>
        public void outdateListContentCache(String key)
        {
            if (listContentTime_.Contains(key))
            {
                listContentTime_.Remove(key);
                // The entry is kept but set to MinValue rather than removed, so listContent still
                // finds the key and sees it as expired.
                listContentTime_.Add(key, DateTime.MinValue);
            }
            else
            {
                foreach (String tmpKey in new ArrayList(listContentTime_.Keys))
                {
                    ContentDescriptor[] v = (ContentDescriptor[])listContentMap_[tmpKey];
                    if (v == null) continue;
                    foreach (ContentDescriptor cd in v)
                    {
                        if (ObjectIdTools.toString(cd.objectId) == key)
                        {
                            // The keys are enumerated from a copy, as changing the Hashtable while
                            // enumerating its own Keys would throw on the next step.
                            listContentTime_.Remove(tmpKey);
                            listContentTime_.Add(tmpKey, DateTime.MinValue);
                            break;
                        }
                    }
                    
                }
            }
        }	
	}
}

using System;
using EvnoRex;
using EvnoRex.ConfigurationManager;
using SyteLio.ServerAccess;
using System.Net;

namespace SyteLio.ServerAccess {
	/// <summary>
	/// Wraps the related-entity web service. Despite the name, nothing is cached here: every method
	/// calls the server and logs how long the call took.
	/// </summary>
	public class RelatedEntitySetCache  {
		
		private WSRelatedEntitySetImplService relatedEntitySet_;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RelatedEntitySetCache(string url, string userId, string userPwd) {
			relatedEntitySet_ = new WSRelatedEntitySetImplService(url);
			relatedEntitySet_.Credentials = new NetworkCredential( userId, userPwd );
			relatedEntitySet_.PreAuthenticate = true;
			// Same configured timeout as the other wrappers. The default is 30000 milliseconds.
			relatedEntitySet_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
		}

		/// <summary>
		/// Return the list of values stored within a RelatedEntity
		/// </summary>
		public RelatedEntity getObject(ObjectId oid) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.getObject " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            RelatedEntity ret = relatedEntitySet_.getObject(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.getObject: " + span.TotalMilliseconds + "ms");
            return ret;
		}
		
		/// <summary>
		/// Adds or updates a Object with the ObjectId and list of related entities specified
		/// by the structure passed in. The Object must have an extension type of
		/// CustomerProject.CUSTOMER_PROJECT_KEY or Customer.CUSTOMER_KEY.
		/// </summary>
		public ObjectId saveObject(ObjectId oid,RelatedEntity entity) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.saveObject " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            // Exceptions from the server propagate to the caller. Only the logging step is
            // guarded.
            ObjectId ret = relatedEntitySet_.saveObject(oid, entity);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.saveObject: " + span.TotalMilliseconds + "ms");
            return ret;
            
		}
		
		/// <summary>
		/// Removes the Object specified by the ObjectId from the underlying
		/// permanent storage. This may also delete any child Objects.
		/// </summary>
		public void deleteObject(ObjectId oid) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.deleteObject " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;
            relatedEntitySet_.deleteObject(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.deleteObject: " + span.TotalMilliseconds + "ms");

		}
		
		/// <summary>
		/// Return the list of Services which contain the ObjectId passed in in their
		/// externalIds.
		/// </summary>
		public ContentDescriptor[] listContent(ObjectId oid) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.listContent " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            ContentDescriptor[] ret = relatedEntitySet_.listContent(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.listContent: " + span.TotalMilliseconds + "ms");
            // Null means the server returned nothing. It is reported to the console and passed
            // back unchanged, not turned into an empty array.
            if (ret == null)
            {
                System.Console.WriteLine("no items returned");
            }
            else
            {
                System.Console.WriteLine(ret.Length + " items returned");
            }
            return ret;
		}

		/// <summary>
		/// Return the list of bundles a Service or CustomerProject is involved within.
		/// </summary>
		public BundleDescriptor[] listBundles(ObjectId oid) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.listBundles " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            BundleDescriptor[] ret = relatedEntitySet_.listBundles(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.listBundles: " + span.TotalMilliseconds + "ms");

            // The same null handling as listContent applies: null is logged to the console and
            // returned as it is.
            if (ret == null)
            {
                System.Console.WriteLine("no items returned");
            }
            else
            {
                System.Console.WriteLine(ret.Length + " items returned");
            }
            return ret;
		}

		/// <summary>
		/// Build a bundle for the specified ObjectId. If a bundle already exists
		/// for that ObjectId, it will determine if the bundle needs to be rebuilt.
		/// If the bundle doesn't exist, it will build one.
		/// </summary>
		public BundleDescriptor buildBundle(ObjectId oid) {
            try
            {
                ErrorReporting.ErrorUtil.ReportSilentMsg(">>>RelatedEntitySetCache.buildBundle " +
                    ObjectIdTools.toString(oid));
            }
            catch (Exception) { }
            DateTime dt1 = DateTime.Now;

            // Whether the bundle is rebuilt or reused is decided by the server. This wrapper only
            // times the call.
            BundleDescriptor ret = relatedEntitySet_.buildBundle(oid);

            DateTime dt2 = DateTime.Now;
            TimeSpan span = dt2 - dt1;
            ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>RelatedEntitySetCache.buildBundle: " + span.TotalMilliseconds + "ms");
            return ret;
		}
	}
}

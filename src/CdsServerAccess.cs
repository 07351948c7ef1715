/*
 * Wraps web service proxies for departments, customers, written form models, job control and the
 * catalog. Each proxy is built once in its constructor with a URL, network credentials and
 * PreAuthenticate; all but the written form model proxy also get a configured timeout. Most
 * wrapper methods log an entry message, forward to the proxy and log the elapsed milliseconds.
 * Department, customer and data partition listings are cached per object id string with their
 * fetch time and refetched after Cache.OutdateMin minutes. Department saves and deletes mark the
 * affected listing outdated, and listServicesBelow results are cached with no expiry.
 */
using System;
using System.Collections;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SyteLio.ErrorReporting;

using EvnoRex.ConfigurationManager;

namespace SyteLio.ServerAccess
{
    /// <summary>
    /// Summary description for DepartmentSetService.
    /// </summary>
    public class DepartmentSetServiceCache
    {
        /// <summary>
        /// Built once in the constructor; every department call goes through this one proxy.
        /// </summary>
        private WSDepartmentSetImplService departmentService_;
        /// <summary>
        /// Maps an object id string, as produced by ObjectIdTools.toString, to the time its listing
        /// was fetched. A save or delete replaces that time with DateTime.MinValue to mark the
        /// listing outdated.
        /// </summary>
        private Hashtable listContentTime_ = new Hashtable();
        /// <summary>
        /// Maps the same id strings to the ContentDescriptor array last returned by the service. A
        /// null array from the service is stored as is.
        /// </summary>
        private Hashtable listContentMap_ = new Hashtable();
        public DepartmentSetServiceCache(String url, String userId, String userPwd)
        {
            departmentService_ = new WSDepartmentSetImplService(url);
            departmentService_.Credentials = new NetworkCredential(userId, userPwd);
            departmentService_.PreAuthenticate = true;
            // Timeout comes from the "Timeout" config entry, with "30000" passed as the second
            // argument. Convert.ToInt32 throws on a value that is not an integer, so a malformed
            // entry makes construction fail.
            departmentService_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
        }

        public Department getDepartment(ObjectId oid)
        {
            // The entry message is built and reported inside its own try, so an exception from
            // formatting oid or from reporting is dropped and the service call still runs. The
            // same pattern opens most methods below.
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.getDepartment " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            // Start and end are wall clock readings. If the service call throws, the exception
            // reaches the caller and no timing message is written.
            DateTime start = DateTime.Now;
            Department dep = departmentService_.getDepartment(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.getDepartment: " + diff.TotalMilliseconds + "ms");
            return dep;
        }

        public ObjectId updateExternalId(ObjectId serviceObjectOid
            , String currentId, String newId)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.updateExternalId ("
                    + currentId + ") to (" + newId + ")");
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Arguments pass through unchanged, and no cached listing is marked outdated here.
            ObjectId answer = departmentService_.updateExternalId(serviceObjectOid
                           , currentId, newId);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.updateExternalId: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public ObjectId saveDepartment(ObjectId oid, Department department)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.saveDepartment " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // The listing is marked before the service call, so the mark stays even when the save
            // throws. Example: department D has no listing of its own but appears in parent P's
            // cached listing; P is marked, and the next listContent(P) refetches it.
            outdateListContentCache(ObjectIdTools.toString(oid));
            ObjectId answer = departmentService_.saveDepartment(oid, department);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.saveDepartment  " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public void deleteDepartment(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.deleteDepartment " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // As in saveDepartment, the deleted object's own listing, or the first cached listing
            // that holds it, is marked before the call. A later listContent for that listing then
            // goes back to the service.
            outdateListContentCache(ObjectIdTools.toString(oid));
            departmentService_.deleteDepartment(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.deleteDepartment  " + diff.TotalMilliseconds + "ms");
        }

        public Department getDepartmentForExternalId(ObjectId serviceObjectOid, String id)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.getDepartmentForExternalId "
                    + ObjectIdTools.toString(serviceObjectOid) + " , " + id);
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Not cached; each call reaches the service.
            Department answer = departmentService_.getDepartmentForExternalId(serviceObjectOid, id);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.getDepartmentForExternalId  " + diff.TotalMilliseconds + "ms");
            return answer;
        }


        /// <summary>
        /// Returns the cached listing when it is fresh, or refreshes it first through
        /// updateListContentCache. A hit hands back the same array instance that is stored in
        /// listContentMap_.
        /// </summary>
        public ContentDescriptor[] listContent(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>DepartmentSetServiceCache.listContent " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            String oidStr = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            // A listing is refetched when it is missing or older than Cache.OutdateMin minutes;
            // one marked DateTime.MinValue by a save or delete always counts as outdated.
            if (listContentTime_.Contains(oidStr))
            {
                DateTime earlierTime = (DateTime)listContentTime_[oidStr];
                // The comparison is strictly greater, so an entry exactly Cache.OutdateMin minutes
                // old is still served. A DateTime.MinValue mark gives a span of roughly two
                // thousand years, which exceeds any limit.
                if (now.Subtract(earlierTime).TotalMinutes > Cache.OutdateMin)
                {
                    updateListContentCache(oid);
                }
            }
            else
            {
                updateListContentCache(oid);
            }
            // The Hashtable indexer returns null for a missing key, so this yields null if no
            // entry was stored. An exception from the refresh has already left this method before
            // this point.
            ContentDescriptor[] answer = (ContentDescriptor[])listContentMap_[oidStr];
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>DepartmentSetServiceCache.listContent: " + diff.TotalMilliseconds + "ms");
            return answer;
        }
        /// <summary>
        /// Stores a fresh listing and its time under the id string. The service is called before
        /// either table is touched, so a failing call leaves the earlier entry and its time
        /// unchanged.
        /// </summary>
        private void updateListContentCache(ObjectId oid)
        {
            String oidStr = ObjectIdTools.toString(oid);
            // The time is taken before the remote call, so the entry's age counts from when the
            // request started.
            DateTime now = DateTime.Now;
            ContentDescriptor[] contents = departmentService_.listContent(oid);
            // Hashtable.Add throws on an existing key, so any old entry is removed before the new
            // one is added.
            if (listContentTime_.ContainsKey(oidStr))
            {
                listContentTime_.Remove(oidStr);
            }
            listContentTime_.Add(oidStr, now);
            if (listContentMap_.ContainsKey(oidStr))
            {
                listContentMap_.Remove(oidStr);
            }
            listContentMap_.Add(oidStr, contents);
        }

        /// <summary>
        /// mark as outdated the cache entry of the object identified by key,
        /// or else the first entry that has that object as a child
        /// </summary>
        /// <param name="key"></param>
        public void outdateListContentCache(String key)
        {
            // Direct hit: the object has a listing of its own. Setting its time to
            // DateTime.MinValue makes listContent treat it as older than any limit.
            if (listContentTime_.Contains(key))
            {
                listContentTime_.Remove(key);
                listContentTime_.Add(key, DateTime.MinValue);
            }
            else
            {
                // Otherwise every cached listing is scanned for a descriptor whose objectId string
                // equals key. Only the first listing found is marked, so other listings holding
                // the same child keep their times.
                foreach (String k in listContentTime_.Keys)
                {
                    ContentDescriptor[] descriptors = (ContentDescriptor[])listContentMap_[k];
                    // A listing stored as null has no children to check.
                    if (descriptors == null) continue;
                    foreach (ContentDescriptor descriptor in descriptors)
                        if (ObjectIdTools.toString(descriptor.objectId) == key)
                        {
                            listContentTime_.Remove(k);
                            listContentTime_.Add(k, DateTime.MinValue);
                            // Returning right after Remove and Add means the key enumeration is
                            // never advanced after the table has changed.
                            return;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Summary description for CustomerSetService.
    /// </summary>
    public class CustomerSetCache
    {
        /// <summary>
        /// Same roles as in DepartmentSetServiceCache: one shared proxy, plus two tables keyed by
        /// object id string for listing times and listing arrays.
        /// </summary>
        private WSCustomerSetImplService customerService_;
        private Hashtable listContentTime_ = new Hashtable();
        private Hashtable listContentMap_ = new Hashtable();
        public CustomerSetCache(String url, String userId, String userPwd)
        {
            customerService_ = new WSCustomerSetImplService(url);
            customerService_.Credentials = new NetworkCredential(userId, userPwd);
            customerService_.PreAuthenticate = true;
            customerService_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
        }

        public Customer getCustomer(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CustomerSetCache.getCustomer " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            // The inner block only scopes the timing variables. Customers themselves are not
            // cached, so each call reaches the service.
            Customer customer = null;
            {
                DateTime start = DateTime.Now;
                customer = customerService_.getCustomer(oid);
                DateTime end = DateTime.Now;
                TimeSpan diff = end - start;
                ErrorUtil.ReportSilentMsg(">>>>CustomerSetCache.getCustomer: " + diff.TotalMilliseconds + "ms");
            }
            return customer;
        }

        public ObjectId updateExternalId(ObjectId serviceObjectOid
            , String currentId, String newId)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CustomerSetCache.updateExternalId ("
                    + currentId + ") to (" + newId + ")");
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            ObjectId answer = customerService_.updateExternalId(serviceObjectOid
                           , currentId, newId);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CustomerSetCache.updateExternalId: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public Customer getCustomerForExternalId(ObjectId serviceObjectOid, String id)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CustomerSetCache.getCustomerForExternalId "
                    + ObjectIdTools.toString(serviceObjectOid) + " , " + id);
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            Customer answer = customerService_.getCustomerForExternalId(serviceObjectOid, id);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CustomerSetCache.getCustomerForExternalId  " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public ObjectId saveCustomer(ObjectId oid, Customer customer)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CustomerSetCache.saveCustomer " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // No listing is marked outdated here, so a cached customer listing keeps its earlier
            // content until Cache.OutdateMin minutes pass.
            ObjectId answer = customerService_.saveCustomer(oid, customer);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CustomerSetCache.saveCustomer  " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        /// <summary>
        /// Same freshness rule as the department listContent. Nothing in this class writes a
        /// DateTime.MinValue mark, so only age triggers a refetch.
        /// </summary>
        public ContentDescriptor[] listContent(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CustomerSetCache.listContent " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            String oidStr = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            if (listContentTime_.Contains(oidStr))
            {
                DateTime earlierTime = (DateTime)listContentTime_[oidStr];
                TimeSpan timeSpan = now.Subtract(earlierTime);
                if (timeSpan.TotalMinutes > Cache.OutdateMin)
                {
                    updateListContentCache(oid);
                }

            }
            else
            {
                updateListContentCache(oid);
            }

            ContentDescriptor[] answer = (ContentDescriptor[])listContentMap_[oidStr];
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CustomerSetCache.listContent: " + diff.TotalMilliseconds + "ms");
            return answer;
        }
        /// <summary>
        /// Fetches first, then replaces both entries. A failing service call leaves them unchanged
        /// and the exception reaches listContent.
        /// </summary>
        private void updateListContentCache(ObjectId oid)
        {
            String oidStr = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            ContentDescriptor[] contents = customerService_.listContent(oid);
            if (listContentTime_.ContainsKey(oidStr))
            {
                listContentTime_.Remove(oidStr);
            }
            listContentTime_.Add(oidStr, now);
            if (listContentMap_.ContainsKey(oidStr))
            {
                listContentMap_.Remove(oidStr);
            }
            listContentMap_.Add(oidStr, contents);
        }
    }

    /// <summary>
    /// Summary description for WrittenFormModelService.
    /// </summary>
    public class WrittenFormModelServiceCache
    {
        /// <summary>
        /// This wrapper sets no Timeout and writes no log messages. Each method forwards its
        /// arguments and returns the proxy's result.
        /// </summary>
        private WSWrittenFormModelServiceImplService writtenFormModelService_;
        public WrittenFormModelServiceCache(String url, String userId, String userPwd)
        {
            writtenFormModelService_ = new WSWrittenFormModelServiceImplService(url);
            writtenFormModelService_.Credentials = new NetworkCredential(userId, userPwd);
            writtenFormModelService_.PreAuthenticate = true;
        }

        public String retrieveWrittenFormModel(ObjectId serviceOid)
        {
            return writtenFormModelService_.retrieveWrittenFormModel(serviceOid);
        }

        public String retrieveHierarchicalWrittenFormModel(ObjectId serviceOid)
        {
            return writtenFormModelService_.retrieveHierarchicalWrittenFormModel(serviceOid);
        }

        public void installWrittenFormModel(ObjectId serviceOid, String wmf)
        {
            writtenFormModelService_.installWrittenFormModel(serviceOid, wmf);
        }

        /// <summary>
        /// Passes oid, the sentences array and wfr through unchanged and returns the service's
        /// string.
        /// </summary>
        public String apply(ObjectId oid, String[] sentences, String wfr)
        {
            return writtenFormModelService_.apply(oid, sentences, wfr);
        }

    }

    /// <summary>
    /// Summary description for JobControlService.
    /// </summary>
    public class JobControlCache
    {
        /// <summary>
        /// Nothing is cached for jobs; every method below calls the service through this proxy.
        /// </summary>
        private WSJobControlImplService jobControl_;
        public JobControlCache(String url, String userId, String userPwd)
        {
            jobControl_ = new WSJobControlImplService(url);
            jobControl_.Credentials = new NetworkCredential(userId, userPwd);
            jobControl_.PreAuthenticate = true;
            jobControl_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));

        }

        public String getServiceVersion()
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.getVersionNumber ");
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            String answer = jobControl_.getServiceVersion();
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.getServiceVersion: " + diff.TotalMilliseconds + "ms");
            return answer;
        }


        public SyteLio.ServerAccess.Job[] getJobsMultipleStates(SyteLio.ServerAccess.TimeInterval
            ti, int[] jobFilter
                , ObjectId[] authors, int maxDocument)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.getJobsMultipleState ");
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Exceptions from this call reach the caller, unlike in listJobsMultipleStates.
            SyteLio.ServerAccess.Job[] answer
                = jobControl_.getJobsMultipleStates(ti, jobFilter
                , authors, maxDocument);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.getJobsMultipleStates: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public SyteLio.ServerAccess.JobStatus[] listJobsMultipleStates(
            SyteLio.ServerAccess.TimeInterval ti, int[] jobFilter
                , ObjectId[] authors, int maxDocument)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.listJobsMultipleStates ");
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            SyteLio.ServerAccess.JobStatus[] answer = null;
            // A failure here is reported through ErrorUtil.ReportSilentException and swallowed.
            // The caller gets null and must check for it, and the timing message is still written.
            try
            {
                answer
                    = jobControl_.listJobsMultipleStates(ti, jobFilter
                    , authors, maxDocument);
            }
            catch (Exception ex)
            {
                ErrorUtil.ReportSilentException(ex);
            }
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.listJobsMultipleStates: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public SyteLio.ServerAccess.Job getJob(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.getJob " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            SyteLio.ServerAccess.Job answer = jobControl_.getJob(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.getJob: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public SyteLio.ServerAccess.JobStatus getStatus(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.getStatus " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            SyteLio.ServerAccess.JobStatus answer = jobControl_.getStatus(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.getStatus: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        /// <summary>
        /// Returns nothing; success shows only as the absence of an exception from the proxy. The
        /// same holds for startJob, finalizeJob and saveEditedDocument.
        /// </summary>
        public void cancelJob(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.cancelJob " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            jobControl_.cancelJob(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.cancelJob: " + diff.TotalMilliseconds + "ms");
        }

        public void startJob(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.startJob " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            jobControl_.startJob(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.startJob: " + diff.TotalMilliseconds + "ms");
        }

        public JobStatus saveJob(SyteLio.ServerAccess.Job job)
        {
            try
            {
                // The entry message reads job.objectId. A failure there is caught, but job is
                // still passed to the service as given.
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.saveJob " + ObjectIdTools.toString(job.objectId));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            SyteLio.ServerAccess.JobStatus answer = jobControl_.saveJob(job);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.saveJob: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public JobStatus saveJobEnriched(SyteLio.ServerAccess.Job job, SyteLio.ServerAccess.CdsDocument sourceDocument)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.saveJobEnriched " + ObjectIdTools.toString(job.objectId));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Sends the job and its source document in one call and returns the status the service
            // reports.
            SyteLio.ServerAccess.JobStatus answer = jobControl_.saveJobEnriched(job, sourceDocument);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.saveJobEnriched: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public SyteLio.ServerAccess.CdsDocumentSet getEditingDocument(ObjectId oid, ObjectId getFor)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.xxx " + ObjectIdTools.toString(oid)
                    + " " + ObjectIdTools.toString(getFor));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Returns the service's document set for oid as requested on behalf of getFor.
            SyteLio.ServerAccess.CdsDocumentSet answer = jobControl_.getEditingDocument(oid, getFor);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.getEditingDocument: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public void finalizeJob(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.finalizeJob " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            jobControl_.finalizeJob(oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.finalizeJob: " + diff.TotalMilliseconds + "ms");
        }


        /// <summary>
        /// Saves the document that is being edited. No JobStatus change occurs.
        /// The job must be in progress.The method should be used be the transcriptionist when editing the original document.
        /// But it may also be used by the author to recover a document that was not properly saved by the transcriptionist.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="doc"></param>
        public void saveEditedDocument(ObjectId oid, SyteLio.ServerAccess.CdsDocument doc)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>JobControlCache.saveEditedDocument " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            jobControl_.saveEditedDocument(oid, doc);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>JobControlCache.saveEditedDocument: " + diff.TotalMilliseconds + "ms");
        }
    }


    /// <summary>
    /// Summary description for CatalogService.
    /// </summary>
    public class CatalogServiceCache
    {
        private WSCatalogImplService serviceCat_;
        /// <summary>
        /// Maps an object id string to the fetch time of its data partition listing.
        /// </summary>
        private Hashtable listDataPartitionsAtTime_ = new Hashtable();
        /// <summary>
        /// Maps the same strings to the ObjectId arrays last returned by the service.
        /// </summary>
        private Hashtable listDataPartitionsAtMap_ = new Hashtable();
        /// <summary>
        /// Two levels: the outer key is the ObjectId instance, and each value is a Hashtable from
        /// name (null stored as "") to an ObjectId array. Entries never expire, and no method here
        /// removes them.
        /// </summary>
        private Hashtable listServiceBelowHash = new Hashtable();
        public CatalogServiceCache(String url, String userId, String userPwd)
        {
            serviceCat_ = new WSCatalogImplService(url);
            serviceCat_.Credentials = new NetworkCredential(userId, userPwd);
            serviceCat_.PreAuthenticate = true;
            serviceCat_.Timeout = Convert.ToInt32(ConfigReader.GetValue("Timeout", "30000"));
        }

        public ContentDescriptor[] getDataPartitionContentBelow(ObjectId root)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.getDataPartitionContentBelow " + ObjectIdTools.toString(root));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // Not cached; each call reaches the service.
            ContentDescriptor[] answer = serviceCat_.getDataPartitionContentBelow(root);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CatalogServiceCache.getDataPartitionContentBelow: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public ObjectId[] listServicesAt(String name, ObjectId oid)
        {
            try
            {
                if (name == null)
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listServicesAt " + ObjectIdTools.toString(oid));
                }
                else
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listServicesAt " + name + " " + ObjectIdTools.toString(oid));
                }
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            // For an oid whose extension is "8~Transcriptionist", null is returned without
            // contacting the service and without a timing message, so callers must handle null.
            if (oid.extension == "8~Transcriptionist")
            {
                return null;
            }
            ObjectId[] answer = serviceCat_.listServicesAt(name, oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CatalogServiceCache.listServicesAt: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public ObjectId[] listAllServicesBelow(String name, ObjectId oid)
        {
            try
            {
                if (name == null)
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listAllServicesBelow " + ObjectIdTools.toString(oid));
                }
                else
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listAllServicesBelow " + name + " " + ObjectIdTools.toString(oid));
                }
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            if (oid.extension == "8~Transcriptionist")
            {
                return null;
            }
            // This listing has no cache; each call for other oids goes to the service.
            ObjectId[] answer = serviceCat_.listAllServicesBelow(name, oid);
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CatalogServiceCache.listAllServicesBelow: " + diff.TotalMilliseconds + "ms");
            return answer;
        }

        public ObjectId[] listServicesBelow(String name, ObjectId oid)
        {
            try
            {
                if (name == null)
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listServicesBelow " + ObjectIdTools.toString(oid));
                }
                else
                {
                    ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listServicesBelow " + name + " " + ObjectIdTools.toString(oid));
                }
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            try
            {
                // Same "8~Transcriptionist" short cut as in listServicesAt, taken before any cache
                // entry is created.
                if (oid.extension == "8~Transcriptionist")
                {
                    return null;
                }
                String nameKey = name;
                // Hashtable does not accept a null key, so a null name is stored under "". A null
                // name and an empty name therefore share one cached answer.
                if(name == null)
                {
                    nameKey = "";
                }
                ObjectId[] answer = null;
                // The outer lookup uses the ObjectId object itself as the key, so whether a later
                // call hits depends on how ObjectId defines equality and hashing.
                if (listServiceBelowHash.ContainsKey(oid))
                {
                    Hashtable internalHashtable = (Hashtable)listServiceBelowHash[oid];
                    if(internalHashtable.ContainsKey(nameKey))
                    {
                        answer = (ObjectId[])internalHashtable[nameKey];
                    }
                }
                else
                {
                    // Creating the inner table here ensures the lookup after the service call
                    // always finds one to store into.
                    listServiceBelowHash.Add(oid, new Hashtable());
                }
                // A stored null result is treated as a miss, and the server is asked again; its
                // answer replaces the stored null.
                if (answer == null)
                {
                    // The service receives the original name, possibly null; only the cache key
                    // uses "".
                    answer = serviceCat_.listServicesBelow(name, oid);
                    Hashtable internalHashtable = (Hashtable)listServiceBelowHash[oid];
                    internalHashtable[nameKey] = answer;
                }
                DateTime end = DateTime.Now;
                TimeSpan diff = end - start;
                ErrorUtil.ReportSilentMsg(">>>>CatalogServiceCache.listServicesBelow: " + diff.TotalMilliseconds + "ms");
                return answer;
            }
            catch (Exception ex)
            {
                // Any exception, from the service or from the tables, is reported and turned into
                // an empty array. Callers cannot tell a failure from an empty result.
                ErrorUtil.ReportException(ex);
                return new ObjectId[0];
            }
        }

        public ObjectId[] listDataPartitionsAt(ObjectId oid)
        {
            try
            {
                ErrorUtil.ReportSilentMsg(">>>CatalogServiceCache.listDataPartitionAt " + ObjectIdTools.toString(oid));
            }
            catch (Exception ex) { }
            DateTime start = DateTime.Now;
            String oidStr = ObjectIdTools.toString(oid);
            DateTime now = DateTime.Now;
            // Same freshness rule as the listing caches: an entry older than Cache.OutdateMin
            // minutes is refetched. Nothing sets a MinValue mark here.
            if (listDataPartitionsAtTime_.ContainsKey(oidStr))
            {
                DateTime earlierTime = (DateTime)listDataPartitionsAtTime_[oidStr];
                TimeSpan timeSpan = now.Subtract(earlierTime);
                if (timeSpan.TotalMinutes > Cache.OutdateMin)
                {
                    updateListDataPartitionsAtCache(oid);
                }

            }
            else
            {
                updateListDataPartitionsAtCache(oid);
            }
            // If the first fetch for an oid failed, no entry exists and the indexer yields null.
            // If a refresh failed, the older array is returned with its old time, so the next call
            // tries again.
            ObjectId[] answer = (ObjectId[])listDataPartitionsAtMap_[oidStr];
            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            ErrorUtil.ReportSilentMsg(">>>>CatalogServiceCache.listDataPartitionsAt: " + diff.TotalMilliseconds + "ms");
            return answer;
        }
        /// <summary>
        /// Exceptions are reported and not rethrown, so listDataPartitionsAt always goes on to read
        /// the map.
        /// </summary>
        private void updateListDataPartitionsAtCache(ObjectId oid)
        {
            try
            {
                String oidStr = ObjectIdTools.toString(oid);
                DateTime now = DateTime.Now;
                ObjectId[] contents = serviceCat_.listDataPartitionsAt(oid);
                if (listDataPartitionsAtTime_.ContainsKey(oidStr))
                {
                    listDataPartitionsAtTime_.Remove(oidStr);
                }
                listDataPartitionsAtTime_.Add(oidStr, now);
                if (listDataPartitionsAtMap_.ContainsKey(oidStr))
                {
                    listDataPartitionsAtMap_.Remove(oidStr);
                }
                listDataPartitionsAtMap_.Add(oidStr, contents);
            }
            catch (Exception ex)
            {
                ErrorUtil.ReportException(ex);
            }
        }

    }

    /// <summary>
    /// Access to one CDS server: its base URL, e.g. http://localhost:8090/cds/, and the login
    /// that its service wrappers use.
    /// </summary>
    public class CdsServerAccess
    {
        /// <summary>
        /// The only wrapper this class holds; it is built once in the constructor.
        /// </summary>
        private UserManagerServiceCache userManager_;
        public CdsServerAccess(String url, String userId, String userPwd)
        {
            // The service name is appended to url with no separator added, so url must end with
            // "/" as in the summary's example.
            userManager_ = new UserManagerServiceCache(url + "WSUserManagerImplService", userId, userPwd);
        }

        /// <summary>
        /// Returns the same instance on every call, so any state it keeps is shared by all callers.
        /// </summary>
        public UserManagerServiceCache getUserManagerImplService()
        {
            return userManager_;
        }
    }
}

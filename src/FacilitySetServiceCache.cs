using System;
using System.Collections;

namespace SyteLio.ServerAccess {

 /// <summary>
 /// Caching wrapper for the facility set web service.
 /// </summary>
 public class FacilitySetServiceCache
 {
  private WSFacilitySetImplService facilityService_;
  // cache holds date of last retrieval
  private Hashtable listContentTime_ = new Hashtable();
  // cache stores list of ContentDescriptors
  private Hashtable listContentMap_ = new Hashtable();
  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="url"></param>
  /// <param name="userId"></param>
  /// <param name="userPwd"></param>
  public FacilitySetServiceCache(string url, string userId, string userPwd)
  {
   facilityService_ = new WSFacilitySetImplService(url);
   facilityService_.Credentials = new System.Net.NetworkCredential(userId, userPwd);
   facilityService_.PreAuthenticate = true;
   // The timeout is in milliseconds and defaults to 30000 when the config has no value.
   facilityService_.Timeout = Convert.ToInt32(EvnoRex.ConfigurationManager.ConfigReader.GetValue("Timeout", "30000"));
  }

  /// <summary>
  /// Get a work instruction by service object identifier.
  /// </summary>
  /// <param name="oid">work instruction identifier</param>
  /// <returns>work instruction</returns>
  public Facility getFacility(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>FacilitySetServiceCache.getFacility " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   Facility ret =  facilityService_.getFacility(oid);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>FacilitySetServiceCache.getFacility: " + elapsedSpan.TotalMilliseconds + "ms");
   return ret;
  }

  /// <summary>
  /// update the externalId of a Facility (#212)
  /// </summary>
  /// <param name="serviceObjectOid"></param>
  /// <param name="currentId"></param>
  /// <param name="newId"></param>
  /// <returns></returns>
  public ObjectId updateExternalId(ObjectId serviceObjectOid, string currentId, string newId)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>FacilitySetServiceCache.updateExternalId (" + currentId + ") to (" + newId + ")"); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   ObjectId ret = facilityService_.updateExternalId(serviceObjectOid, currentId, newId);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>FacilitySetServiceCache.updateExternalId: " + elapsedSpan.TotalMilliseconds + "ms");
   return ret;
  }

  /// <summary>
  /// get a Facility for external id (#212)
  /// </summary>
  /// <param name="serviceObjectOid"></param>
  /// <param name="id"></param>
  /// <returns></returns>
  public Facility getFacilityForExternalId(ObjectId serviceObjectOid, string id)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>FacilitySetServiceCache.getFacilityForExternalId " + ObjectIdTools.toString(serviceObjectOid) + " , " + id); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   Facility ret =  facilityService_.getFacilityForExternalId(serviceObjectOid, id);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>FacilitySetServiceCache.getFacilityForExternalId  " + elapsedSpan.TotalMilliseconds + "ms");
   return ret;
  }

  /// <summary>
  /// Create or modify a facility.
  /// </summary>
  /// <param name="facility">Work instruction to create or modify</param>
  /// <returns>Work instruction object identifier</returns>
  public ObjectId saveFacility(ObjectId oid, Facility facility) 
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>FacilitySetServiceCache.saveFacility " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   ObjectId ret = facilityService_.saveFacility(oid, facility);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>FacilitySetServiceCache.saveFacility  " + elapsedSpan.TotalMilliseconds + "ms");
   return ret;
  }

  /// <summary>
  /// Get list of work instruction facility contents.
  /// </summary>
  /// <param name="oid">work instruction whose contents to list</param>
  /// <returns>contents description</returns>
  public ContentDescriptor[] listContent(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>FacilitySetServiceCache.listContent " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   string key = ObjectIdTools.toString(oid);
   // Content lists have no expiry or outdate step; once loaded they are served from cache for the
   // life of this instance.
   if ( !listContentTime_.Contains(key))
   {
    updateListContentCache(oid);  
   }
   ContentDescriptor[] contentDescriptors = (ContentDescriptor[])listContentMap_[key];
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>FacilitySetServiceCache.listContent: " + elapsedSpan.TotalMilliseconds + "ms");
   return contentDescriptors;
  }

  /// <summary>
  /// Update list of work instruction facility contents.
  /// </summary>
  /// <param name="oid">work instruction whose contents to list</param>
  private void updateListContentCache(ObjectId oid)
  {
   string key = ObjectIdTools.toString(oid);
   DateTime current_time = System.DateTime.Now;
   // The service is called before any table changes, so a failing call leaves the existing cache
   // untouched and the exception reaches the caller.
   ContentDescriptor[] contentDescriptors = facilityService_.listContent(oid);
   // Remove before Add because Hashtable.Add throws on an existing key.
   if (listContentTime_.ContainsKey(key)) listContentTime_.Remove(key);
   listContentTime_.Add(key, current_time);
   if (listContentMap_.ContainsKey(key)) listContentMap_.Remove(key);
   listContentMap_.Add(key, contentDescriptors);
  }
 }
}

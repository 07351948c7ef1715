/*
 * Wraps the user manager web service proxy: every public call logs its start and elapsed time, and
 * reads are served from in-memory Hashtables. Account lists, group lists and single accounts each
 * use a value table plus a timestamp table, both keyed by ObjectIdTools.toString(oid). An entry is
 * refetched once it is older than Cache.OutdateMin minutes, and write methods stamp
 * DateTime.MinValue so the next read fetches again. A separate login table with no expiry backs
 * getUserAccountFor. Static helpers resolve the current user from ServerAccessConfigDialog and
 * store UI settings in that account's preferences, or in a per-login file when there is no
 * account.
 */
using System;
using System.Collections;
using System.IO;

namespace SyteLio.ServerAccess {
 /// <summary>
 /// UserManager processing
 /// </summary>
 public class UserManagerServiceCache
 {
  private WSUserManagerImplService userManagerSet_;  

  // cache holds date of last retrieval
  private Hashtable listAccountsTime_ = new Hashtable();
  // cache stores list of AccountDescriptors
  private Hashtable listAccountsMap_ = new Hashtable();
  // cache holds date of last retrieval
  private Hashtable getUserAccountTime_ = new Hashtable();
  // cache stores UserAccount
  private Hashtable getUserAccountMap_ = new Hashtable();
  // cache holds date of last retrieval
  private Hashtable listGroupsTime_ = new Hashtable();
  // cache stores list of ContentDescriptors
  private Hashtable listGroupsMap_ = new Hashtable();
  // hash of ObjectIds and (hashtable of logins ) UserAccount
  private Hashtable userAccountHash = new Hashtable();

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="url"></param>
  /// <param name="userId"></param>
  /// <param name="userPwd"></param>
  public UserManagerServiceCache(string url, string userId, string userPwd)
  {
   userManagerSet_ = new WSUserManagerImplService(url);
   userManagerSet_.Credentials = new System.Net.NetworkCredential(userId, userPwd);
   userManagerSet_.PreAuthenticate = true;
   // Convert.ToInt32 throws if the configured "Timeout" value is not a whole number, so a bad
   // setting stops construction.
   userManagerSet_.Timeout = Convert.ToInt32(EvnoRex.ConfigurationManager.ConfigReader.GetValue("Timeout", "30000"));
  }

  /// <summary>
  /// Get UserAccount by login (instead of ObjectId)
  /// </summary>
  /// <param name="login"></param>
  /// <returns></returns>
  public UserAccount getUserAccountFor(ObjectId serviceObjectOid, string login)
  {
   // The start message is wrapped in try/catch so that a failure while building or reporting it
   // cannot stop the service call; the closing timing message is not wrapped this way.
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.getUserAccountFor " + ObjectIdTools.toString(serviceObjectOid) + " " + login); }
   catch (Exception) { }
   UserAccount userAccount = null;

   DateTime start_time = System.DateTime.Now;
   Hashtable accountHash;
   // The login cache is two-level: service object id to a table of login to UserAccount, with no
   // expiry, so an entry stays until this instance deletes an account or is dropped.
   if (userAccountHash.ContainsKey(serviceObjectOid))
   {
    accountHash = (Hashtable) (userAccountHash[serviceObjectOid]);
    // A hit here returns the stored object without calling the service.
    if (accountHash.Contains(login))
    {
     userAccount = (UserAccount) (accountHash[login]);
    }
   }
   else
   {
    userAccountHash.Add(serviceObjectOid, new Hashtable());
   }

   // Only non-null results are stored, so a login the service does not know is asked for again on
   // every call.
   if (userAccount == null) 
   {
    Hashtable loginHash;
    try 
    {
     userAccount = userManagerSet_.getUserAccountFor(serviceObjectOid, login); 
     if (userAccount != null)
     {
      loginHash = (Hashtable) (userAccountHash[serviceObjectOid]);
      loginHash.Add(login, userAccount);
     }
    }
    catch (Exception e)
    {
     // Service errors are reported silently and the method returns null, so a caller cannot tell a
     // failure from an unknown login.
     ErrorReporting.ErrorUtil.ReportSilentException(e);
    }
   } 
 
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.getUserAccountFor: " + elapsedSpan.TotalMilliseconds + "ms");
   return userAccount;
  }

  /// <summary>
  /// reset the current password of a account
  /// </summary>
  /// <param name="oid"></param>
  /// <param name="pwd"></param>
  public void resetPassword(ObjectId oid, string pwd)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.resetPassword " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   // Password calls pass straight through and leave every cache as it is.
   userManagerSet_.resetPassword(oid, pwd);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.resetPassword: " + elapsedSpan.TotalMilliseconds + "ms");
  }

  /// <summary>
  /// change (by the user) the current password of a account
  /// </summary>
  /// <param name="oid"></param>
  /// <param name="oldPwd"></param>
  /// <param name="newPwd"></param>
  /// <returns>true is the change was successfull</returns>
  public bool changePassword(ObjectId oid, string oldPwd, string newPwd)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.changePassword " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   bool ret = userManagerSet_.changePassword(oid, oldPwd, newPwd);
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.changePassword " + (ret?"succeeded":"failed") + ": " + elapsedSpan.TotalMilliseconds + "ms");
   return ret;
  }

  /// <summary>
  /// Save a UserAccount
  /// </summary>
  /// <param name="ua"></param>
  public ObjectId saveUserAccount(ObjectId oid, UserAccount ua)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.saveUserAccount " + ObjectIdTools.toString(oid) + " " + ObjectIdTools.toString(ua.objectId)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;

   //outdate chashes
   outdateListAccountsCache(ObjectIdTools.toString(oid));

   // The account list of the container oid is outdated before the call, and the single-account
   // entry only after it, because that key is the oid the service returns.
   ObjectId ret_oid = userManagerSet_.saveUserAccount(oid, ua);

   // outdate only restamps entries that already exist, so a newly created account has nothing to
   // outdate; the login table in userAccountHash is not touched.
   outdateGetUserAccountCache(ObjectIdTools.toString(ret_oid));

   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.saveUserAccount: " + elapsedSpan.TotalMilliseconds + "ms");   
   return ret_oid;
  }

  /// <summary>
  /// Delete a UserAccount
  /// </summary>
  /// <param name="oid"></param>
  public void deleteUserAccount(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.deleteUserAccount " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   
   //clear chashes
   listAccountsTime_.Clear();
   // Deleting clears the account lists and the login tables for every key, since it is not known
   // here which of them held the account, and outdates the account itself.
   listAccountsMap_.Clear();
   userAccountHash.Clear();
   outdateGetUserAccountCache(ObjectIdTools.toString(oid));

   // The caches are cleared before the service call, so they stay empty even if the delete throws.
   userManagerSet_.deleteUserAccount(oid);
   
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.deleteUserAccount: " + elapsedSpan.TotalMilliseconds + "ms");   
  }

  /// <summary>
  /// Save a user group
  /// </summary>
  /// <param name="ug"></param>
  public ObjectId saveUserGroup(ObjectId oid, UserGroup ug)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.saveuserGroup " + ObjectIdTools.toString(oid) + " " + ObjectIdTools.toString(ug.objectId)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;

   //outdate chashes
   outdateListGroupsCache(ObjectIdTools.toString(oid));
   
   // Saving a group outdates only the group list of oid; no single-group cache exists.
   ObjectId ret_oid = userManagerSet_.saveUserGroup(oid, ug);

   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.saveUserGroup: " + elapsedSpan.TotalMilliseconds + "ms");   
   return ret_oid;
  }

  /// <summary>
  /// Delete a UserGroup
  /// </summary>
  /// <param name="oid"></param>
  public void deleteUserGroup(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.deleteUserGroup " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   
   //clear chashes
   listGroupsTime_.Clear();
   // Every group list is dropped, since the lists that held the deleted group are not known here.
   listGroupsMap_.Clear();

   userManagerSet_.deleteUserGroup(oid);
   
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpan = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.deleteUserGroup: " + elapsedSpan.TotalMilliseconds + "ms");   
  }

  /// <summary>
  /// Get list of Groups
  /// </summary>
  /// <returns></returns>
  public ContentDescriptor[] listGroups(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.listGroups " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;

   string key = ObjectIdTools.toString(oid);

   DateTime current_time = System.DateTime.Now;
   DateTime cache_date_time;
   TimeSpan elapsedSpan;
   // Worked example, if OutdateMin were 10: an entry stamped at 10:00 is reused at 10:08 and
   // refetched at 10:11. An entry stamped DateTime.MinValue is always older than the limit.
   if (listGroupsTime_.Contains(key))
   {
    cache_date_time = (DateTime)listGroupsTime_[key];
    elapsedSpan = current_time.Subtract(cache_date_time);
    if (elapsedSpan.TotalMinutes > Cache.OutdateMin) 
     updateListGroupsCache(oid);
   } 
   else
   {
    updateListGroupsCache(oid);
   }
   // The table is read after any refresh; an exception from the refresh propagates to the caller,
   // because listGroups has no catch.
   ContentDescriptor[] contentDescriptors = (ContentDescriptor[])listGroupsMap_[key];
   
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpanE = end_time.Subtract(start_time);
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.listGroups: " + elapsedSpanE.TotalMilliseconds + "ms");
   return contentDescriptors;
  }

  /// <summary>
  /// Update list of Groups
  /// </summary>
  private void updateListGroupsCache(ObjectId oid)
  {
   string key = ObjectIdTools.toString(oid);
   // The time is taken before the service call, so an entry's age counts from when the request
   // started.
   DateTime current_time = System.DateTime.Now;
   // The service is called before either table is touched, so a throwing call leaves the old entry
   // and its timestamp as they were.
   ContentDescriptor[] contentDescriptors = userManagerSet_.listGroups(oid);
   if (listGroupsTime_.ContainsKey(key)) listGroupsTime_.Remove(key);
   listGroupsTime_.Add(key, current_time);
   if (listGroupsMap_.ContainsKey(key)) listGroupsMap_.Remove(key);
   listGroupsMap_.Add(key, contentDescriptors);
  }

  /// <summary>
  /// Outdate list of groups
  /// </summary>
  private void outdateListGroupsCache(string key)
  {
   // Keys with no entry need no marking, because a missing key is fetched on its next read anyway;
   // Remove then Add overwrites the timestamp.
   if (listGroupsTime_.Contains(key)) 
   {
    listGroupsTime_.Remove(key);
    listGroupsTime_.Add(key, DateTime.MinValue);       
   }  
  }  

  /// <summary>
  /// Get the user account.
  /// </summary>
  /// <returns>User account</returns>
  public UserAccount getUserAccount(ObjectId oid, bool bypassCache)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.getUserAccount " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;

   string key = ObjectIdTools.toString(oid);

   DateTime current_time = System.DateTime.Now;
   DateTime cache_date_time;
   TimeSpan elapsedSpan;
   // A cached account is refetched once it is older than Cache.OutdateMin minutes; an entry
   // stamped DateTime.MinValue by outdateGetUserAccountCache always counts as expired. bypassCache
   // or a first read fetches it too.
   if (!bypassCache && getUserAccountTime_.Contains(key))
   {
    cache_date_time = (DateTime)getUserAccountTime_[key];
    elapsedSpan = current_time.Subtract(cache_date_time);
    if (elapsedSpan.TotalMinutes > Cache.OutdateMin) 
     updateGetUserAccountCache(oid);
   } 
   else
   {
    updateGetUserAccountCache(oid);
   }
   UserAccount userAccount = (UserAccount)getUserAccountMap_[key];
   
   DateTime end_time = System.DateTime.Now;
   TimeSpan elapsedSpanE = end_time.Subtract(start_time);
   // CacheHit logs bypassCache itself, so it reads True when the cache was skipped.
   ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.getUserAccount: " + elapsedSpanE.TotalMilliseconds + "ms _ CacheHit=" + Convert.ToString(bypassCache));
   return userAccount;
  }

  /// <summary>
  /// Update UserAccount
  /// </summary>
  private void updateGetUserAccountCache(ObjectId oid)
  {
   string key = ObjectIdTools.toString(oid);
   DateTime current_time = System.DateTime.Now;
   // As with the group list, the fetch happens before the tables change, so a failed fetch keeps
   // the previous account and timestamp.
   UserAccount userAccount = userManagerSet_.getUserAccount(oid);
   if (getUserAccountTime_.ContainsKey(key)) getUserAccountTime_.Remove(key);
   getUserAccountTime_.Add(key, current_time);
   if (getUserAccountMap_.ContainsKey(key)) getUserAccountMap_.Remove(key);
   getUserAccountMap_.Add(key, userAccount);
  }

  /// <summary>
  /// Outdate UserAccount
  /// </summary>
  private void outdateGetUserAccountCache(string key)
  {
   if (getUserAccountTime_.Contains(key)) 
   {
    getUserAccountTime_.Remove(key);
    getUserAccountTime_.Add(key, DateTime.MinValue);       
   }
  }  

  /// <summary>
  /// Get list of Accounts
  /// </summary>
  /// <returns></returns>
  public AccountDescriptor[] listAccounts(ObjectId oid)
  {
   try { ErrorReporting.ErrorUtil.ReportSilentMsg(">>>UserManagerServiceCache.listAccounts " + ObjectIdTools.toString(oid)); }
   catch (Exception) { }
   DateTime start_time = System.DateTime.Now;
   // Unlike listGroups, every failure here is reported through ReportException and turned into an
   // empty array, so callers never see null from a failed fetch.
   try
   {
    string key = ObjectIdTools.toString(oid);

    DateTime current_time = System.DateTime.Now;
    DateTime cache_date_time;
    TimeSpan elapsedSpan;
    if (listAccountsTime_.Contains(key))
    {
     cache_date_time = (DateTime)listAccountsTime_[key];
     elapsedSpan = current_time.Subtract(cache_date_time);
     if (elapsedSpan.TotalMinutes > Cache.OutdateMin) 
      updateListAccountsCache(oid);
    } 
    else
    {
     updateListAccountsCache(oid);
    }
    AccountDescriptor[] accountDescriptors = (AccountDescriptor[])listAccountsMap_[key];
   
    DateTime end_time = System.DateTime.Now;
    TimeSpan elapsedSpanE = end_time.Subtract(start_time);
    ErrorReporting.ErrorUtil.ReportSilentMsg(">>>>UserManagerServiceCache.listAccounts: " + elapsedSpanE.TotalMilliseconds + "ms");
    return accountDescriptors;
   }
   catch (Exception e)
   {
    ErrorReporting.ErrorUtil.ReportException(e);
    return new AccountDescriptor[0];
   }
  }

  /// <summary>
  /// Update list of Accounts
  /// </summary>
  private void updateListAccountsCache(ObjectId oid)
  {
   string key = ObjectIdTools.toString(oid);
   DateTime current_time = System.DateTime.Now;
   AccountDescriptor[] accountDescriptors = userManagerSet_.listAccounts(oid);
   if (listAccountsTime_.ContainsKey(key)) listAccountsTime_.Remove(key);
   listAccountsTime_.Add(key, current_time);
   if (listAccountsMap_.ContainsKey(key)) listAccountsMap_.Remove(key);
   listAccountsMap_.Add(key, accountDescriptors);
  }

  /// <summary>
  /// Outdate list of Accounts
  /// </summary>
  public void outdateListAccountsCache(string key)
  {
   // Public so that code outside this class can force the account list of a container to be
   // refetched on its next read.
   if (listAccountsTime_.Contains(key)) 
   {
    listAccountsTime_.Remove(key);
    listAccountsTime_.Add(key, DateTime.MinValue);       
   }  
  }

  /// <summary>
  /// Resolves the logged-in user: Login from the config singleton is looked up under the ObjectId
  /// built from its Customer value, through the no-expiry login table.
  /// </summary>
  public static UserAccount getUserAccountForCurrentUser() 
  {
   UserManagerServiceCache usmc = ServerAccessConfigDialog.getSingleton().getServerAccess().getUserManagerImplService();
   string login = ServerAccessConfigDialog.getSingleton().Login;
   //#357
   ObjectId oid = ObjectIdTools.construct(ServerAccessConfigDialog.getSingleton().Customer);
   try 
   {
    UserAccount ua = usmc.getUserAccountFor(oid, login); 
    // Null comes back both when the login is unknown and when the lookup fails.
    if (ua != null)
     return ua;
   } 
   catch (Exception e)
   {
    ErrorReporting.ErrorUtil.ReportSilentException(e);
   }
   return null;
  }

  /// <summary>
  /// Saves ua under the customer oid only when the current login resolves to an account; the
  /// looked-up account is used just as that check, and errors are reported silently.
  /// </summary>
  public static void saveUserAccountForCurrentUser(UserAccount ua) 
  {
   UserManagerServiceCache usmc = ServerAccessConfigDialog.getSingleton().getServerAccess().getUserManagerImplService();
   string login = ServerAccessConfigDialog.getSingleton().Login;
   ObjectId oid = ObjectIdTools.construct(ServerAccessConfigDialog.getSingleton().Customer);
   try 
   {
    UserAccount ua_cds = usmc.getUserAccountFor(oid, login); 
    if (ua_cds != null)
    {
     usmc.saveUserAccount(oid, ua);
    }
   } 
   catch (Exception e)
   {
    ErrorReporting.ErrorUtil.ReportSilentException(e);
   }
  }

  /// <summary>
  /// With an account, the named preference is returned only when the stored version label matches
  /// PREF_UI_VERSION. For example, a stored label value of "2" against a requested "3" gives null.
  /// Without an account the setting comes from the per-login layout file.
  /// </summary>
  public static string loadUserSetting(UserAccount ua, string PREF_UI_VERSION_LABEL, string PREF_UI_VERSION, string PREF_UI_NAME)
  {
   if (ua != null)
   {
    if (checkUIVersion(PREF_UI_VERSION_LABEL, PREF_UI_VERSION, ua))
    {
     // Null comes back when preferences is null or no property has the name PREF_UI_NAME.
     if (ua.preferences != null)
     {
      foreach (Property prop in ua.preferences)
      {
       if (prop.name == PREF_UI_NAME) 
       {
        return prop.value.ToString();
       }
      }
     }
     return null;
    }
    else
    {
     return null;
    }
   } 
   else
   {
    string PREF_UI_FILENAME = getLayoutFilename(PREF_UI_VERSION_LABEL, PREF_UI_VERSION, PREF_UI_NAME);
    // A missing or zero-length file yields "" rather than null, unlike the account path.
    if (!File.Exists(PREF_UI_FILENAME) || new FileInfo(PREF_UI_FILENAME).Length == 0)
    {
     return "";
    }
    else
    {
     System.IO.TextReader stream = new System.IO.StreamReader(PREF_UI_FILENAME);
     string layout = stream.ReadToEnd();
     stream.Close();
     return layout;
    }
   }
  }

  /// <summary>
  /// With an account this only changes ua in memory; it reaches the server only if the caller then
  /// saves the account, for example through saveUserAccountForCurrentUser.
  /// </summary>
  public static void saveUserSetting(UserAccount ua, string PREF_UI_VERSION_LABEL, string PREF_UI_VERSION, string PREF_UI_NAME, string PREF_UI_VALUE)
  {
   if (ua != null)
   {
    addUserProperty(ua, PREF_UI_VERSION_LABEL, PREF_UI_VERSION);
    addUserProperty(ua, PREF_UI_NAME, PREF_UI_VALUE);
   }
   else
   {
    string PREF_UI_FILENAME = getLayoutFilename(PREF_UI_VERSION_LABEL, PREF_UI_VERSION, PREF_UI_NAME);
    // The false argument makes StreamWriter overwrite the file rather than append to it.
    System.IO.TextWriter file = new System.IO.StreamWriter(PREF_UI_FILENAME, false);
    file.Write(PREF_UI_VALUE);
    file.Close();
   }
  }

  private static string getLayoutFilename(string PREF_UI_VERSION_LABEL, string PREF_UI_VERSION, string PREF_UI_NAME)
  {
   string pref_ui_filename;
   string login = ServerAccessConfigDialog.getSingleton().Login;
   string domain = ServerAccessConfigDialog.getSingleton().Domain;
   // The path nests a fixed folder under the user's application data, then Layout, "<label>
   // <version>", the setting name and the domain, with "<login>.dat" as the file, so each version,
   // setting, domain and login gets its own file.
   string layoutFilenameDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AnyModal CDS";
   layoutFilenameDir += @"\Layout";
   layoutFilenameDir = layoutFilenameDir + @"\" + PREF_UI_VERSION_LABEL + " " + PREF_UI_VERSION;
   layoutFilenameDir = layoutFilenameDir + @"\" + PREF_UI_NAME;
   layoutFilenameDir = layoutFilenameDir + @"\" + domain;
   
   // CreateDirectory creates every missing level and does nothing when the folder exists, so
   // loading also creates the folders even when no file is present yet.
   Directory.CreateDirectory(layoutFilenameDir);

   pref_ui_filename = layoutFilenameDir + @"\" + login + @".dat";
   return pref_ui_filename;
  }

  /// <summary>
  /// Returns false when preferences is null or has no version label; otherwise the first property
  /// with that label decides.
  /// </summary>
  private static bool checkUIVersion(string PREF_UI_VERSION_LABEL, string PREF_UI_VERSION, UserAccount ua)
  {
   Property[] p = ua.preferences;
   if (p == null) 
   {
    return false;
   }
   foreach (Property prop in p)
   {
    if (prop.name == PREF_UI_VERSION_LABEL)
    {
     // The comparison is an exact, case-sensitive string match.
     return (prop.value.ToString() == PREF_UI_VERSION);
    }
   }
   return false;
  }

  /// <summary>
  /// Sets a preference on the in-memory account, creating the array, updating matches in place or
  /// appending a new property.
  /// </summary>
  private static void addUserProperty(UserAccount ua, string propName, string propVal)
  {
   Property[] p = ua.preferences;
   if (p == null)
   {
    p = new Property[1];
    p[0] = new Property();
    p[0].name = propName;
    p[0].value = propVal;
    ua.preferences = p;
   }
   else
   {
    bool found = false;
    // Every property with the name is updated, so duplicates all take the new value.
    foreach (Property prop in p)
    {
     if (prop.name == propName)
     {
      found = true;
      prop.value = propVal;
     }
    }
    if (found)
    {
     ua.preferences = p;
    }
    else
    {
     // Arrays cannot grow, so the properties are copied into an array one longer: two properties
     // plus a new name give three, with the new one at index 2.
     Property[] p2 = new Property[p.Length + 1];
     for (int i = 0; i < p.Length; i++)
     {
      p2[i] = p[i];
     }
     p2[p.Length] = new Property();
     p2[p.Length].name = propName;
     p2[p.Length].value = propVal;
     ua.preferences = p2;
    }
   }
  }
 }
}

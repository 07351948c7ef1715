/*
 * Wraps each call to the document model web service proxy with timing and diagnostic messages sent
 * to ErrorUtil.ReportSilentMsg, and returns the proxy's result unchanged. Each operation sends an
 * entry message inside a try with an empty catch, then times the proxy call with DateTime.Now and
 * reports the duration. All but fetchAbbreviationMap also write a detailed dump when the DMLog
 * configuration value, read again on every call, is true. Failures while logging are swallowed or
 * reported, but exceptions from the proxy call itself are not caught and reach the caller. The
 * constructor builds the one proxy every method shares, so it must run first.
 */
using System;
using SyteLio.ServerAccess.WSDocModel;
using EvnoRex.ConfigurationManager;
using SyteLio.ErrorReporting;

namespace SyteLio.ServerAccess
{
	// This class wraps the web service Proxy into an interface which facilitiates error reporting/logging
	// WARNING: the methods in this class neet to be consistent with the proxy's methods' argument lists !!!

	public class DocumentModelRepositoryServiceCache
	{
		/// <summary>
		/// Created once in the constructor and never reassigned, so every method talks to the same
		/// URL with the same credentials.
		/// </summary>
		private WSDocumentModelRepositoryImplService docModels_;
		/// <summary>
		/// Sets up the proxy before anything is logged, so a failure while logging cannot leave the
		/// wrapper without a configured proxy.
		/// </summary>
		public DocumentModelRepositoryServiceCache(String url, String userId, String userPwd)
		{
			docModels_ = new WSDocumentModelRepositoryImplService(url);
			docModels_.Credentials = new System.Net.NetworkCredential(userId, userPwd);
			// With PreAuthenticate set, the proxy can send the credentials on later requests
			// without first waiting for an authentication challenge.
			docModels_.PreAuthenticate = true;
			try
			{
				// DMLog defaults to "False" when unset; Convert.ToBoolean accepts "True" or
				// "False" in any case, while a value such as "yes" throws FormatException, which
				// lands in the catch below.
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: DocumentModelRepositoryCache initialized for " + url + " with User" + userId);
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is reported; the constructor still completes and the
				// proxy stays usable.
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
		}

		/// <summary>
		/// The only operation without a DMLog dump: it reports just the entry and the duration.
		/// </summary>
		public String fetchAbbreviationMap(ObjectId oid)
		{
			try
			{
				// The empty catch keeps a failing entry message, for example from
				// ObjectIdTools.toString, from stopping the service call.
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.fetchAbbreviationMap oid=" + ObjectIdTools.toString(oid));
			}
			catch (Exception) { }

			// The duration is wall-clock time: a call starting at 10:00:00.100 and ending at
			// 10:00:00.350 reports 250ms.
			DateTime before = DateTime.Now;
			// An exception from the proxy is not caught here, so it propagates and no duration
			// message is written.
			String rv = docModels_.fetchAbbreviationMap(oid);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.fetchAbbreviationMap: " + diff.TotalMilliseconds + "ms");
			return rv;
		}

		/// <summary>
		/// Returns the proxy's array as is; with DMLog on, each entry is listed after the call.
		/// </summary>
		public CodedValue[] listKnownWorktypes(ObjectId oid)
		{
			try
			{
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.listKnownWorktypes oid=" + ObjectIdTools.toString(oid));
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			CodedValue[] rv = docModels_.listKnownWorktypes(oid);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.listKnownWorktypes: " + diff.TotalMilliseconds + "ms");

			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: listKnownWorktypes for " + ObjectIdTools.toString(oid));
					// A null result and an empty array are reported differently: null gives the
					// "returned null" line, and an empty array gives "returned 0 items" with no
					// item lines.
					if (rv == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: --> returned null from server");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: --> returned " + rv.Length + " items");
						// Items are numbered from zero, so a three-element result produces lines
						// prefixed 0., 1. and 2.
						for (int i = 0; i < rv.Length; i++)
						{
							ErrorUtil.ReportSilentMsg("****DMLog: --> " + i + ". code=" + rv[i].code + " codeSystem=" + rv[i].codeSystem + " displayName=" + rv[i].displayName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
			return rv;
		}

		/// <summary>
		/// Runs the same sequence as getMatchingCompleteModel, but also reports the returned
		/// model's OID right after the duration.
		/// </summary>
		public DocumentModel getMatchingCompleteModelParent(ObjectId oid, CodedValue worktype, CodedValue speciality)
		{
			try
			{
				// A null worktype throws NullReferenceException here, which the empty catch
				// swallows, so no entry message appears; the DMLog block below checks worktype for
				// null explicitly.
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.getMatchingCompleteModelParent oid=" + ObjectIdTools.toString(oid) +
					"Worktype=" + worktype.code + " " + worktype.codeSystem + " " + worktype.displayName);
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			DocumentModel rv = docModels_.getMatchingCompleteModelParent(oid, worktype, speciality);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			// The duration is written first inside this try; if rv is null, the OID line then
			// throws and is skipped, but the duration has already been reported.
			try
			{
				ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.getMatchingCompleteModelParent: " + diff.TotalMilliseconds + "ms");
				ErrorUtil.ReportSilentMsg(">>>>returned DocumentModel as OID=" + ObjectIdTools.toString(rv.objectId));
			}
			catch (Exception) { }

			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: getMatchingCompleteModelParent");
					ErrorUtil.ReportSilentMsg("****DMLog: Request Location: " + ObjectIdTools.toString(oid));
					// Request and result fields are each checked for null before use, so this dump
					// still completes when the server returns no model.
					if (worktype == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype. code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName=" + worktype.displayName);
					}
					if (speciality == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality. code=" + speciality.code + " codeSystem=" + speciality.codeSystem + " displayName=" + speciality.displayName);
					}
					if (rv == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: got null DM as result from server");
					}
					else
					{
						if (rv.worktype == null)
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype = null");
						}
						else
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype. code=" + rv.worktype.code + " codeSystem=" + rv.worktype.codeSystem + " displayName=" + rv.worktype.displayName);
						}
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN oid = " + ObjectIdTools.toString(rv.objectId));
						// The model content follows a line break so it starts on its own line in
						// the log.
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN content=\n" + rv.content);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}

			return rv;
		}

		/// <summary>
		/// Unlike the Parent variant, the duration message is written outside a try and no separate
		/// OID line is written after the call.
		/// </summary>
		public DocumentModel getMatchingCompleteModel(ObjectId oid, CodedValue worktype, CodedValue speciality)
		{
			try
			{
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.getMatchingCompleteModel oid=" + ObjectIdTools.toString(oid) + "code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName" + worktype.displayName);
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			DocumentModel rv = docModels_.getMatchingCompleteModel(oid, worktype, speciality);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			// A failure while writing this message propagates to the caller even though the proxy
			// call has already succeeded.
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.getMatchingCompleteModel: " + diff.TotalMilliseconds + "ms");
			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: getMatchingCompleteModel");
					ErrorUtil.ReportSilentMsg("****DMLog: Request Location: " + ObjectIdTools.toString(oid));
					if (worktype == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype. code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName=" + worktype.displayName);
					}
					if (speciality == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality. code=" + speciality.code + " codeSystem=" + speciality.codeSystem + " displayName=" + speciality.displayName);
					}
					if (rv == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: got null DM as result from server");
					}
					else
					{
						if (rv.worktype == null)
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype = null");
						}
						else
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype. code=" + rv.worktype.code + " codeSystem=" + rv.worktype.codeSystem + " displayName=" + rv.worktype.displayName);
						}
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN oid = " + ObjectIdTools.toString(rv.objectId));
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN content=\n" + rv.content);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}

			return rv;

		}

		/// <summary>
		/// Follows the same steps as getMatchingCompleteModelParent, including the OID line after
		/// the duration, but calls the proxy's getMatchingModel.
		/// </summary>
		public DocumentModel getMatchingModel(ObjectId oid, CodedValue worktype, CodedValue speciality)
		{
			try
			{
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.getMatchingCompleteModel oid=" + ObjectIdTools.toString(oid) + "code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName" + worktype.displayName);
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			DocumentModel rv = docModels_.getMatchingModel(oid, worktype, speciality);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			try
			{
				ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.getMatchingModel: " + diff.TotalMilliseconds + "ms");
				// If rv is null this line throws, and the empty catch swallows the exception; the
				// duration above is still reported.
				ErrorUtil.ReportSilentMsg(">>>>returned DocumentModel as OID=" + ObjectIdTools.toString(rv.objectId));
			}
			catch (Exception) { }

			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: getMatchingModel");
					ErrorUtil.ReportSilentMsg("****DMLog: Request Location: " + ObjectIdTools.toString(oid));
					if (worktype == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype. code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName=" + worktype.displayName);
					}
					if (speciality == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality. code=" + speciality.code + " codeSystem=" + speciality.codeSystem + " displayName=" + speciality.displayName);
					}
					if (rv == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: got null DM as result from server");
					}
					else
					{
						if (rv.worktype == null)
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype = null");
						}
						else
						{
							ErrorUtil.ReportSilentMsg("****DMLog: RETURN Worktype. code=" + rv.worktype.code + " codeSystem=" + rv.worktype.codeSystem + " displayName=" + rv.worktype.displayName);
						}
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN oid = " + ObjectIdTools.toString(rv.objectId));
						ErrorUtil.ReportSilentMsg("****DMLog: RETURN content=\n" + rv.content);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
			return rv;
		}

		/// <summary>
		/// Sends the model to the service and returns the ObjectId the service assigns to it.
		/// </summary>
		public ObjectId persistModel(ObjectId serviceOid, DocumentModel dm, String author, String reason)
		{
			try
			{
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.persistModel oid=" + ObjectIdTools.toString(serviceOid));
				// The worktype fields go to Console, not ErrorUtil; a null dm or worktype throws
				// after the entry message, and the remaining Console lines are skipped.
				Console.WriteLine("WT Code = " + dm.worktype.code);
				Console.WriteLine("WT codeSystem=" + dm.worktype.codeSystem);
				if (dm.worktype.displayName != null)
				{
					Console.WriteLine("WT Dispname = " + dm.worktype.displayName);
				}

			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			ObjectId rv = docModels_.persistModel(serviceOid, dm, author, reason);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			// The new OID is part of the duration message, so it is reported even when DMLog is
			// off.
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.persistModel: " + diff.TotalMilliseconds + "ms  --> newOid=" + ObjectIdTools.toString(rv));

			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					// The full model content is written only when DMLog is on, and only after the
					// save has succeeded.
					ErrorUtil.ReportSilentMsg("****DMLog: persistModelContent for oid + " + ObjectIdTools.toString(serviceOid) + " =\n" + dm.content);
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
			return rv;
		}

		/// <summary>
		/// Same sequence and per-item dump as listKnownWorktypes, but calls the proxy's
		/// listWorktypes.
		/// </summary>
		public CodedValue[] listWorktypes(ObjectId oid)
		{
			try
			{
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.listWorktypes oid=" + ObjectIdTools.toString(oid));
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			CodedValue[] rv = docModels_.listWorktypes(oid);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.listWorktypes: " + diff.TotalMilliseconds + "ms");
			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: ListWorktypes for " + ObjectIdTools.toString(oid));
					if (rv == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: --> returned null from server");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: --> returned " + rv.Length + " items");
						for (int i = 0; i < rv.Length; i++)
						{
							ErrorUtil.ReportSilentMsg("****DMLog: --> " + i + ". code=" + rv[i].code + " codeSystem=" + rv[i].codeSystem + " displayName=" + rv[i].displayName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
			return rv;
		}

		/// <summary>
		/// Returns nothing; when the proxy call does not throw, the deletion is taken as done.
		/// </summary>
		public void deleteModel(ObjectId oid)
		{
			try
			{
				// Here the DMLog dump comes before the proxy call, so the request is logged even
				// if the delete then fails.
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: deleteModel " + ObjectIdTools.toString(oid));
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}

			try
			{

				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.deleteModel oid=" + ObjectIdTools.toString(oid));
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			docModels_.deleteModel(oid);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.deleteModel: " + diff.TotalMilliseconds + "ms");
		}

		/// <summary>
		/// Logs the request before calling the service, which makes the DMLog dump the only record
		/// of the arguments of a delete that fails.
		/// </summary>
		public void deleteModels(ObjectId root, CodedValue worktype, CodedValue speciality)
		{
			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					ErrorUtil.ReportSilentMsg("****DMLog: deleteModels root=" + ObjectIdTools.toString(root));
					if (worktype == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request Worktype. code=" + worktype.code + " codeSystem=" + worktype.codeSystem + " displayName=" + worktype.displayName);
					}
					if (speciality == null)
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality = null");
					}
					else
					{
						ErrorUtil.ReportSilentMsg("****DMLog: Request speciality. code=" + speciality.code + " codeSystem=" + speciality.codeSystem + " displayName=" + speciality.displayName);
					}
				}
				}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}

			try
			{

				// With a null worktype this throws, and the exception is swallowed, so no entry
				// message is written; the proxy still receives the null.
				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.deleteModels wt=" + worktype.code);
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			docModels_.deleteModels(root, worktype, speciality);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.deleteModels: " + diff.TotalMilliseconds + "ms");

		}
		/// <summary>
		/// Returns the service's string unchanged; the string itself is never written to the log.
		/// </summary>
		public String getChangeLogHistory(ObjectId root, CodedValue worktype, CodedValue speciality)
		{
			try
			{

				ErrorUtil.ReportSilentMsg(">>>DocumentModelRepositoryServiceCache.getChangeLogHistory wt=" + worktype.code);
			}
			catch (Exception) { }

			DateTime before = DateTime.Now;
			String rv = docModels_.getChangeLogHistory(root, worktype, speciality);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>DocumentModelRepositoryServiceCache.getChangeLogHistory: " + diff.TotalMilliseconds + "ms");
			try
			{
				if (Convert.ToBoolean(ConfigReader.GetValue("DMLog", "False")))
				{
					// When DMLog is on, only the bare prefix is reported, with no request or
					// result details.
					ErrorUtil.ReportSilentMsg("****DMLog: ");
				}
			}
			catch (Exception ex)
			{
				ErrorUtil.ReportSilentMsg("exception during DMLog: " + ex.Message);
			}
			return rv;
		}


	}
}

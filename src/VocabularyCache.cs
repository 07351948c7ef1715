/*
 * Wraps the vocabulary web service proxy so that each call is bracketed by an entry message and a
 * duration message sent to ErrorUtil.ReportSilentMsg, with the proxy's result returned unchanged.
 * None of these messages sit in a try block, so a failure while logging, like any exception from
 * the proxy, reaches the caller. There is no DMLog dump here.
 */
using System;
using SyteLio.ServerAccess.WSVocabulary;
using SyteLio.ErrorReporting;

namespace SyteLio.ServerAccess
{
	// This class wraps the web service Proxy into an interface which facilitiates error reporting/logging
	// WARNING: the methods in this class neet to be consistent with the proxy's methods' argument lists !!!
 
	public class VocabularyCache
	{
		/// <summary>
		/// Created once in the constructor; every method uses this one proxy.
		/// </summary>
		private WSVocabularyImplService vocabularyService_;
		public VocabularyCache(String url, String userId, String userPwd )
		{
			vocabularyService_ = new WSVocabularyImplService(url);
			vocabularyService_.Credentials = new System.Net.NetworkCredential(userId, userPwd);
			vocabularyService_.PreAuthenticate = true;
		}

		public CodedValue[] getCodedValues(ObjectId serviceOid, String codeSystem)
		{
			// The code system is wrapped in single quotes right after the OID, so an empty string
			// shows up as '' rather than vanishing.
			ErrorUtil.ReportSilentMsg(">>>VocabularyCache.getCodedValues " + ObjectIdTools.toString(serviceOid) + "'" +     codeSystem + "'");

			DateTime before = DateTime.Now;
			CodedValue[] rv = vocabularyService_.getCodedValues(serviceOid, codeSystem);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>VocabularyCache.getCodedValues: " + diff.TotalMilliseconds + "ms");

			return rv;
		}

		public VocabularyEntry getVocabularyEntry(ObjectId serviceOid, SimpleCode code)
		{
			// A null code throws NullReferenceException here, before the proxy is called.
			ErrorUtil.ReportSilentMsg(">>>VocabularyCache.getVocabularyEntry " + ObjectIdTools.toString(serviceOid) + "'" + code.code + "'");

			DateTime before = DateTime.Now;
			VocabularyEntry rv = vocabularyService_.getVocabularyEntry(serviceOid, code);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>VocabularyCache.getVocabularyEntry: " + diff.TotalMilliseconds + "ms");

			return rv;
		}

		public void saveVocabularyEntries(ObjectId serviceOid, String codeSystem, VocabularyEntry[] entries)
		{
			ErrorUtil.ReportSilentMsg(">>>VocabularyCache.saveVocabularyEntries " + ObjectIdTools.toString(serviceOid) + "'" + codeSystem + "'");

			DateTime before = DateTime.Now;
			// Nothing is returned; when the call does not throw, the save is taken as done, and
			// only the duration is reported.
			vocabularyService_.saveVocabularyEntries(serviceOid, codeSystem, entries);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>VocabularyCache.saveVocabularyEntries: " + diff.TotalMilliseconds + "ms");
		}
		
		/// <summary>
		/// Same pattern as getCodedValues, but calls the proxy's getCodedValuesLocal.
		/// </summary>
		public CodedValue[] getCodedValuesLocal(ObjectId serviceOid, String codeSystem)
		{
			ErrorUtil.ReportSilentMsg(">>>VocabularyCache.getCodedValuesLocal " + ObjectIdTools.toString(serviceOid) + "'" +     codeSystem + "'");

			DateTime before = DateTime.Now;
			CodedValue[] rv = vocabularyService_.getCodedValuesLocal(serviceOid, codeSystem);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>VocabularyCache.getCodedValuesLocal: " + diff.TotalMilliseconds + "ms");

			return rv;
		}

		/// <summary>
		/// Returns full VocabularyEntry objects for the code system, not just the coded values.
		/// </summary>
		public VocabularyEntry[] getContent(ObjectId  serviceOid, String codeSystem)
		{
			ErrorUtil.ReportSilentMsg(">>>VocabularyCache.getContent " + ObjectIdTools.toString(serviceOid) + "'" + codeSystem + "'");

			DateTime before = DateTime.Now;
			VocabularyEntry[] rv = vocabularyService_.getContent(serviceOid, codeSystem);
			DateTime after = DateTime.Now;
			TimeSpan diff = after - before;
			ErrorUtil.ReportSilentMsg(">>>>VocabularyCache.getContent: " + diff.TotalMilliseconds + "ms");

			return rv;
		}
	}
}

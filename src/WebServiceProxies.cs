/*
 * Each class is a synchronous SOAP client for one CDS web service. Its constructor takes the
 * endpoint URL, and each method packs its arguments in parameter order into an object array. It
 * hands that array, with the operation name, to SoapHttpClientProtocol.Invoke. Invoke serializes
 * the arguments with XmlSerializer using the types in CdsTypes, posts the request, and returns the
 * response values with the return value at index 0, which the method casts to its declared type.
 * Server faults surface as SoapException and transport failures as WebException, both thrown from
 * Invoke.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace SyteLio.ServerAccess
{
	// The SOAP proxies of the CDS server's web services, document/literal. A proxy's URL is the
	// server's base URL followed by its class name.

	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSDepartmentSetImplService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Url is the inherited endpoint property. It can be reassigned later, and each call goes
		/// to whatever it holds at that moment.
		/// </summary>
		public WSDepartmentSetImplService(String url) { Url = url; }

		/// <summary>
		/// Invoke looks up this method on the proxy type by the name string to read its SOAP
		/// metadata, so the string must equal the method name. The array must follow the parameter
		/// order, and index 0 of the result is the return value.
		/// </summary>
		[SoapDocumentMethod]
		public Department getDepartment(ObjectId oid) { return (Department)Invoke("getDepartment", new object[] { oid })[0]; }

		/// <summary>
		/// Only the server's ObjectId comes back. The department passed in is not updated with it,
		/// so a caller that needs the stored id must take it from the result.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId saveDepartment(ObjectId oid, Department department) { return (ObjectId)Invoke("saveDepartment", new object[] { oid, department })[0]; }

		/// <summary>
		/// Void: the array from Invoke is discarded, and success shows only as the absence of an
		/// exception.
		/// </summary>
		[SoapDocumentMethod]
		public void deleteDepartment(ObjectId oid) { Invoke("deleteDepartment", new object[] { oid }); }

		/// <summary>
		/// A null first result passes through the reference cast as null.
		/// </summary>
		[SoapDocumentMethod]
		public Department getDepartmentForExternalId(ObjectId oid, String id) { return (Department)Invoke("getDepartmentForExternalId", new object[] { oid, id })[0]; }

		/// <summary>
		/// currentId and newId are both strings, so swapping them at a call compiles and sends the
		/// pair reversed.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId updateExternalId(ObjectId oid, String currentId, String newId) { return (ObjectId)Invoke("updateExternalId", new object[] { oid, currentId, newId })[0]; }

		/// <summary>
		/// The array result is cast as a whole and returned as received, with no copying or
		/// filtering.
		/// </summary>
		[SoapDocumentMethod]
		public ContentDescriptor[] listContent(ObjectId oid) { return (ContentDescriptor[])Invoke("listContent", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Has the same save, lookup, external-id and listing operations as the department proxy, but
	/// no delete.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSCustomerSetImplService : SoapHttpClientProtocol
	{
		public WSCustomerSetImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public Customer getCustomer(ObjectId oid) { return (Customer)Invoke("getCustomer", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId saveCustomer(ObjectId oid, Customer customer) { return (ObjectId)Invoke("saveCustomer", new object[] { oid, customer })[0]; }

		[SoapDocumentMethod]
		public Customer getCustomerForExternalId(ObjectId oid, String id) { return (Customer)Invoke("getCustomerForExternalId", new object[] { oid, id })[0]; }

		[SoapDocumentMethod]
		public ObjectId updateExternalId(ObjectId oid, String currentId, String newId) { return (ObjectId)Invoke("updateExternalId", new object[] { oid, currentId, newId })[0]; }

		[SoapDocumentMethod]
		public ContentDescriptor[] listContent(ObjectId oid) { return (ContentDescriptor[])Invoke("listContent", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Has the same operations as the customer proxy, over Facility objects.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSFacilitySetImplService : SoapHttpClientProtocol
	{
		public WSFacilitySetImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public Facility getFacility(ObjectId oid) { return (Facility)Invoke("getFacility", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId saveFacility(ObjectId oid, Facility facility) { return (ObjectId)Invoke("saveFacility", new object[] { oid, facility })[0]; }

		[SoapDocumentMethod]
		public Facility getFacilityForExternalId(ObjectId oid, String id) { return (Facility)Invoke("getFacilityForExternalId", new object[] { oid, id })[0]; }

		[SoapDocumentMethod]
		public ObjectId updateExternalId(ObjectId oid, String currentId, String newId) { return (ObjectId)Invoke("updateExternalId", new object[] { oid, currentId, newId })[0]; }

		[SoapDocumentMethod]
		public ContentDescriptor[] listContent(ObjectId oid) { return (ContentDescriptor[])Invoke("listContent", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Unlike the other set proxies, it has no updateExternalId, and its lookup is named
	/// getTranscriberByExternalId. The name string is what goes on the wire, so it must stay as
	/// spelled here.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSTranscriberSetImplService : SoapHttpClientProtocol
	{
		public WSTranscriberSetImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public TranscriberProfile getTranscriber(ObjectId oid) { return (TranscriberProfile)Invoke("getTranscriber", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId saveTranscriber(ObjectId oid, TranscriberProfile tp) { return (ObjectId)Invoke("saveTranscriber", new object[] { oid, tp })[0]; }

		[SoapDocumentMethod]
		public void deleteTranscriber(ObjectId oid) { Invoke("deleteTranscriber", new object[] { oid }); }

		[SoapDocumentMethod]
		public TranscriberProfile getTranscriberByExternalId(ObjectId oid, String id) { return (TranscriberProfile)Invoke("getTranscriberByExternalId", new object[] { oid, id })[0]; }

		[SoapDocumentMethod]
		public ContentDescriptor[] listContent(ObjectId oid) { return (ContentDescriptor[])Invoke("listContent", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Works with RelatedEntity objects, which carry an array of related ids. Adds two operations
	/// that return BundleDescriptor values.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSRelatedEntitySetImplService : SoapHttpClientProtocol
	{
		public WSRelatedEntitySetImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public RelatedEntity getObject(ObjectId oid) { return (RelatedEntity)Invoke("getObject", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId saveObject(ObjectId oid, RelatedEntity entity) { return (ObjectId)Invoke("saveObject", new object[] { oid, entity })[0]; }

		[SoapDocumentMethod]
		public void deleteObject(ObjectId oid) { Invoke("deleteObject", new object[] { oid }); }

		[SoapDocumentMethod]
		public ContentDescriptor[] listContent(ObjectId oid) { return (ContentDescriptor[])Invoke("listContent", new object[] { oid })[0]; }

		/// <summary>
		/// Takes one id and returns one descriptor whose members array lists object ids.
		/// </summary>
		[SoapDocumentMethod]
		public BundleDescriptor buildBundle(ObjectId oid) { return (BundleDescriptor)Invoke("buildBundle", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public BundleDescriptor[] listBundles(ObjectId oid) { return (BundleDescriptor[])Invoke("listBundles", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Catalog queries. Every list method returns bare ObjectId arrays, except
	/// getDataPartitionContentBelow, which returns descriptors.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSCatalogImplService : SoapHttpClientProtocol
	{
		public WSCatalogImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public ContentDescriptor[] getDataPartitionContentBelow(ObjectId root) { return (ContentDescriptor[])Invoke("getDataPartitionContentBelow", new object[] { root })[0]; }

		/// <summary>
		/// Here the name comes before the id. The compiler does not check the order inside the
		/// object array, so it must stay name then oid to match the parameters.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId[] listServicesAt(String name, ObjectId oid) { return (ObjectId[])Invoke("listServicesAt", new object[] { name, oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listServicesBelow(String name, ObjectId oid) { return (ObjectId[])Invoke("listServicesBelow", new object[] { name, oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listAllServicesBelow(String name, ObjectId oid) { return (ObjectId[])Invoke("listAllServicesBelow", new object[] { name, oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listDataPartitionsAt(ObjectId oid) { return (ObjectId[])Invoke("listDataPartitionsAt", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Shares several listing operations with WSCatalogImplService and adds
	/// getDataPartitionContentAt, listMultipleServicesBelow and getCompanyObjectId. The two are
	/// unrelated types, so code typed against one cannot take the other.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSServiceCatalogImplService : SoapHttpClientProtocol
	{
		public WSServiceCatalogImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public ContentDescriptor[] getDataPartitionContentAt(ObjectId root) { return (ContentDescriptor[])Invoke("getDataPartitionContentAt", new object[] { root })[0]; }

		[SoapDocumentMethod]
		public ContentDescriptor[] getDataPartitionContentBelow(ObjectId root) { return (ContentDescriptor[])Invoke("getDataPartitionContentBelow", new object[] { root })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listServicesAt(String name, ObjectId oid) { return (ObjectId[])Invoke("listServicesAt", new object[] { name, oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listServicesBelow(String name, ObjectId oid) { return (ObjectId[])Invoke("listServicesBelow", new object[] { name, oid })[0]; }

		/// <summary>
		/// Sends all the names in one request as a string array, rather than one call per name.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId[] listMultipleServicesBelow(String[] names, ObjectId oid) { return (ObjectId[])Invoke("listMultipleServicesBelow", new object[] { names, oid })[0]; }

		[SoapDocumentMethod]
		public ObjectId[] listDataPartitionsAt(ObjectId oid) { return (ObjectId[])Invoke("listDataPartitionsAt", new object[] { oid })[0]; }

		/// <summary>
		/// Passes an empty argument array, so the request carries only the operation element.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId getCompanyObjectId() { return (ObjectId)Invoke("getCompanyObjectId", new object[0])[0]; }
	}

	/// <summary>
	/// Operations on accounts, groups and passwords. Each password is sent as a plain string
	/// argument.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSUserManagerImplService : SoapHttpClientProtocol
	{
		public WSUserManagerImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public UserAccount getUserAccount(ObjectId oid) { return (UserAccount)Invoke("getUserAccount", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public UserAccount getUserAccountFor(ObjectId oid, String login) { return (UserAccount)Invoke("getUserAccountFor", new object[] { oid, login })[0]; }

		/// <summary>
		/// As with the other saves, the returned id is not written back into ua.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId saveUserAccount(ObjectId oid, UserAccount ua) { return (ObjectId)Invoke("saveUserAccount", new object[] { oid, ua })[0]; }

		[SoapDocumentMethod]
		public void deleteUserAccount(ObjectId oid) { Invoke("deleteUserAccount", new object[] { oid }); }

		[SoapDocumentMethod]
		public AccountDescriptor[] listAccounts(ObjectId oid) { return (AccountDescriptor[])Invoke("listAccounts", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public void resetPassword(ObjectId oid, String pwd) { Invoke("resetPassword", new object[] { oid, pwd }); }

		/// <summary>
		/// The bool is unboxed from the first result. A null there would throw
		/// NullReferenceException rather than read as false.
		/// </summary>
		[SoapDocumentMethod]
		public bool changePassword(ObjectId oid, String oldPwd, String newPwd) { return (bool)Invoke("changePassword", new object[] { oid, oldPwd, newPwd })[0]; }

		[SoapDocumentMethod]
		public ObjectId saveUserGroup(ObjectId oid, UserGroup ug) { return (ObjectId)Invoke("saveUserGroup", new object[] { oid, ug })[0]; }

		[SoapDocumentMethod]
		public void deleteUserGroup(ObjectId oid) { Invoke("deleteUserGroup", new object[] { oid }); }

		[SoapDocumentMethod]
		public ContentDescriptor[] listGroups(ObjectId oid) { return (ContentDescriptor[])Invoke("listGroups", new object[] { oid })[0]; }
	}

	/// <summary>
	/// Unlike the set proxies, the job saves take no separate id, and they answer with a JobStatus
	/// rather than an ObjectId.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSJobControlImplService : SoapHttpClientProtocol
	{
		public WSJobControlImplService(String url) { Url = url; }

		/// <summary>
		/// Takes no arguments, like getCompanyObjectId, and returns the string as sent.
		/// </summary>
		[SoapDocumentMethod]
		public String getServiceVersion() { return (String)Invoke("getServiceVersion", new object[0])[0]; }

		[SoapDocumentMethod]
		public JobStatus saveJob(Job job) { return (JobStatus)Invoke("saveJob", new object[] { job })[0]; }

		/// <summary>
		/// The job and its source document go in one request, in that order.
		/// </summary>
		[SoapDocumentMethod]
		public JobStatus saveJobEnriched(Job job, CdsDocument sourceDocument) { return (JobStatus)Invoke("saveJobEnriched", new object[] { job, sourceDocument })[0]; }

		[SoapDocumentMethod]
		public Job getJob(ObjectId oid) { return (Job)Invoke("getJob", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public JobStatus getStatus(ObjectId oid) { return (JobStatus)Invoke("getStatus", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public void startJob(ObjectId oid) { Invoke("startJob", new object[] { oid }); }

		[SoapDocumentMethod]
		public void cancelJob(ObjectId oid) { Invoke("cancelJob", new object[] { oid }); }

		[SoapDocumentMethod]
		public void finalizeJob(ObjectId oid) { Invoke("finalizeJob", new object[] { oid }); }

		/// <summary>
		/// All four arguments are packed in signature order. maxDocument is a value type, so it is
		/// always sent, even as 0.
		/// </summary>
		[SoapDocumentMethod]
		public Job[] getJobsMultipleStates(TimeInterval ti, int[] jobFilter, ObjectId[] authors, int maxDocument) { return (Job[])Invoke("getJobsMultipleStates", new object[] { ti, jobFilter, authors, maxDocument })[0]; }

		/// <summary>
		/// Takes the same arguments as getJobsMultipleStates but returns JobStatus entries instead
		/// of whole jobs.
		/// </summary>
		[SoapDocumentMethod]
		public JobStatus[] listJobsMultipleStates(TimeInterval ti, int[] jobFilter, ObjectId[] authors, int maxDocument) { return (JobStatus[])Invoke("listJobsMultipleStates", new object[] { ti, jobFilter, authors, maxDocument })[0]; }

		/// <summary>
		/// Takes two ids, the job first and getFor second, and returns a set whose documents array
		/// holds CdsDocument entries.
		/// </summary>
		[SoapDocumentMethod]
		public CdsDocumentSet getEditingDocument(ObjectId oid, ObjectId getFor) { return (CdsDocumentSet)Invoke("getEditingDocument", new object[] { oid, getFor })[0]; }

		[SoapDocumentMethod]
		public void saveEditedDocument(ObjectId oid, CdsDocument doc) { Invoke("saveEditedDocument", new object[] { oid, doc }); }
	}

	/// <summary>
	/// Handles written form models as strings. apply sends an id, an array of sentences and a
	/// string, and returns one string.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSWrittenFormModelServiceImplService : SoapHttpClientProtocol
	{
		public WSWrittenFormModelServiceImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public void installWrittenFormModel(ObjectId serviceOid, String wmf) { Invoke("installWrittenFormModel", new object[] { serviceOid, wmf }); }

		[SoapDocumentMethod]
		public String retrieveWrittenFormModel(ObjectId serviceOid) { return (String)Invoke("retrieveWrittenFormModel", new object[] { serviceOid })[0]; }

		[SoapDocumentMethod]
		public String retrieveHierarchicalWrittenFormModel(ObjectId serviceOid) { return (String)Invoke("retrieveHierarchicalWrittenFormModel", new object[] { serviceOid })[0]; }

		/// <summary>
		/// All three arguments are sent as given, nulls included. The proxy makes no checks.
		/// </summary>
		[SoapDocumentMethod]
		public String apply(ObjectId oid, String[] sentences, String wfr) { return (String)Invoke("apply", new object[] { oid, sentences, wfr })[0]; }
	}
}

namespace SyteLio.ServerAccess.WSDocModel
{
	/// <summary>
	/// ObjectId and CodedValue come from the enclosing SyteLio.ServerAccess namespace by C# name
	/// lookup. DocumentModel comes from this namespace.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSDocumentModelRepositoryImplService : SoapHttpClientProtocol
	{
		public WSDocumentModelRepositoryImplService(String url) { Url = url; }

		/// <summary>
		/// The author and the reason travel as two separate strings after the model.
		/// </summary>
		[SoapDocumentMethod]
		public ObjectId persistModel(ObjectId serviceOid, DocumentModel dm, String author, String reason) { return (ObjectId)Invoke("persistModel", new object[] { serviceOid, dm, author, reason })[0]; }

		[SoapDocumentMethod]
		public CodedValue[] listWorktypes(ObjectId oid) { return (CodedValue[])Invoke("listWorktypes", new object[] { oid })[0]; }

		[SoapDocumentMethod]
		public CodedValue[] listKnownWorktypes(ObjectId oid) { return (CodedValue[])Invoke("listKnownWorktypes", new object[] { oid })[0]; }

		/// <summary>
		/// The three getMatching operations share one signature, so calling the wrong one still
		/// compiles. Only the operation name sent differs.
		/// </summary>
		[SoapDocumentMethod]
		public DocumentModel getMatchingModel(ObjectId oid, CodedValue worktype, CodedValue speciality) { return (DocumentModel)Invoke("getMatchingModel", new object[] { oid, worktype, speciality })[0]; }

		[SoapDocumentMethod]
		public DocumentModel getMatchingCompleteModel(ObjectId oid, CodedValue worktype, CodedValue speciality) { return (DocumentModel)Invoke("getMatchingCompleteModel", new object[] { oid, worktype, speciality })[0]; }

		[SoapDocumentMethod]
		public DocumentModel getMatchingCompleteModelParent(ObjectId oid, CodedValue worktype, CodedValue speciality) { return (DocumentModel)Invoke("getMatchingCompleteModelParent", new object[] { oid, worktype, speciality })[0]; }

		[SoapDocumentMethod]
		public String fetchAbbreviationMap(ObjectId oid) { return (String)Invoke("fetchAbbreviationMap", new object[] { oid })[0]; }

		/// <summary>
		/// Takes the root id and the two coded values in the same order as deleteModels, and
		/// returns one string.
		/// </summary>
		[SoapDocumentMethod]
		public String getChangeLogHistory(ObjectId root, CodedValue worktype, CodedValue speciality) { return (String)Invoke("getChangeLogHistory", new object[] { root, worktype, speciality })[0]; }

		[SoapDocumentMethod]
		public void deleteModel(ObjectId oid) { Invoke("deleteModel", new object[] { oid }); }

		[SoapDocumentMethod]
		public void deleteModels(ObjectId root, CodedValue worktype, CodedValue speciality) { Invoke("deleteModels", new object[] { root, worktype, speciality }); }
	}
}

namespace SyteLio.ServerAccess.WSVocabulary
{
	/// <summary>
	/// Vocabulary operations keyed by a service id and a code-system string. getVocabularyEntry
	/// instead takes the code wrapped in a SimpleCode.
	/// </summary>
	[WebServiceBinding(Namespace = "urn:cds")]
	public class WSVocabularyImplService : SoapHttpClientProtocol
	{
		public WSVocabularyImplService(String url) { Url = url; }

		[SoapDocumentMethod]
		public void saveVocabularyEntries(ObjectId serviceOid, String codeSystem, VocabularyEntry[] entries) { Invoke("saveVocabularyEntries", new object[] { serviceOid, codeSystem, entries }); }

		/// <summary>
		/// getContent returns VocabularyEntry items, while getCodedValues and getCodedValuesLocal
		/// return CodedValue items for the same two arguments.
		/// </summary>
		[SoapDocumentMethod]
		public VocabularyEntry[] getContent(ObjectId serviceOid, String codeSystem) { return (VocabularyEntry[])Invoke("getContent", new object[] { serviceOid, codeSystem })[0]; }

		[SoapDocumentMethod]
		public CodedValue[] getCodedValues(ObjectId serviceOid, String codeSystem) { return (CodedValue[])Invoke("getCodedValues", new object[] { serviceOid, codeSystem })[0]; }

		[SoapDocumentMethod]
		public CodedValue[] getCodedValuesLocal(ObjectId serviceOid, String codeSystem) { return (CodedValue[])Invoke("getCodedValuesLocal", new object[] { serviceOid, codeSystem })[0]; }

		[SoapDocumentMethod]
		public VocabularyEntry getVocabularyEntry(ObjectId serviceOid, SimpleCode code) { return (VocabularyEntry)Invoke("getVocabularyEntry", new object[] { serviceOid, code })[0]; }
	}
}

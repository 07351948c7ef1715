// Part of the stand-in for the CDS server: its twelve services, each answering the operations of
// the library's proxy of the same name from the one store.
using System;
using System.Collections.Generic;
using System.Linq;
using SyteLio.ServerAccess;
using SyteLio.ServerAccess.WSDocModel;
using SyteLio.ServerAccess.WSVocabulary;

namespace CdsServer
{
	/// <summary>
	/// Objects of type T, each under its parentId.
	/// </summary>
	public class ObjectSet<T> where T : class
	{
		protected Store store_;

		public ObjectSet(Store store)
		{
			store_ = store;
		}

		protected ObjectId save(ObjectId oid, T value)
		{
			return store_.save(oid, value, (ObjectId)Store.field(value, "parentId"));
		}

		protected T forExternalId(ObjectId oid, String id)
		{
			return (T)store_.find(e => e.value is T && e.parent == oid.extension && (String)Store.field(e.value, "externalId") == id).Select(e => e.value).FirstOrDefault();
		}

		public ContentDescriptor[] listContent(ObjectId oid)
		{
			return store_.describe(store_.find(e => e.value is T && e.parent == oid.extension));
		}

		public ObjectId updateExternalId(ObjectId oid, String currentId, String newId)
		{
			T value = forExternalId(oid, currentId);
			typeof(T).GetField("externalId").SetValue(value, newId);
			return (ObjectId)Store.field(value, "objectId");
		}
	}

	public class WSDepartmentSetImplService : ObjectSet<Department>
	{
		public WSDepartmentSetImplService(Store store) : base(store) { }
		public Department getDepartment(ObjectId oid) { return store_.get<Department>(oid); }
		public ObjectId saveDepartment(ObjectId oid, Department department) { return save(oid, department); }
		public void deleteDepartment(ObjectId oid) { store_.delete(oid); }
		public Department getDepartmentForExternalId(ObjectId oid, String id) { return forExternalId(oid, id); }
	}

	public class WSCustomerSetImplService : ObjectSet<Customer>
	{
		public WSCustomerSetImplService(Store store) : base(store) { }
		public Customer getCustomer(ObjectId oid) { return store_.get<Customer>(oid); }
		public ObjectId saveCustomer(ObjectId oid, Customer customer) { return save(oid, customer); }
		public Customer getCustomerForExternalId(ObjectId oid, String id) { return forExternalId(oid, id); }
	}

	public class WSFacilitySetImplService : ObjectSet<Facility>
	{
		public WSFacilitySetImplService(Store store) : base(store) { }
		public Facility getFacility(ObjectId oid) { return store_.get<Facility>(oid); }
		public ObjectId saveFacility(ObjectId oid, Facility facility) { return save(oid, facility); }
		public Facility getFacilityForExternalId(ObjectId oid, String id) { return forExternalId(oid, id); }
	}

	public class WSTranscriberSetImplService : ObjectSet<TranscriberProfile>
	{
		public WSTranscriberSetImplService(Store store) : base(store) { }
		public TranscriberProfile getTranscriber(ObjectId oid) { return store_.get<TranscriberProfile>(oid); }
		public ObjectId saveTranscriber(ObjectId oid, TranscriberProfile tp) { return save(oid, tp); }
		public void deleteTranscriber(ObjectId oid) { store_.delete(oid); }
		public TranscriberProfile getTranscriberByExternalId(ObjectId oid, String id) { return forExternalId(oid, id); }
	}

	public class WSRelatedEntitySetImplService
	{
		private Store store_;

		public WSRelatedEntitySetImplService(Store store)
		{
			store_ = store;
		}

		public RelatedEntity getObject(ObjectId oid) { return store_.get<RelatedEntity>(oid); }
		public ObjectId saveObject(ObjectId oid, RelatedEntity entity) { return store_.save(oid, entity, null); }
		public void deleteObject(ObjectId oid) { store_.delete(oid); }

		/// <summary>
		/// The entities whose related ids hold oid.
		/// </summary>
		public ContentDescriptor[] listContent(ObjectId oid)
		{
			return store_.describe(store_.find(e => e.value is RelatedEntity && ((RelatedEntity)e.value).related != null && ((RelatedEntity)e.value).related.Contains(oid)));
		}

		/// <summary>
		/// The bundle of oid and its related ids: the one kept for oid while they are unchanged,
		/// else a new one.
		/// </summary>
		public BundleDescriptor buildBundle(ObjectId oid)
		{
			List<ObjectId> members = new List<ObjectId>();
			members.Add(oid);
			members.AddRange(getObject(oid).related ?? new ObjectId[0]);
			foreach (Store.Entry kept in store_.find(e => e.value is BundleDescriptor && e.parent == oid.extension))
			{
				if (((BundleDescriptor)kept.value).members.SequenceEqual(members))
				{
					return (BundleDescriptor)kept.value;
				}
				store_.entries.Remove(kept.id);
			}
			BundleDescriptor bundle = new BundleDescriptor();
			bundle.members = members.ToArray();
			store_.save(null, bundle, oid);
			return bundle;
		}

		public BundleDescriptor[] listBundles(ObjectId oid)
		{
			return store_.find(e => e.value is BundleDescriptor && ((BundleDescriptor)e.value).members.Contains(oid)).Select(e => (BundleDescriptor)e.value).ToArray();
		}
	}

	/// <summary>
	/// Customers, facilities and departments are the data partitions; transcriber profiles and
	/// user accounts the services. "Below" is at any depth.
	/// </summary>
	public class WSCatalogImplService
	{
		protected Store store_;

		public WSCatalogImplService(Store store)
		{
			store_ = store;
		}

		protected List<Store.Entry> select(bool services, ObjectId oid, bool below)
		{
			return store_.find(e => (services ? e.value is TranscriberProfile || e.value is UserAccount : e.value is Customer || e.value is Facility || e.value is Department)
				&& (below ? store_.chain(e.id).IndexOf(oid.extension) > 0 : e.parent == oid.extension));
		}

		/// <summary>
		/// The ids of the services at or below oid whose id contains any of names (null: all).
		/// </summary>
		protected ObjectId[] services(String[] names, ObjectId oid, bool below)
		{
			return select(true, oid, below).Where(e => names == null || names.Any(name => name == null || e.id.Contains(name))).Select(e => ObjectIdTools.construct(e.id)).ToArray();
		}

		public ContentDescriptor[] getDataPartitionContentBelow(ObjectId root) { return store_.describe(select(false, root, true)); }
		public ObjectId[] listDataPartitionsAt(ObjectId oid) { return select(false, oid, false).Select(e => ObjectIdTools.construct(e.id)).ToArray(); }
		public ObjectId[] listServicesAt(String name, ObjectId oid) { return services(name == null ? null : new String[] { name }, oid, false); }
		public ObjectId[] listServicesBelow(String name, ObjectId oid) { return services(name == null ? null : new String[] { name }, oid, true); }
		public ObjectId[] listAllServicesBelow(String name, ObjectId oid) { return listServicesBelow(name, oid); }
	}

	public class WSServiceCatalogImplService : WSCatalogImplService
	{
		public WSServiceCatalogImplService(Store store) : base(store) { }
		public ContentDescriptor[] getDataPartitionContentAt(ObjectId root) { return store_.describe(select(false, root, false)); }
		public ObjectId[] listMultipleServicesBelow(String[] names, ObjectId oid) { return services(names, oid, true); }
		public ObjectId getCompanyObjectId() { return ObjectIdTools.construct(store_.company); }
	}

	/// <summary>
	/// Accounts and groups under the id given to their save, and the accounts' passwords.
	/// </summary>
	public class WSUserManagerImplService
	{
		private Store store_;
		private Dictionary<String, String> passwords_ = new Dictionary<String, String>();

		public WSUserManagerImplService(Store store)
		{
			store_ = store;
		}

		public UserAccount getUserAccount(ObjectId oid) { return store_.get<UserAccount>(oid); }
		public ObjectId saveUserAccount(ObjectId oid, UserAccount ua) { return store_.save(ua.objectId, ua, oid); }
		public void deleteUserAccount(ObjectId oid) { store_.delete(oid); }
		public ObjectId saveUserGroup(ObjectId oid, UserGroup ug) { return store_.save(ug.objectId, ug, oid); }
		public void deleteUserGroup(ObjectId oid) { store_.delete(oid); }
		public ContentDescriptor[] listGroups(ObjectId oid) { return store_.describe(store_.find(e => e.value is UserGroup && e.parent == oid.extension)); }
		public void resetPassword(ObjectId oid, String pwd) { passwords_[oid.extension] = pwd; }

		private IEnumerable<UserAccount> accounts(ObjectId oid)
		{
			return store_.find(e => e.value is UserAccount && e.parent == oid.extension).Select(e => (UserAccount)e.value);
		}

		public UserAccount getUserAccountFor(ObjectId oid, String login)
		{
			return accounts(oid).FirstOrDefault(ua => ua.login == login);
		}

		public AccountDescriptor[] listAccounts(ObjectId oid)
		{
			return accounts(oid).Select(ua => new AccountDescriptor { objectId = ua.objectId, login = ua.login }).ToArray();
		}

		public bool changePassword(ObjectId oid, String oldPwd, String newPwd)
		{
			String pwd;
			passwords_.TryGetValue(oid.extension, out pwd);
			if (pwd != oldPwd)
			{
				return false;
			}
			passwords_[oid.extension] = newPwd;
			return true;
		}
	}

	/// <summary>
	/// Jobs with their states: 0 new, 1 in progress, 2 finalized, 3 cancelled.
	/// </summary>
	public class WSJobControlImplService
	{
		private Store store_;
		private Dictionary<String, CdsDocument> sources_ = new Dictionary<String, CdsDocument>();
		private Dictionary<String, CdsDocument> edited_ = new Dictionary<String, CdsDocument>();

		public WSJobControlImplService(Store store)
		{
			store_ = store;
		}

		public String getServiceVersion() { return typeof(Store).Assembly.GetName().Version.ToString(); }
		public Job getJob(ObjectId oid) { return store_.get<Job>(oid); }
		public void startJob(ObjectId oid) { getJob(oid).state = 1; }
		public void finalizeJob(ObjectId oid) { getJob(oid).state = 2; }
		public void cancelJob(ObjectId oid) { getJob(oid).state = 3; }

		public JobStatus getStatus(ObjectId oid)
		{
			return new JobStatus { objectId = oid, state = getJob(oid).state };
		}

		public JobStatus saveJob(Job job)
		{
			if (job.objectId == null)
			{
				job.state = 0;
				job.created = DateTime.Now;
			}
			return getStatus(store_.save(job.objectId, job, null));
		}

		public JobStatus saveJobEnriched(Job job, CdsDocument sourceDocument)
		{
			JobStatus status = saveJob(job);
			sources_[status.objectId.extension] = sourceDocument;
			return status;
		}

		/// <summary>
		/// The jobs in one of the states, by one of the authors (none given: any), created within
		/// ti (null: any), at most maxDocument, oldest first.
		/// </summary>
		public Job[] getJobsMultipleStates(TimeInterval ti, int[] jobFilter, ObjectId[] authors, int maxDocument)
		{
			return store_.find(e => e.value is Job).Select(e => (Job)e.value)
				.Where(j => jobFilter.Contains(j.state) && (authors == null || authors.Length == 0 || authors.Contains(j.author))
					&& (ti == null || (j.created >= ti.start && j.created <= ti.end)))
				.OrderBy(j => j.created).Take(maxDocument).ToArray();
		}

		public JobStatus[] listJobsMultipleStates(TimeInterval ti, int[] jobFilter, ObjectId[] authors, int maxDocument)
		{
			return getJobsMultipleStates(ti, jobFilter, authors, maxDocument).Select(j => getStatus(j.objectId)).ToArray();
		}

		public CdsDocumentSet getEditingDocument(ObjectId oid, ObjectId getFor)
		{
			List<CdsDocument> documents = new List<CdsDocument>();
			foreach (Dictionary<String, CdsDocument> kept in new[] { sources_, edited_ })
			{
				if (kept.ContainsKey(oid.extension)) documents.Add(kept[oid.extension]);
			}
			return new CdsDocumentSet { documents = documents.ToArray() };
		}

		public void saveEditedDocument(ObjectId oid, CdsDocument doc)
		{
			if (getJob(oid).state != 1)
			{
				throw new InvalidOperationException("Job " + oid.extension + " is not in progress");
			}
			edited_[oid.extension] = doc;
		}
	}

	/// <summary>
	/// Written form models: lines of spoken=written, kept at an id.
	/// </summary>
	public class WSWrittenFormModelServiceImplService
	{
		private Store store_;
		private Dictionary<String, String> models_ = new Dictionary<String, String>();

		public WSWrittenFormModelServiceImplService(Store store)
		{
			store_ = store;
		}

		public void installWrittenFormModel(ObjectId serviceOid, String wmf) { models_[serviceOid.extension] = wmf; }

		public String retrieveWrittenFormModel(ObjectId serviceOid)
		{
			String model;
			models_.TryGetValue(serviceOid.extension, out model);
			return model;
		}

		/// <summary>
		/// The model of serviceOid or of its nearest ancestor that has one.
		/// </summary>
		public String retrieveHierarchicalWrittenFormModel(ObjectId serviceOid)
		{
			return store_.chain(serviceOid.extension).Where(at => models_.ContainsKey(at)).Select(at => models_[at]).FirstOrDefault();
		}

		public String apply(ObjectId oid, String[] sentences, String wfr)
		{
			String[] rules = (wfr ?? retrieveHierarchicalWrittenFormModel(oid) ?? "").Split('\n').Where(rule => rule.IndexOf('=') > 0).ToArray();
			return String.Join("\n", sentences.Select(sentence =>
			{
				foreach (String rule in rules)
				{
					String[] forms = rule.TrimEnd('\r').Split(new[] { '=' }, 2);
					sentence = sentence.Replace(forms[0], forms[1]);
				}
				return sentence;
			}));
		}
	}

	/// <summary>
	/// Document models, each kept at an id for its worktype and speciality, with their change log.
	/// </summary>
	public class WSDocumentModelRepositoryImplService
	{
		private Store store_;
		// the id a model is kept at, the model, and the logged line
		private List<Tuple<String, DocumentModel, String>> log_ = new List<Tuple<String, DocumentModel, String>>();

		public WSDocumentModelRepositoryImplService(Store store)
		{
			store_ = store;
		}

		private static String code(CodedValue value)
		{
			return value == null ? null : value.code;
		}

		private static bool matches(DocumentModel dm, CodedValue worktype, CodedValue speciality)
		{
			return (worktype == null || code(dm.worktype) == worktype.code) && (speciality == null || code(dm.speciality) == speciality.code);
		}

		private List<Store.Entry> models(String at, CodedValue worktype, CodedValue speciality)
		{
			return store_.find(e => e.value is DocumentModel && e.parent == at && matches((DocumentModel)e.value, worktype, speciality));
		}

		private DocumentModel match(IEnumerable<String> chain, CodedValue worktype, CodedValue speciality)
		{
			return chain.SelectMany(at => models(at, worktype, speciality)).Select(e => (DocumentModel)e.value).FirstOrDefault();
		}

		private CodedValue[] worktypes(List<String> chain)
		{
			return store_.find(e => e.value is DocumentModel && chain.Contains(e.parent)).Select(e => ((DocumentModel)e.value).worktype)
				.GroupBy(worktype => worktype.code).Select(same => same.First()).ToArray();
		}

		public ObjectId persistModel(ObjectId serviceOid, DocumentModel dm, String author, String reason)
		{
			store_.find(e => e.value is DocumentModel && e.parent == serviceOid.extension && code(((DocumentModel)e.value).worktype) == code(dm.worktype)
				&& code(((DocumentModel)e.value).speciality) == code(dm.speciality)).ForEach(e => store_.entries.Remove(e.id));
			log_.Add(Tuple.Create(serviceOid.extension, dm, author + ": " + reason));
			return store_.save(null, dm, serviceOid);
		}

		public CodedValue[] listWorktypes(ObjectId oid) { return worktypes(new List<String> { oid.extension }); }
		public CodedValue[] listKnownWorktypes(ObjectId oid) { return worktypes(store_.chain(oid.extension)); }
		public DocumentModel getMatchingModel(ObjectId oid, CodedValue worktype, CodedValue speciality) { return match(new[] { oid.extension }, worktype, speciality); }
		public DocumentModel getMatchingCompleteModel(ObjectId oid, CodedValue worktype, CodedValue speciality) { return match(store_.chain(oid.extension), worktype, speciality); }
		public DocumentModel getMatchingCompleteModelParent(ObjectId oid, CodedValue worktype, CodedValue speciality) { return match(store_.chain(oid.extension).Skip(1), worktype, speciality); }
		public void deleteModel(ObjectId oid) { store_.delete(oid); }
		public void deleteModels(ObjectId root, CodedValue worktype, CodedValue speciality) { models(root.extension, worktype, speciality).ForEach(e => store_.entries.Remove(e.id)); }

		public String getChangeLogHistory(ObjectId root, CodedValue worktype, CodedValue speciality)
		{
			return String.Join("\n", log_.Where(l => l.Item1 == root.extension && matches(l.Item2, worktype, speciality)).Select(l => l.Item3));
		}

		public String fetchAbbreviationMap(ObjectId oid)
		{
			VocabularyEntry[] entries;
			store_.vocabularies.TryGetValue(Tuple.Create(oid.extension, "Abbreviation"), out entries);
			return String.Join("\n", (entries ?? new VocabularyEntry[0]).Select(e => e.code + "=" + e.displayName));
		}
	}

	/// <summary>
	/// Vocabulary entries, kept by the id they are saved at and their code system.
	/// </summary>
	public class WSVocabularyImplService
	{
		private Store store_;

		public WSVocabularyImplService(Store store)
		{
			store_ = store;
		}

		public void saveVocabularyEntries(ObjectId serviceOid, String codeSystem, VocabularyEntry[] entries)
		{
			store_.vocabularies[Tuple.Create(serviceOid.extension, codeSystem)] = entries;
		}

		public VocabularyEntry[] getContent(ObjectId serviceOid, String codeSystem)
		{
			VocabularyEntry[] entries;
			store_.vocabularies.TryGetValue(Tuple.Create(serviceOid.extension, codeSystem), out entries);
			return entries;
		}

		public CodedValue[] getCodedValuesLocal(ObjectId serviceOid, String codeSystem)
		{
			return (getContent(serviceOid, codeSystem) ?? new VocabularyEntry[0]).Select(e => new CodedValue { code = e.code, codeSystem = codeSystem, displayName = e.displayName }).ToArray();
		}

		/// <summary>
		/// The coded values at serviceOid and at its ancestors.
		/// </summary>
		public CodedValue[] getCodedValues(ObjectId serviceOid, String codeSystem)
		{
			return store_.chain(serviceOid.extension).SelectMany(at => getCodedValuesLocal(ObjectIdTools.construct(at), codeSystem)).ToArray();
		}

		public VocabularyEntry getVocabularyEntry(ObjectId serviceOid, SimpleCode code)
		{
			return store_.vocabularies.Where(kept => kept.Key.Item1 == serviceOid.extension).SelectMany(kept => kept.Value).FirstOrDefault(e => e.code == code.code);
		}
	}
}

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
}

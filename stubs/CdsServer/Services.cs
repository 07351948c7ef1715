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
}

// Part of the stand-in for the CDS server: the one in-memory store that all its services share.
using System;
using System.Collections.Generic;
using SyteLio.ServerAccess;
using SyteLio.ServerAccess.WSVocabulary;

namespace CdsServer
{
	/// <summary>
	/// Every stored object has an id, a kind (its type) and a parent; the company is the root.
	/// </summary>
	public class Store
	{
		public class Entry
		{
			public String id;
			public String parent;
			public object value;
		}

		public String company;
		public Dictionary<String, Entry> entries = new Dictionary<String, Entry>();
		// vocabulary entries by the id they are saved at and their code system
		public Dictionary<Tuple<String, String>, VocabularyEntry[]> vocabularies = new Dictionary<Tuple<String, String>, VocabularyEntry[]>();
		private int next_ = 1;

		public Store(String company)
		{
			this.company = company;
			Entry root = new Entry();
			root.id = company;
			entries[company] = root;
		}

		/// <summary>
		/// Stores value under oid, or under a new id "n~Kind" when oid is null, with parent as its
		/// parent, and returns the stored id, which value's objectId is set to.
		/// </summary>
		public ObjectId save(ObjectId oid, object value, ObjectId parent)
		{
			String id = oid == null ? null : oid.extension;
			while (id == null || (oid == null && entries.ContainsKey(id)))
			{
				id = next_++ + "~" + value.GetType().Name;
			}
			Entry entry = new Entry();
			entry.id = id;
			entry.parent = parent == null ? null : parent.extension;
			entry.value = value;
			entries[id] = entry;
			ObjectId stored = ObjectIdTools.construct(id);
			value.GetType().GetField("objectId").SetValue(value, stored);
			return stored;
		}

		/// <summary>
		/// The T stored under oid, or null.
		/// </summary>
		public T get<T>(ObjectId oid) where T : class
		{
			Entry entry;
			return entries.TryGetValue(oid.extension, out entry) ? entry.value as T : null;
		}

		public void delete(ObjectId oid)
		{
			entries.Remove(oid.extension);
		}

		public List<Entry> find(Predicate<Entry> match)
		{
			return new List<Entry>(entries.Values).FindAll(match);
		}

		/// <summary>
		/// id, then its parent, and so on up to the root.
		/// </summary>
		public List<String> chain(String id)
		{
			List<String> chain = new List<String>();
			for (String at = id; at != null; at = entries.ContainsKey(at) ? entries[at].parent : null)
			{
				chain.Add(at);
			}
			return chain;
		}

		public static object field(object value, String name)
		{
			return value.GetType().GetField(name).GetValue(value);
		}

		public ContentDescriptor[] describe(List<Entry> found)
		{
			return found.ConvertAll(entry =>
			{
				ContentDescriptor descriptor = new ContentDescriptor();
				descriptor.objectId = ObjectIdTools.construct(entry.id);
				descriptor.externalId = (String)field(entry.value, "externalId");
				return descriptor;
			}).ToArray();
		}
	}
}

/*
 * Declares the plain data classes that the SOAP proxies send to and receive from the CDS server.
 * XmlSerializer maps each public field to an XML element of the same name, so renaming a field
 * changes the element the server sees. Most classes refer to stored objects through ObjectId. Its
 * value equality lets equal ids find the same hash entry, and ObjectIdTools wraps a string
 * extension in an id and unwraps it again.
 */
using System;

namespace SyteLio.ServerAccess
{
	// The data types that the CDS web services exchange, with public fields as web-service proxies
	// have them.

	/// <summary>
	/// Identifies a stored object, e.g. "7~Department". Two ids are equal when their extensions
	/// are, so they can key a Hashtable.
	/// </summary>
	public class ObjectId
	{
		/// <summary>
		/// The only state. Equals and GetHashCode both read it, so changing it while the id is a
		/// hash key leaves that entry unreachable by lookup.
		/// </summary>
		public String extension;

		/// <summary>
		/// Value equality is given only through Equals. The == operator is not overloaded and still
		/// compares references, so two separately built ids with the same extension are == false
		/// but Equals true.
		/// </summary>
		public override bool Equals(object obj)
		{
			ObjectId other = obj as ObjectId;
			return other != null && other.extension == extension;
		}

		public override int GetHashCode()
		{
			// Two null extensions are equal under Equals, so both must hash alike. 0 serves for
			// them.
			return extension == null ? 0 : extension.GetHashCode();
		}
	}

	public class ObjectIdTools
	{
		/// <summary>
		/// The extension of oid; a null oid throws.
		/// </summary>
		public static String toString(ObjectId oid)
		{
			return oid.extension;
		}

		/// <summary>
		/// The extension is not checked. A null one yields an id that Equals every other id whose
		/// extension is null.
		/// </summary>
		public static ObjectId construct(String extension)
		{
			ObjectId oid = new ObjectId();
			oid.extension = extension;
			return oid;
		}
	}

	public class ContentDescriptor
	{
		public ObjectId objectId;
		public String externalId;
	}

	public class Customer
	{
		public ObjectId objectId;
		public ObjectId parentId;
		public String externalId;
	}

	public class Facility
	{
		public ObjectId objectId;
		public ObjectId parentId;
		public String externalId;
	}

	public class Department
	{
		public ObjectId objectId;
		public ObjectId parentId;
		public String externalId;
	}

	public class TranscriberProfile
	{
		public ObjectId objectId;
		public ObjectId parentId;
		public String externalId;
	}

	public class RelatedEntity
	{
		public ObjectId objectId;
		public String externalId;
		public ObjectId[] related;
	}

	public class BundleDescriptor
	{
		public ObjectId objectId;
		public ObjectId[] members;
	}

	public class UserAccount
	{
		public ObjectId objectId;
		public String login;
		public Property[] preferences;
	}

	public class AccountDescriptor
	{
		public ObjectId objectId;
		public String login;
	}

	public class UserGroup
	{
		public ObjectId objectId;
		public String externalId;
	}

	public class Property
	{
		public String name;
		public String value;
	}

	public class Job
	{
		public ObjectId objectId;
		public ObjectId author;
		/// <summary>
		/// DateTime is a value type, so XmlSerializer always writes it. A Job whose field was never
		/// set sends DateTime.MinValue.
		/// </summary>
		public DateTime created;
		public int state;
	}

	public class JobStatus
	{
		public ObjectId objectId;
		public int state;
	}

	public class TimeInterval
	{
		public DateTime start;
		public DateTime end;
	}

	public class CdsDocument
	{
		public String content;
	}

	public class CdsDocumentSet
	{
		public CdsDocument[] documents;
	}

	public class CodedValue
	{
		public String code;
		public String codeSystem;
		public String displayName;
	}
}

namespace SyteLio.ServerAccess.WSDocModel
{
	public class DocumentModel
	{
		/// <summary>
		/// ObjectId and CodedValue resolve from the enclosing SyteLio.ServerAccess namespace by C#
		/// name lookup, with no using directive.
		/// </summary>
		public ObjectId objectId;
		public CodedValue worktype;
		public CodedValue speciality;
		public String content;
	}
}

namespace SyteLio.ServerAccess.WSVocabulary
{
	public class VocabularyEntry
	{
		public String code;
		public String displayName;
	}

	public class SimpleCode
	{
		public String code;
	}
}

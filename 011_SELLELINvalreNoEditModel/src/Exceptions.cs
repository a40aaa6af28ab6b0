/*
 * Defines the edit model's exception hierarchy. EditModelException is the root, with
 * ConfigException below it, and ValidationException and LicenseException below that.
 * MissingNameException, ItemExistsException and the internal SchemaValidationException sit under
 * ValidationException, while OfflineException derives directly from the root. Each class offers
 * the same four constructors as System.Exception and forwards them to its base, including the
 * serialization constructor used when an instance is deserialized. A catch of ConfigException
 * therefore also receives every validation and license error.
 */
using System;
using System.Runtime.Serialization;

namespace SELLELIN.valreNo.EditModel
{
	public class EditModelException : System.Exception
	{
		public EditModelException()
			: base()
		{
		}

		public EditModelException(string message)
			: base(message)
		{
		}

		public EditModelException(string message, Exception ex)
			: base(message, ex)
		{
		}

		/// <summary>
		/// Called by the serialization infrastructure to rebuild the exception from stored data;
		/// each derived class chains through here down to System.Exception.
		/// </summary>
		public EditModelException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	public class ConfigException : EditModelException
	{
		public ConfigException()
			: base()
		{
		}

		public ConfigException(string msg)
			: base(msg)
		{
		}

		public ConfigException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public ConfigException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	public class ValidationException : ConfigException
	{
		public ValidationException()
			: base()
		{
		}

		public ValidationException(string message)
			: base(message)
		{
		}

		public ValidationException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public ValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A settable flag on the validation branch, inherited by every subclass of
		/// ValidationException; it starts false.
		/// </summary>
		public bool WarningFailed { get; set; }
	}

	/// <summary>
	/// Internal, so code outside this assembly can catch it only as ValidationException or one of
	/// its bases.
	/// </summary>
	internal class SchemaValidationException : ValidationException
	{
		public SchemaValidationException()
			: base()
		{
		}

		public SchemaValidationException(string message)
			: base(message)
		{
		}

		public SchemaValidationException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public SchemaValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	public class LicenseException : ConfigException
	{
		public LicenseException()
			: base()
		{
		}

		public LicenseException(string message)
			: base(message)
		{
		}

		public LicenseException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public LicenseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	public class MissingNameException : ValidationException
	{
		public MissingNameException()
			: base()
		{
		}

		public MissingNameException(string message)
			: base(message)
		{
		}

		public MissingNameException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public MissingNameException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	public class ItemExistsException : ValidationException
	{
		public ItemExistsException()
			: base()
		{
		}

		public ItemExistsException(string message)
			: base(message)
		{
		}

		public ItemExistsException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public ItemExistsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Not a ConfigException, so handlers that catch ConfigException do not receive it.
	/// </summary>
	public class OfflineException : EditModelException
	{
		public OfflineException()
			: base()
		{
		}

		public OfflineException(string message)
			: base(message)
		{
		}

		public OfflineException(string message, Exception ex)
			: base(message, ex)
		{
		}

		public OfflineException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

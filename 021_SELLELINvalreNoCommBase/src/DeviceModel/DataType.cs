/*
 * Describes the type of a configuration value: a base type or a named struct, optional array
 * dimensions, and an optional XML schema reference. A DataType is read from XML element attributes
 * by its constructor and written back by Export and SetAttributes. ResolveReferences then binds
 * StructName to a StructDef and XmlSchemaPath to a schema object. That binding must happen before
 * CreateXSDElement is called for a struct, because that method reads StructDef. The same
 * description also supplies default values, XSD fragments and a binary mapping. BinaryDataType
 * extends it for data conversion with a binary base type, a per-element byte size and a bit id,
 * and keeps its own attribute round trip.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using System.Globalization;
using System.Xml.Schema;

namespace SELLELIN.valreNo.CommBase.DeviceModel {
	/// <summary>
	/// This class defines the data type of a config vale. This can be a base type (ConfigBase.BaseType) or a struct
	/// </summary>
	public class DataType : IXMLExportable, ICloneable {

		private ConfigBase.BaseType                  baseType;
		public  string                               StructName;
		/// <summary>
		/// Stays null until ResolveReferences finds StructName in the supplied collection, and is
		/// set back to null there for any base type other than STRUCT.
		/// </summary>
		private StructDef                            structDef;
		public  string                               XmlSchemaPath;   // Specifies the .xsd file with the XML type definitions
		public  object                               XmlSchema;       // A pre-created XmlSchema structure used for validating values.
		public  string                               XmlSubPath;      // If XmlSchemaPath specifies a .xsd file then the type in that file can be specified here.

		/// <summary>
		/// Namespace given to every element that CreateXSD and CreateXSDElement build, always under
		/// the "xsd" prefix.
		/// </summary>
		static public readonly string                SCHEMA_NS = "http://www.w3.org/2001/XMLSchema";

		/// <summary>
		/// These shared instances have public setters, so a change made through any reference is
		/// seen by every other holder; Clone gives an independent copy.
		/// </summary>
		public readonly static DataType              STRING  = new DataType(ConfigBase.BaseType.STRING);
		public readonly static DataType              CHAR    = new DataType(ConfigBase.BaseType.CHAR);
		public readonly static DataType              BOOL    = new DataType(ConfigBase.BaseType.BOOL);
		public readonly static DataType              INT8    = new DataType(ConfigBase.BaseType.INT8);
		public readonly static DataType              INT16   = new DataType(ConfigBase.BaseType.INT16);
		public readonly static DataType              INT32   = new DataType(ConfigBase.BaseType.INT32);
		public readonly static DataType              INT64   = new DataType(ConfigBase.BaseType.INT64);
		public readonly static DataType              UINT8   = new DataType(ConfigBase.BaseType.UINT8);
		public readonly static DataType              UINT16  = new DataType(ConfigBase.BaseType.UINT16);
		public readonly static DataType              UINT32  = new DataType(ConfigBase.BaseType.UINT32);
		public readonly static DataType              UINT64  = new DataType(ConfigBase.BaseType.UINT64);
		public readonly static DataType              FLOAT32 = new DataType(ConfigBase.BaseType.FLOAT32);
		public readonly static DataType              FLOAT64 = new DataType(ConfigBase.BaseType.FLOAT64);
		public readonly static DataType              DECIMAL = new DataType(ConfigBase.BaseType.DECIMAL);
		public readonly static DataType              DATETIME= new DataType(ConfigBase.BaseType.DATETIME);
		public readonly static DataType              BLOB    = new DataType(ConfigBase.BaseType.BLOB);
		public readonly static DataType              REFCURSOR=new DataType(ConfigBase.BaseType.REFCURSOR);



		public ConfigBase.BaseType BaseType {
			get { return this.baseType; } 
			set { this.baseType = value; }
		}

		public StructDef StructDef {
			get { return this.structDef; }
			set { this.structDef = value; }
		}

		/// <summary>
		/// A null arrayDims means a scalar, with numElems 1. remainingElems[i] holds the element
		/// count spanned by dimensions i through the last, so the stride of index i is
		/// remainingElems[i+1].
		/// </summary>
		private int[]           arrayDims;
		private int             numElems        = 1;
		private int[]           remainingElems;

		public int[] ArrayDims {
			get { return arrayDims; } 
			set { 
				arrayDims = value;
				numElems = 1;
				if ( arrayDims != null ) {
					remainingElems = new int[arrayDims.Length];
					// Products are built from the last dimension backward. Example: dims {2,3,4}
					// give remainingElems {24,12,4} and NumElems 24. A zero in any dimension makes
					// NumElems 0.
					for ( int i = arrayDims.Length-1; i >= 0; i-- ) {
						numElems *= arrayDims[i];
						remainingElems[i] = numElems;
					}
				}
			}
		}

		public int              NumElems { get { return numElems; } }
		public int[]			RemainingElems { get { return remainingElems; } }

		/// <summary>Empty constructor</summary>
		public DataType() {
		}

		public DataType( ConfigBase.BaseType bType ) {
			this.baseType = bType;
		}

		public DataType( ConfigBase.BaseType bType, string structName ) {
			this.baseType   = bType;
			this.StructName = structName;
		}

		public DataType( ConfigBase.BaseType bType, string structName, int[] dimensions ) {
			this.baseType   = bType;
			this.StructName = structName;
			this.ArrayDims  = dimensions;
		}

		/// <summary>
		/// A missing or empty _BaseType defaults to INT32. Dimensions go through the ArrayDims
		/// setter, so NumElems and RemainingElems are computed here as well.
		/// </summary>
		public DataType( IXmlElement elem ) {
			string baseType         = elem.GetAttribute( "_BaseType" );
			if ( string.IsNullOrEmpty(baseType) )
				this.baseType = ConfigBase.BaseType.INT32;
			else
				this.baseType       = ConfigBase.StringToBaseType( baseType );

			this.StructName         = elem.GetAttribute( "_StructName" );

			this.XmlSchemaPath      = elem.GetAttribute( "XmlSchemaPath" );
			this.XmlSubPath         = elem.GetAttribute( "XmlSubPath" );

			this.ArrayDims          = CBUtil.GetArrayDims( elem );
		}

        /// <summary>
        /// This exports the datapath as an XML element.
        /// </summary>
        /// <param name="doc">Full document.</param>
        /// <returns>The XML element created for this datapath.</returns>
		public virtual IXmlElement Export( IXmlDocument doc ) {
            // SetAttributes is virtual, so a subclass's attributes are added to the same
            // "DataType" element without overriding Export.
            IXmlElement returnVal = doc.CreateElement( "DataType" );
			SetAttributes( returnVal );
			return returnVal;
		}
		
		/// <summary>
		/// Clone this object.
		/// </summary>
		public virtual object Clone() {
			// MemberwiseClone copies the fields shallowly, and numElems comes along with them.
			// arrayDims is then duplicated so each copy can be resized on its own, while
			// remainingElems, StructDef and XmlSchema stay shared references.
			DataType retVal = MemberwiseClone() as DataType;
			
			if ( this.arrayDims != null ) {
				retVal.arrayDims = new int[this.arrayDims.Length];
				for ( int i = 0; i < this.arrayDims.Length; i++ )
					retVal.arrayDims[i] = this.arrayDims[i];
			}
			
			return retVal;
		}

		/// <summary>
		/// Only _BaseType is always written; the other text attributes appear only when non-empty.
		/// For arrays, just the first three dimensions are written, as _xDim, _yDim and _zDim.
		/// </summary>
		public virtual void SetAttributes( IXmlElement elem ) {
			elem.SetAttribute         ( "_BaseType", ConfigBase.BaseTypeToString(this.baseType) ); 

			if ( !String.IsNullOrEmpty( this.StructName ) ) {
				elem.SetAttribute         ( "_StructName", this.StructName ); 
			}

			if ( !String.IsNullOrEmpty( this.XmlSchemaPath ) ) {
				elem.SetAttribute         ( "XmlSchemaPath", this.XmlSchemaPath ); 
			}

			if ( !String.IsNullOrEmpty( this.XmlSubPath ) ) {
				elem.SetAttribute         ( "XmlSubPath", this.XmlSubPath ); 
			}

			if ( this.arrayDims != null ) {
				elem.SetAttribute         ( "_xDim", this.arrayDims[0].ToString( CultureInfo.InvariantCulture.NumberFormat ) ); 
				if ( this.arrayDims.Length > 1 ) {
					elem.SetAttribute         ( "_yDim", this.arrayDims[1].ToString( CultureInfo.InvariantCulture.NumberFormat ) ); 
					if ( this.arrayDims.Length > 2 ) {
						elem.SetAttribute         ( "_zDim", this.arrayDims[2].ToString( CultureInfo.InvariantCulture.NumberFormat ) ); 
					}
				}
			}
		}

		/// <summary>
		/// Returns false with a message when the base type is STRUCT and structDefs is null or
		/// lacks StructName. Schema resolution receives retVal and reasonInvalid by ref, so it can
		/// also change the outcome and the message. A missing schema path or a null config clears
		/// XmlSchema.
		/// </summary>
		public bool ResolveReferences( ConfigBase config, ObsConfigObjCollection<StructDef> structDefs, out string reasonInvalid ) {
			bool retVal = true;
			reasonInvalid = null;

			if ( this.BaseType == ConfigBase.BaseType.STRUCT ) {
				StructDef structDef;
				if ( structDefs != null && structDefs.TryGetValue ( this.StructName, out structDef ) ) {
					this.StructDef = structDef;
				} else {
					retVal         = false;
					reasonInvalid  = "Couldn't resolve struct " + this.StructName;
				}
			} else {
				this.StructDef = null;
			}

			if ( !String.IsNullOrEmpty( this.XmlSchemaPath ) && config != null ) {
				this.XmlSchema  = config.ResolveXMLSchema( this.XmlSchemaPath, this.XmlSubPath, ref retVal, ref reasonInvalid ); 
			}
			else {
				this.XmlSchema  = null;
			}


			return retVal;
		}

		/// <summary>
		/// Example: StructName "Motor" with dims {2,3} gives "Motor[2,3]"; a scalar INT32 gives the
		/// enum member name "INT32".
		/// </summary>
		public override string ToString() {
			string baseName;
			string array = "";

			if ( !String.IsNullOrEmpty( this.StructName ) ) {
				baseName = this.StructName;
			}
			else {
				baseName = this.BaseType.ToString();
			}

			if ( this.arrayDims != null && this.arrayDims.Length > 0 ) {
				array = '[' + this.arrayDims[0].ToString();
				for ( int i = 1; i < this.arrayDims.Length; i++ ) {
					array += ',' + this.arrayDims[i].ToString();
				}
				array += ']';
			}

			return baseName + array;
		}

		/// <summary>
		/// Array dimensions are not carried over; the result describes one element. CHAR becomes
		/// a 1-byte BYTE and INT8 a 1-byte INT8. STRING, DECIMAL, DATETIME, STRUCT and the other unlisted
		/// types give null, so callers must check.
		/// </summary>
		public BinaryDataType ConvertToBinaryDataType() {
			// BOOL maps to a whole byte (BYTE_BOOL, size 1), never a single bit. Each signed and
			// unsigned integer keeps its signedness and its natural byte width.
			switch ( this.BaseType ) {
				case ConfigBase.BaseType.BOOL:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.BYTE_BOOL , 1 );
				case ConfigBase.BaseType.FLOAT32:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.FLOAT32 , 4 );
				case ConfigBase.BaseType.FLOAT64:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.FLOAT64 , 8 );
				case ConfigBase.BaseType.INT8:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.INT8 , 1 );
				case ConfigBase.BaseType.CHAR:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.BYTE , 1 );
				case ConfigBase.BaseType.INT16:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.INT16 , 2 );
				case ConfigBase.BaseType.INT32:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.INT32 , 4 );
				case ConfigBase.BaseType.INT64:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.INT64 , 8 );
				case ConfigBase.BaseType.UINT8:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.UINT8 , 1 );
				case ConfigBase.BaseType.UINT16:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.UINT16 , 2 );
				case ConfigBase.BaseType.UINT32:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.UINT32 , 4 );
				case ConfigBase.BaseType.UINT64:
					return new BinaryDataType ( BinaryDataType.BinaryBaseType.UINT64 , 8 );
				default:
					return null;
			}
		}

		public object DefaultValue() {
			// Any array, whatever its element type, defaults to an empty List<object>, not to a
			// list of element defaults.
			if ( arrayDims != null ) {
				return new List<object>();
			}

			// Each numeric case boxes a zero of the matching CLR type, so callers can unbox to the
			// exact type. DATETIME, BLOB, STRUCT and the other unlisted types give null.
			switch ( this.baseType ) {
				case ConfigBase.BaseType.BOOL:
					return false;
				case ConfigBase.BaseType.FLOAT32:
					return (float)0;
				case ConfigBase.BaseType.FLOAT64:
					return (double)0;
				case ConfigBase.BaseType.DECIMAL:
					return (decimal)0;
				case ConfigBase.BaseType.CHAR:
					return (char)0;
				case ConfigBase.BaseType.INT8:
					return (sbyte)0;
				case ConfigBase.BaseType.INT16:
					return (short)0;
				case ConfigBase.BaseType.INT32:
					return (int)0;
				case ConfigBase.BaseType.INT64:
					return (long)0;
				case ConfigBase.BaseType.UINT8:
					return (byte)0;
				case ConfigBase.BaseType.UINT16:
					return (ushort)0;
				case ConfigBase.BaseType.UINT32:
					return (uint)0;
				case ConfigBase.BaseType.UINT64:
					return (ulong)0;
				case ConfigBase.BaseType.STRING:
					return "";
				default:
					return null;
			}
		}

		public IXmlDocument CreateXSD( string elemName ) {
			IXmlDocument retVal = new XmlDocumentImpl();
			IXmlElement schemaElem = retVal.CreateElement ( "xsd" , "schema" , SCHEMA_NS );
			retVal.AppendChild ( schemaElem );

			IXmlElement parent = schemaElem;
			// An array element with maxOccurs may not sit directly under the schema root. It is
			// therefore wrapped in an element named "message" holding complexType and sequence,
			// and the repeated element goes inside that sequence. A scalar sits directly under the
			// schema root.
			if ( this.arrayDims != null ) {
				// This type is an array (of anything) so we need to wrap it in a top level element and complexType
				IXmlElement elem = retVal.CreateElement ( "xsd" , "element" , SCHEMA_NS );
				elem.SetAttribute ( "name" , "message" );
				parent.AppendChild ( elem );
				IXmlElement complexType = retVal.CreateElement ( "xsd" , "complexType" , SCHEMA_NS );
				elem.AppendChild ( complexType );
				IXmlElement sequence = retVal.CreateElement ( "xsd" , "sequence" , SCHEMA_NS );
				complexType.AppendChild ( sequence );
				parent = sequence;
			}

			// Create the element within "parent"
			parent.AppendChild ( CreateXSDElement ( retVal , elemName ) );

			return retVal;
		}

		public IXmlElement CreateXSDElement( IXmlDocument doc , string elemName ) {
			// resolve arrays.  XSD schemas don't support multi-dimensional arrays
			int numRepetitions = 1;
			// Only one-dimensional arrays are accepted; any other rank throws. The single
			// dimension becomes maxOccurs.
			if ( ArrayDims != null ) {
				if ( ArrayDims.Length != 1 )
					throw new Exception ( "Can't convert multi-dimensional arrys to XML" );
				numRepetitions = ArrayDims[0];
			}

			string typeName = null;
			switch ( BaseType ) {
				case ConfigBase.BaseType.BOOL:
					// Boolean
					typeName = "xsd:boolean";
					break;
				case ConfigBase.BaseType.INT8:
					// 8-bit signed int
					typeName = "xsd:byte";
					break;
				case ConfigBase.BaseType.INT16:
				// Each unsigned type maps to the next wider signed XSD type so its range fits. For
				// example, UINT8 allows up to 255, above the xsd:byte maximum, so it uses
				// xsd:short.
				case ConfigBase.BaseType.UINT8:
					// 16-bit signed int (or 8-bit unsigned)
					typeName = "xsd:short";
					break;
				case ConfigBase.BaseType.INT32:
				case ConfigBase.BaseType.UINT16:
					// 32-bit signed int (or 16-bit unsigned)
					typeName = "xsd:int";
					break;
				case ConfigBase.BaseType.INT64:
				case ConfigBase.BaseType.UINT32:
				case ConfigBase.BaseType.UINT64:
					// 64-bit signed int (or 32 or 64 bit unsigned)
					typeName = "xsd:long";
					break;
				case ConfigBase.BaseType.FLOAT32:
					// 32-bit float
					typeName = "xsd:float";
					break;
				case ConfigBase.BaseType.FLOAT64:
					// 64-bit float
					typeName = "xsd:double";
					break;
				case ConfigBase.BaseType.CHAR:
				case ConfigBase.BaseType.STRING:
					// string
					typeName = "xsd:string";
					break;
				// STRUCT leaves typeName null, because the element comes from StructDef below.
				// DECIMAL, DATETIME, BLOB and every other unlisted type fall to the default branch
				// and throw.
				case ConfigBase.BaseType.STRUCT:
					break;
				default:
					throw new Exception ( "Mapping from " + BaseType + " to XML is not supported" );
			}

			IXmlElement retVal;
			if ( BaseType == ConfigBase.BaseType.STRUCT ) {
				// StructDef must already have been set by ResolveReferences, since the struct
				// supplies its own element definition.
				retVal = StructDef.CreateXSDElementForStruct ( doc );
			}
			else {
				retVal = doc.CreateElement ( "xsd" , "element" , SCHEMA_NS );
				retVal.SetAttribute ( "type"  , typeName );
			}
			retVal.SetAttribute ( "name" , elemName );
			// maxOccurs is written only when the count differs from 1, so a one-element array
			// produces the same element as a scalar.
			if ( numRepetitions != 1 )
				retVal.SetAttribute ( "maxOccurs" , numRepetitions.ToString ( CultureInfo.InvariantCulture.NumberFormat ) );
			return retVal;
		}

		/// <summary>Compare two data types (including array dimensions and, for binary data types, element size).</summary>
		/// <returns>True if equivalent data types, otherwise false.</returns>
		public static bool compareDataTypes ( DataType data1 , DataType data2 ) {
			// Only BaseType, ArrayDims and, when both arguments are BinaryDataType, ElementSize
			// take part. StructName is not compared, and a binary type compared with a plain one
			// is matched on base type and dimensions alone.
			if ( data1.BaseType == data2.BaseType && ArrayUtility<int>.AreEqual ( data1.ArrayDims , data2.ArrayDims ) ) {
				BinaryDataType binData1 = data1 as BinaryDataType;
				BinaryDataType binData2 = data2 as BinaryDataType;
				if ( binData1 != null && binData2 != null && binData1.ElementSize != binData2.ElementSize ) {
					return false;
				}
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// This class defines the data type used in data conversion. Examples are byte[], uint32, subset of a byte etc.
	/// </summary>
	public class BinaryDataType : DataType {

		public enum BinaryBaseType {
			BIT_BOOL =  1,
			BYTE_BOOL = 2,
			BYTE =      3,
			WORD =      4,
			DWORD =     5,
			QWORD =     6,
			INT8 =      7,
			INT16 =     8,
			INT32 =     9,
			INT64 =    10,
			UINT8 =    11,
			UINT16 =   12,
			UINT32 =   13,
			UINT64 =   14,
			FLOAT32 =  15,
			FLOAT64 =  16,
			CHAR =     17,
			WCHAR =    18,
			STRING =   19,
			WSTRING =  20,
			DATETIME = 21,
			ANY_NUM =  1000,
			BLOB =     1001,
			STRUCT =   -1
		}

		/// <summary>
		/// Element sizes are in bytes. Like the base class's static instances, these have public
		/// setters and are shared by every user.
		/// </summary>
		public static readonly BinaryDataType   CHAR        = new BinaryDataType(BinaryBaseType.CHAR, null, 1);
		public static readonly BinaryDataType   BYTE_BOOL   = new BinaryDataType(BinaryBaseType.BYTE_BOOL, null, 1);
		public static readonly BinaryDataType   INT8        = new BinaryDataType(BinaryBaseType.INT8, null, 1);
		public static readonly BinaryDataType   INT16       = new BinaryDataType(BinaryBaseType.INT16, null, 2);
		public static readonly BinaryDataType   INT32       = new BinaryDataType(BinaryBaseType.INT32, null, 4);
		public static readonly BinaryDataType   INT64       = new BinaryDataType(BinaryBaseType.INT64, null, 8);
		public static readonly BinaryDataType   UINT8       = new BinaryDataType(BinaryBaseType.UINT8, null, 1);
		public static readonly BinaryDataType   UINT16      = new BinaryDataType(BinaryBaseType.UINT16, null, 2);
		public static readonly BinaryDataType   UINT32      = new BinaryDataType(BinaryBaseType.UINT32, null, 4);
		public static readonly BinaryDataType   UINT64      = new BinaryDataType(BinaryBaseType.UINT64, null, 8);
		public static readonly BinaryDataType   BYTE        = new BinaryDataType(BinaryBaseType.BYTE, null, 1);
		public static readonly BinaryDataType   WORD        = new BinaryDataType(BinaryBaseType.WORD, null, 2);
		public static readonly BinaryDataType   DWORD       = new BinaryDataType(BinaryBaseType.DWORD, null, 4);
		public static readonly BinaryDataType   QWORD       = new BinaryDataType(BinaryBaseType.QWORD, null, 8);
		public static readonly BinaryDataType   FLOAT32     = new BinaryDataType(BinaryBaseType.FLOAT32, null, 4);
		public static readonly BinaryDataType   FLOAT64     = new BinaryDataType(BinaryBaseType.FLOAT64, null, 8);
		public static readonly BinaryDataType   DATETIME    = new BinaryDataType(BinaryBaseType.DATETIME, null, 8);


		/// <summary>
		/// The mapping is many-to-one: BIT_BOOL and BYTE_BOOL both give BOOL, and BYTE, WORD, DWORD
		/// and QWORD give UINT8, UINT16, UINT32 and UINT64. The raw-word kind therefore can't be
		/// recovered from the base type. Every enum member is listed, so the throw is reached only
		/// by integer values cast outside the enum.
		/// </summary>
		public static ConfigBase.BaseType BinaryBaseTypeToBaseType(BinaryBaseType type) {
			switch (type) {
			
				case BinaryBaseType.BIT_BOOL:
				case BinaryBaseType.BYTE_BOOL:
					return ConfigBase.BaseType.BOOL;

				case BinaryBaseType.BYTE:
					return ConfigBase.BaseType.UINT8;

				case BinaryBaseType.CHAR:
					return ConfigBase.BaseType.CHAR;

				case BinaryBaseType.DWORD:
					return ConfigBase.BaseType.UINT32;

				case BinaryBaseType.FLOAT32:
					return ConfigBase.BaseType.FLOAT32;

				case BinaryBaseType.FLOAT64:
					return ConfigBase.BaseType.FLOAT64;

				case BinaryBaseType.INT16:
					return ConfigBase.BaseType.INT16;

				case BinaryBaseType.INT32:
					return ConfigBase.BaseType.INT32;

				case BinaryBaseType.INT64:
					return ConfigBase.BaseType.INT64;

				case BinaryBaseType.INT8:
					return ConfigBase.BaseType.INT8;

				case BinaryBaseType.QWORD:
					return ConfigBase.BaseType.UINT64;

				case BinaryBaseType.STRING:
					return ConfigBase.BaseType.STRING;

				case BinaryBaseType.STRUCT:
					return ConfigBase.BaseType.STRUCT;

				case BinaryBaseType.UINT16:
					return ConfigBase.BaseType.UINT16;

				case BinaryBaseType.UINT32:
					return ConfigBase.BaseType.UINT32;

				case BinaryBaseType.UINT64:
					return ConfigBase.BaseType.UINT64;

				case BinaryBaseType.UINT8:
					return ConfigBase.BaseType.UINT8;

				case BinaryBaseType.WCHAR:
					return ConfigBase.BaseType.WCHAR;

				case BinaryBaseType.WORD:
					return ConfigBase.BaseType.UINT16;

				case BinaryBaseType.WSTRING:
					return ConfigBase.BaseType.WSTRING;
					
				case BinaryBaseType.DATETIME:
					return ConfigBase.BaseType.DATETIME;

				case BinaryBaseType.BLOB:
					return ConfigBase.BaseType.BLOB;
					
				case BinaryBaseType.ANY_NUM:
					return ConfigBase.BaseType.ANY_NUM;

				default:
					throw new ConfigException ( "Unexpected BinaryBaseType: " + type );
			}
		}

		private BinaryBaseType  binBaseType;
		private int             elementSize;

		/// <summary>BitId for Struct subelements</summary>
		public int BitId;

		public BinaryBaseType BinBaseType { get { return binBaseType; } set { binBaseType = value; } }
		public int ElementSize { get { return elementSize; } set { elementSize = value; } }

		/// <summary>
		/// Total byte size, for example dims {10} with elementSize 2 give 20 bytes; a scalar gives
		/// elementSize.
		/// </summary>
		public int DataSize { get { return NumElems * elementSize; } }

		public BinaryDataType( BinaryBaseType binaryBaseType, string structName, int size )
			: base( BinaryBaseTypeToBaseType( binaryBaseType ), structName) {

			this.binBaseType    = binaryBaseType;
			this.ElementSize    = size;
		}

		public BinaryDataType( BinaryBaseType binaryBaseType, string structName, int size, int[] arrayDims )
			: base( BinaryBaseTypeToBaseType( binaryBaseType ), structName, arrayDims ) {

			this.binBaseType    = binaryBaseType;
			this.ElementSize    = size;
		}

		public BinaryDataType( BinaryBaseType binaryBaseType, int elementSize )
		: base ( BinaryBaseTypeToBaseType ( binaryBaseType ) ) {

            this.binBaseType = binaryBaseType;
            this.elementSize = elementSize;
		}

		public BinaryDataType( IXmlElement elem ) {
			// _BaseType here holds a BinaryBaseType member name, as written by this class's
			// SetAttributes. Enum.Parse is case-sensitive in this overload and throws on an
			// unknown name.
			this.binBaseType     = (BinaryBaseType) Enum.Parse( typeof (BinaryBaseType), elem.GetAttribute("_BaseType")); 
			BaseType            = BinaryBaseTypeToBaseType ( binBaseType );
			this.StructName     = elem.GetAttribute( "_StructName" ); 
			this.ArrayDims      = CBUtil.GetArrayDims( elem ); 

			string eleSize      = elem.GetAttribute( "_EleSize" );
			// A missing or empty _EleSize defaults to 4 bytes. _BitId is optional and otherwise
			// stays 0.
			if ( string.IsNullOrEmpty(eleSize) ) {
				elementSize = 4;
			}
			else {
				elementSize     = int.Parse( eleSize, CultureInfo.InvariantCulture.NumberFormat ); 
			}

			string bitId        = elem.GetAttribute( "_BitId" );
			if ( !string.IsNullOrEmpty(bitId) ) {
				BitId           = int.Parse   ( bitId, CultureInfo.InvariantCulture.NumberFormat ); 
			}
		}

		public override IXmlElement Export( IXmlDocument doc ) {
            IXmlElement returnVal = base.Export(doc);
			returnVal.SetAttribute ( "Type" , "BinaryDataType" );

			return returnVal;
		} 

		public override void SetAttributes( IXmlElement elem ) {
			base.SetAttributes           ( elem ); 
			// This overwrites the generic _BaseType written by base.SetAttributes with the binary
			// enum name, which is the form the XML constructor parses back.
			elem.SetAttribute         ( "_BaseType", binBaseType.ToString() ); 
			elem.SetAttribute         ( "_EleSize",  elementSize.ToString(CultureInfo.InvariantCulture.NumberFormat) ); 

			// BitId is persisted only for BIT_BOOL, so for any other binary type it reads back as
			// 0.
			if ( this.binBaseType == BinaryBaseType.BIT_BOOL ) {
				elem.SetAttribute         ( "_BitId", BitId.ToString(CultureInfo.InvariantCulture.NumberFormat) ); 
			}
		} 

		/// <summary>
		/// Clone this object.
		/// </summary>
		public override object Clone() {
			// MemberwiseClone keeps the runtime type, so the object from base.Clone is a
			// BinaryDataType and the cast succeeds.
			BinaryDataType retVal = (BinaryDataType)base.Clone();
			
			retVal.binBaseType = this.binBaseType;
			retVal.BitId = this.BitId;
			retVal.elementSize = this.elementSize;
			
			return retVal;
		}

		/// <summary>Compare two binary data types (including element size and array dimensions).</summary>
		/// <returns>True if equivalent data types, otherwise false.</returns>
		public static bool compareDataTypes ( BinaryDataType data1 , BinaryDataType data2 ) {
			// BinBaseType itself is not compared, only the mapped BaseType. For example, BYTE and
			// UINT8 of size 1 both map to UINT8 and compare equal.
			if (data1.BaseType == data2.BaseType && data1.ElementSize == data2.ElementSize) {
				return ArrayUtility<int>.AreEqual(data1.ArrayDims, data2.ArrayDims);
			}
			else {
				return false;
			}
		}
	}

}

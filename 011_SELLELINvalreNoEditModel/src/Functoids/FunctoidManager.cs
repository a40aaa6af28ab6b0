/*
 * Holds one shared registry of functoid types. When the type is first used, the static constructor
 * builds the built-in types, grouped into named palettes on Instance, and then indexes every
 * built-in by its Name. User-defined functoids are kept in a separate dictionary, which
 * UpdateUserFunctoids replaces as a whole. GetType looks up a name among the built-ins first and
 * then among the user functoids.
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class FunctoidManager
    {
        public static readonly double ERROR_VALUE = -9999.0;
        /// <summary>
        /// Static field initializers run before the static constructor body, so Instance already
        /// exists when the palettes are added to it. The field is not readonly: assigning a new
        /// FunctoidManager would leave Instance with no palettes, because the constructor does not
        /// run again.
        /// </summary>
        public static FunctoidManager Instance = new FunctoidManager();
        /// <summary>
        /// The palettes keep the order they were added in. Adding to this list later does not
        /// update functoidTypes, so GetType would not find the new types.
        /// </summary>
        public List<FunctoidPalette> FunctoidPalettes = new List<FunctoidPalette>();
        
        /// <summary>
        /// Filled only in the static constructor and keyed by IFunctoidType.Name.
        /// </summary>
        private Dictionary<string, IFunctoidType> functoidTypes = new Dictionary<string, IFunctoidType>();
        /// <summary>
        /// Never changed in place; UpdateUserFunctoids swaps in a new dictionary.
        /// </summary>
        private Dictionary<string, UserFunctoid> userFunctoidTypes = new Dictionary<string, UserFunctoid>();

        /// <summary>
        /// Each block below creates one palette, fills it with instances that have no shared state,
        /// and adds it to Instance, in that sequence.
        /// </summary>
        static FunctoidManager()
        {
            // **************************** MATH *************************************
            FunctoidPalette palette = new FunctoidPalette("Math");
            palette.Functoids.Add(new AddFunctoidType());
            palette.Functoids.Add(new SubFunctoidType());
            palette.Functoids.Add(new MulFunctoidType());
            palette.Functoids.Add(new DivFunctoidType());
            palette.Functoids.Add(new ModFunctoidType());
            palette.Functoids.Add(new AbsFunctoidType());
            palette.Functoids.Add(new IntFunctoidType());
            palette.Functoids.Add(new FracFunctoidType());
            palette.Functoids.Add(new MaxFunctoidType());
            palette.Functoids.Add(new MinFunctoidType());
            palette.Functoids.Add(new RoundFunctoidType());
            palette.Functoids.Add(new SqrtFunctoidType());
            palette.Functoids.Add(new LimitFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // ************************** COMPARISON **********************************
            palette = new FunctoidPalette("Compare");
            palette.Functoids.Add(new EqFunctoidType());
            palette.Functoids.Add(new NeqFunctoidType());
            palette.Functoids.Add(new GtFunctoidType());
            palette.Functoids.Add(new GteFunctoidType());
            palette.Functoids.Add(new LtFunctoidType());
            palette.Functoids.Add(new LteFunctoidType());
            // The two selection types sit in the Compare palette next to the comparison operators.
            palette.Functoids.Add(new SelectFunctoidType());
            palette.Functoids.Add(new BoolSelectFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // **************************** SCIENTIFIC *************************************
            palette = new FunctoidPalette("Scientific");
            palette.Functoids.Add(new TenToNFunctoidType());
            palette.Functoids.Add(new Log10FunctoidType());
            palette.Functoids.Add(new EToNFunctoidType());
            palette.Functoids.Add(new LnFunctoidType());
            palette.Functoids.Add(new XToYFunctoidType());
            palette.Functoids.Add(new LogFunctoidType());
            palette.Functoids.Add(new SinFunctoidType());
            palette.Functoids.Add(new CosFunctoidType());
            palette.Functoids.Add(new TanFunctoidType());
            palette.Functoids.Add(new ArcTanFunctoidType());
            Instance.FunctoidPalettes.Add(palette);
            
            // **************************** BIT OPERATIONS *************************************
            palette = new FunctoidPalette("Bit Operations");
            palette.Functoids.Add(new AndFunctoidType());
            palette.Functoids.Add(new NandFunctoidType());
            palette.Functoids.Add(new BoolNandFunctoidType());
            palette.Functoids.Add(new OrFunctoidType());            
            palette.Functoids.Add(new NorFunctoidType());
            palette.Functoids.Add(new BoolNorFunctoidType());
            palette.Functoids.Add(new XorFunctoidType());            
            palette.Functoids.Add(new NotFunctoidType());
            palette.Functoids.Add(new BoolNotFunctoidType());
            palette.Functoids.Add(new TestBitFunctoidType());
            palette.Functoids.Add(new SetBitFunctoidType());
            palette.Functoids.Add(new ClearBitFunctoidType());            
            Instance.FunctoidPalettes.Add(palette);
                        
            // **************************** STRING *************************************
            palette = new FunctoidPalette("String");
            palette.Functoids.Add(new StrEqFunctoidType());
            
            palette.Functoids.Add(new ToUpperFunctoidType());
            palette.Functoids.Add(new ToLowerFunctoidType());
            palette.Functoids.Add(new LenFunctoidType());
            palette.Functoids.Add(new ConcatFunctoidType());
            palette.Functoids.Add(new SubstringFunctoidType());
            palette.Functoids.Add(new FindFunctoidType());
            palette.Functoids.Add(new TrimFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // **************************** ARRAY *************************************
            palette = new FunctoidPalette("Array");
            palette.Functoids.Add(new ArrayLenFunctoidType());
            palette.Functoids.Add(new ArrIndexFunctoidType());
            palette.Functoids.Add(new ArrConcatFunctoidType());
            palette.Functoids.Add(new SubArrayFunctoidType());
            palette.Functoids.Add(new PadArrayFunctoidType());
            // The begin and end types of the foreach pair are listed together in the Array
            // palette.
            palette.Functoids.Add(new ForeachBeginFunctoidType());
            palette.Functoids.Add(new ForeachEndFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // **************************** STRING CONVERSIONS *************************************
            palette = new FunctoidPalette("String Conversions");
            palette.Functoids.Add(new IntToStrFunctoidType());
            palette.Functoids.Add(new StrToIntFunctoidType());
            palette.Functoids.Add(new FloatToStrFunctoidType());
            palette.Functoids.Add(new StrToFloatFunctoidType());
            palette.Functoids.Add(new DateToStrFunctoidType());
            palette.Functoids.Add(new StrToDateFunctoidType());
            palette.Functoids.Add(new StrToArrFunctoidType());
            palette.Functoids.Add(new ArrToStrFunctoidType());            
            palette.Functoids.Add(new ArrToStr2FunctoidType());
            palette.Functoids.Add(new StrMapFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // **************************** DATA CONVERSIONS *************************************
            palette = new FunctoidPalette("Data Conversions");
            palette.Functoids.Add(new Int8ToArrFunctoidType());
            palette.Functoids.Add(new Int16ToArrFunctoidType());
            palette.Functoids.Add(new IntToArrFunctoidType());
            palette.Functoids.Add(new Int64ToArrFunctoidType());
            palette.Functoids.Add(new ArrToInt8FunctoidType());
            palette.Functoids.Add(new ArrToInt16FunctoidType());
            palette.Functoids.Add(new ArrToInt32FunctoidType());
            palette.Functoids.Add(new ArrToInt64FunctoidType());
            palette.Functoids.Add(new SwapInt16FunctoidType());
            palette.Functoids.Add(new SwapInt32FunctoidType());
            palette.Functoids.Add(new SwapInt64FunctoidType());
            palette.Functoids.Add(new NullToValFunctoidType());
            palette.Functoids.Add(new UDTToStrFunctoidType());
            // The epoch-seconds conversion from the previous file is registered under Data
            // Conversions.
            palette.Functoids.Add(new DateTimeUtcToInt64FunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // The AES pair, CRC32 and RAND are grouped in this palette.
            palette = new FunctoidPalette("Cryptography");
            palette.Functoids.Add(new AesEncryptFunctoidType());
            palette.Functoids.Add(new AesDecryptFunctoidType());
            palette.Functoids.Add(new Crc32FunctoidType());
            palette.Functoids.Add(new RandFunctoidType());
            Instance.FunctoidPalettes.Add(palette);

            // Dictionary.Add throws on a duplicate Name. Inside a static constructor that becomes
            // a TypeInitializationException and leaves FunctoidManager unusable, so every built-in
            // Name must be unique across all palettes.
            foreach (FunctoidPalette paletteTmp in Instance.FunctoidPalettes)
            {
                foreach (IFunctoidType type in paletteTmp.Functoids)
                {
                    Instance.functoidTypes.Add(type.Name, type);
                }
            }
        }

        /// <summary>
        /// The new dictionary is keyed by each functoid's own Name, not by the caller's keys, so of
        /// two entries with the same Name the later one wins. Clones are stored instead of the
        /// caller's objects, and the dictionary is fully built before one assignment replaces the
        /// old set.
        /// </summary>
        public void UpdateUserFunctoids(Dictionary<string, UserFunctoid> ufTypes)
        {
            Dictionary<string, UserFunctoid> nuft = new Dictionary<string, UserFunctoid>();
            foreach (UserFunctoid uft in ufTypes.Values)
            {
                nuft[uft.Name] = (UserFunctoid)uft.Clone();
            }
            userFunctoidTypes = nuft;
        }

        /// <summary>
        /// An overload separate from object.GetType(). Built-ins are checked first, so a user
        /// functoid that shares a built-in's Name is never returned. An unknown name returns null,
        /// and a null name throws ArgumentNullException.
        /// </summary>
        public IFunctoidType GetType(string name)
        {
            IFunctoidType type;
            if (functoidTypes.TryGetValue(name, out type))
                return type;
            UserFunctoid userFunctoid;
            if (userFunctoidTypes.TryGetValue(name, out userFunctoid))
                return userFunctoid;

            return null;
        }
    }

    /// <summary>
    /// A named group of functoid types. Functoids keeps the order in which the types were added.
    /// </summary>
    public class FunctoidPalette
    {
        public string Name;
        public List<IFunctoidType> Functoids = new List<IFunctoidType>();

        public FunctoidPalette(string name)
        {
            Name = name;
        }
    }
}

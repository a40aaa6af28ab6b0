/*
 * Converts a DATETIME into whole seconds since 1970-01-01 and returns the value as INT64 under
 * "UTCEpochSecs". For a Local timestamp, the machine's UTC offset at that moment is replaced by
 * the hour and minute offset given as inputs, and only then is the epoch subtracted. Utc and
 * Unspecified timestamps ignore both offsets and are measured directly from the epoch.
 */
using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class DateTimeUtcToInt64FunctoidType : IFunctoidType
    {
        public override string Name { get { return "DATETIMEUTC_TO_INT64"; } }
        public override string Description { get { return "Converts TIMESTAMP at specified hours:minutes offset to an Epoch INT64 number of seconds."; } }
        public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("Timestamp", DataType.DATETIME),                                                                                             new FunctoidParm("HrsOffset", DataType.INT32), new FunctoidParm("MinsOffset", DataType.INT32) }; } }
        public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("UTCEpochSecs", DataType.INT64) }; } }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            DateTime Timestamp = (DateTime)parms["Timestamp"];
            int HrsOffset = (int)parms["HrsOffset"];
            int MinsOffset = (int)parms["MinsOffset"];

            bool bDST = false;

            int iHrDelta;
            int iMinDelta;
            int iNewOffset;
            int iNewMinOffset;

            bDST = Timestamp.IsDaylightSavingTime();
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      //      /* Epoch Timestamp, since DateTime.UnixEpoch not available unitl .Net 6.0 */
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            TimeSpan ts;
            long lResult;

            // DateTime subtraction compares raw ticks and ignores Kind, so only this branch
            // applies any offset.
            if (Timestamp.Kind == DateTimeKind.Local)
            {
                DateTime timeStampUTC = Timestamp.ToUniversalTime();

                // The casts truncate toward zero, so a local offset of +5:30 gives 5 hours,
                // because TotalHours 5.5 becomes 5, and 330 % 60 = 30 minutes. An offset of -3:30
                // gives -3 hours and -30 minutes, so the signs stay consistent.
                iHrDelta = (int)(Timestamp - timeStampUTC).TotalHours;
                iMinDelta = (int)(Timestamp - timeStampUTC).TotalMinutes % 60;

                iNewOffset = HrsOffset - iHrDelta;
                iNewMinOffset = MinsOffset - iMinDelta;

                // Example: the local offset is +2:00, the input is 12:00, HrsOffset is 5 and
                // MinsOffset is 30. The timestamp moves by +3 hours and +30 minutes to 15:30
                // before the epoch is subtracted.
                Timestamp = Timestamp.AddHours(iNewOffset);
                Timestamp = Timestamp.AddMinutes(iNewMinOffset);

                ts = Timestamp.Subtract(epoch);
            }
            else
            {
                ts = Timestamp.Subtract(epoch);
            }

            // Do not round to the nearest second, always use .Floor() which rounds down
            // Never round up, even if the fractional second is greater than half
                      
            lResult = (long)System.Math.Floor(ts.TotalSeconds);
            // Because Floor is used, a time half a second before the epoch yields -1, not 0.
            outParms["UTCEpochSecs"] = lResult;
            return outParms;
        }
    }
}

/*
 * Keeps per-endpoint communication statistics (success, error, timeout and overrun counts, plus
 * last, average, min and max send times in seconds) alongside the current and desired endpoint
 * state. The Update methods change the counters under a lock on the instance. Import and Export
 * move the values to and from attributes of an "EndpointStatus" XML element in invariant-culture
 * text. Properties raise PropertyChanged with their own name through OnPropertyChanged, but writes
 * that go straight to the fields, as in ClearStats, notify nobody.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Linq;
using log4net;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
   // This class is not Move-Able.
   public class EndpointStatus : INotifyPropertyChanged, IXMLConvertable, IXMLExportable, ICloneable
   {
      /// <summary>
      /// Used here only to log execution-timer overruns from UpdateOnSuccess.
      /// </summary>
      private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

      /// <summary>
      /// These public fields can be written directly, which skips the PropertyChanged that the
      /// matching properties raise.
      /// </summary>
      public string endpointPath;
      EndpointState state;
      EndpointState desiredState;
      public uint numSuccess;
      public uint numErrors;
      public uint numTimeouts;
      public uint numOverruns;
      double timeLast;
      double timeAvg;
      double timeMin;
      double timeMax;
      /// <summary>
      /// Starts at tick 0, so an endpoint that never succeeded exports LastTXTime as "0".
      /// </summary>
      DateTime lastTXTime = new DateTime(0);
      string lastError;
      public event PropertyChangedEventHandler PropertyChanged;


      //
      // Format for floats used for import/exporting from Xml.
      //
      static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;

      /// <summary>
      /// Starting value for TimeMin, in seconds, so the first sample always wins Math.Min; e.g. a
      /// first send of 0.02 makes TimeMin 0.02.
      /// </summary>
      public const double timeMinConst = 1.0e9;
      /// <summary>
      /// Running sum behind TimeAvg; it is neither exported nor imported, so after Import it is
      /// zero while NumSuccess holds the imported count.
      /// </summary>
      double timeTotal;

      public EndpointStatus()
      {
         ClearStats();
      }

      public EndpointStatus(string endpointPath, EndpointState state, EndpointState desiredState)
      {
         ClearStats();
         this.EndpointPath = endpointPath;
         this.State = state; 
         this.desiredState = desiredState;
      }

      /// <summary>
      /// ClearStats is not called here, so lastError stays null and timeTotal zero unless Import
      /// sets them.
      /// </summary>
      public EndpointStatus(XmlElement elem)
      {
         Import(elem);
      }

      public void ClearStats()
      {
         // Field writes here raise no PropertyChanged, so bound views keep showing old values
         // until a property changes.
         lock (this)
         {
            numSuccess = 0;
            numErrors = 0;
            numTimeouts = 0;
            numOverruns = 0;
            timeLast = 0.0;
            timeAvg = 0.0;
            timeMin = timeMinConst;
            timeMax = 0.0;
            lastError = "";
            timeTotal = 0.0;
         }
      }

      /// <summary>
      /// called on successful completion of bus scan
      /// </summary>
      /// <param name="sendTime">time in seconds for execution</param>
      /// <param name="endpt">Comm endpoint to get ExeTimer</param>
      public void UpdateOnSuccess(double sendTime, Endpoint endpt)
      {
         lock (this)
         {
            // numSuccess is a uint; after uint.MaxValue it wraps to 0, and forcing 1 keeps the
            // division below from dividing by zero.
            ++numSuccess;
            if (numSuccess == 0)
               numSuccess = 1;       // Hold Arithmatic overflow
            // These property setters raise PropertyChanged while the lock is held, so handlers run
            // inside it.
            LastTXTime = DateTime.Now;
            TimeLast = sendTime;
            TimeMax = Math.Max(TimeMax, TimeLast);
            TimeMin = Math.Min(TimeMin, TimeLast);
            timeTotal += TimeLast;
            // E.g. sends of 0.2 and 0.4 seconds give timeTotal 0.6 and NumSuccess 2, so TimeAvg is
            // 0.3.
            TimeAvg = timeTotal / numSuccess;

            if (endpt != null)
            {
               // if ExeTimer is set, this is actual performed operation, not discovery
               if (endpt.ExeTimer.Ticks > 0)
               {
                  // check if sendTime is greater than ExeTimer
                  if (sendTime > endpt.ExeTimer.TotalSeconds)
                  {
                     numOverruns++;
                     // The casts truncate to whole milliseconds, e.g. 0.1239 s becomes 123.
                     var avg = (int)(timeAvg * 1000.0);
                     var max = (int)(timeMax * 1000.0);
                     var thatTime = (int)(sendTime * 1000.0);
                     systemLog.Error("Exe timer overrun time=" + thatTime + "ms for endpoint " + endpt.Name + ". avg=" + avg + "ms, max=" + max + "ms");
                  }
               }
            }
         }
      }

      ///<summary>
      ///Should be called only on a failure
      ///</summary>
      public void UpdateOnError(string shortMsgToPlc)
      {
         lock (this)
         {
            // Neither the direct field increment nor the LastError setter raises PropertyChanged.
            ++numErrors;
            LastError = shortMsgToPlc;
         }
      }

      ///<summary>
      ///Should be called on a Timeout
      ///</summary>
      public void UpdateOnTimeout()
      {
         lock (this)
         {
            ++numTimeouts;
         }
      }

      public void Import(XmlElement elem)
      {
         this.EndpointPath = elem.GetAttribute("EndpointPath");
         // Enum.Parse and uint.Parse throw when an attribute is missing, because GetAttribute then
         // returns an empty string, so these attributes are required.
         this.State = (EndpointState)Enum.Parse(typeof(EndpointState), elem.GetAttribute("State"));
         this.DesiredState = (EndpointState)Enum.Parse(typeof(EndpointState), elem.GetAttribute("DesiredState"));
         this.NumSuccess = uint.Parse(elem.GetAttribute("NumSuccesses"), numberFormat);
         this.NumErrors = uint.Parse(elem.GetAttribute("NumErrors"), numberFormat);
         this.NumTimeouts = uint.Parse(elem.GetAttribute("NumTimeouts"), numberFormat);
         this.NumOverruns = 0;
         // NumOverruns is optional: TryParse writes the field directly and leaves 0 when the
         // attribute is missing or invalid.
         uint.TryParse(elem.GetAttribute("NumOverruns"), System.Globalization.NumberStyles.Integer, numberFormat, out numOverruns);
         this.TimeLast = double.Parse(elem.GetAttribute("TimeLast"), numberFormat);
         this.TimeAvg = double.Parse(elem.GetAttribute("TimeAvg"), numberFormat);
         this.TimeMin = double.Parse(elem.GetAttribute("TimeMin"), numberFormat);
         this.TimeMax = double.Parse(elem.GetAttribute("TimeMax"), numberFormat);
         // LastTXTime round-trips as the raw DateTime tick count written by Export.
         this.LastTXTime = new DateTime(long.Parse(elem.GetAttribute("LastTXTime"), numberFormat));
      }

      public XmlElement Export(XmlDocument doc)
      {
         XmlElement retElem = doc.CreateElement("EndpointStatus");
         retElem.SetAttribute("EndpointPath", this.EndpointPath);
         retElem.SetAttribute("State", this.State.ToString());
         retElem.SetAttribute("DesiredState", this.DesiredState.ToString());
         // The invariant number format keeps '.' as the decimal point whatever the machine's
         // locale, matching what Import parses.
         retElem.SetAttribute("NumSuccesses", this.NumSuccess.ToString(numberFormat));
         retElem.SetAttribute("NumErrors", this.NumErrors.ToString(numberFormat));
         retElem.SetAttribute("NumTimeouts", this.NumTimeouts.ToString(numberFormat));
         retElem.SetAttribute("NumOverruns", this.NumOverruns.ToString(numberFormat));
         retElem.SetAttribute("TimeLast", this.timeLast.ToString(numberFormat));
         retElem.SetAttribute("TimeAvg", this.timeAvg.ToString(numberFormat));
         retElem.SetAttribute("TimeMin", this.timeMin.ToString(numberFormat));
         retElem.SetAttribute("TimeMax", this.timeMax.ToString(numberFormat));
         retElem.SetAttribute("LastTXTime", this.LastTXTime.Ticks.ToString(numberFormat));

         return retElem;
      }

      #region Properties
      public string EndpointPath { get { return endpointPath; } set { endpointPath = value; OnPropertyChanged("EndpointPath"); } }
      public EndpointState State { get { return state; } set { state = value; OnPropertyChanged("State"); } }
      public EndpointState DesiredState { get { return desiredState; } set { desiredState = value; OnPropertyChanged("DesiredState"); } }
      public uint NumSuccess { get { return numSuccess; } set { numSuccess = value; OnPropertyChanged("NumSuccess"); } }
      public uint NumErrors { get { return numErrors; } set { numErrors = value; OnPropertyChanged("NumErrors"); } }
      public uint NumTimeouts { get { return numTimeouts; } set { numTimeouts = value; OnPropertyChanged("NumTimeouts"); } }
      public uint NumOverruns { get { return numOverruns; } set { numOverruns = value; OnPropertyChanged("NumOverruns"); } }
      public double TimeLast { get { return timeLast; } set { timeLast = value; OnPropertyChanged("TimeLast"); } }
      public double TimeAvg { get { return timeAvg; } set { timeAvg = value; OnPropertyChanged("TimeAvg"); } }
      public double TimeMin { get { return timeMin; } set { timeMin = value; OnPropertyChanged("TimeMin"); } }
      public double TimeMax { get { return timeMax; } set { timeMax = value; OnPropertyChanged("TimeMax"); } }
      public DateTime LastTXTime { get { return lastTXTime; } set { lastTXTime = value; OnPropertyChanged("LastTXTime"); } }
      /// <summary>
      /// Unlike the other properties, this setter raises no PropertyChanged.
      /// </summary>
      public string LastError { get { return lastError; } set { lastError = value; } }
      #endregion

      #region Helpers
      // This method is called by the Set accessor of each property.
      // The CallerMemberName attribute that is applied to the optional propertyName
      // parameter causes the property name of the caller to be substituted as an argument.
      protected void OnPropertyChanged([CallerMemberName] string propName = null)
      {
         // Copying the delegate first means a handler removed between the null check and the call
         // can't cause a null invocation.
         var handler = PropertyChanged;
         if (handler != null)
            handler(this, new PropertyChangedEventArgs(propName));
      }
      #endregion

      #region ICloneable Members

      public object Clone()
      {
         // MemberwiseClone copies the PropertyChanged delegate too, so the clone notifies the same
         // subscribers.
         return this.MemberwiseClone();
      }

      #endregion

   }
}

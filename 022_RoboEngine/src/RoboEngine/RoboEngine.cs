/*
 * Wraps a SOAP service that returns XML strings and turns those strings into plain objects.
 * CRoboEngine points a fresh RoboEngineService proxy at the given server, calls it, and feeds the
 * returned XML into SetData on either a CRoboEngineWindow or a CRoboEngineResultEnum. The window
 * class reads one Window element, with its Style and Location children, into public fields. The
 * result enumerator stores every SearchResults element as parallel lists and hands them out one at
 * a time through a single reused result object. A WebException from a SOAP call comes back as
 * null, and IsServerOnline separately probes a version URL with a short timeout.
 */
using System;
using System.Xml;
using System.Collections;

namespace RoboEngine
{
    /// <summary>
    /// Used to store the current Robo Window data.
    /// </summary>
    public class CRoboEngineWindow
    {
        /// <summary>
        /// Defaults that apply when SetData is never called: name "_blank", help URL "about:blank",
        /// every style flag on, and a window at 5,5 sized 90 by 90, with all four numbers treated
        /// as percentages.
        /// </summary>
        public CRoboEngineWindow() 
        {
            m_strWindowName = "_blank";
            m_strHelpURL = "about:blank";
            
            m_bUseProp = false;
            
            m_bToolbar = true;
            m_bLocation = true;
            m_bDirectories = true;
            m_bStatus = true;
            m_bScrollbars = true;
            m_bMenubar = true;
            m_bResizable = true;

            m_nLeft = 5;
            m_nTop = 5;
            m_nWidth = 90;
            m_nHeight = 90;

            m_bLeftPercent = true;
            m_bTopPercent = true;
            m_bWidthPercent = true;
            m_bHeightPercent = true;
        }

        /// <summary>
        /// Sets the data for class based off of the XML Window data passed.
        /// </summary>
        /// <param name="strXML">The XML Window data.</param>
        /// <returns></returns>
        public bool SetData(string strXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<Data>" + strXML + "</Data>");

            XmlNode nodeWindow = xmlDoc.SelectSingleNode("/*/Window");
            XmlNode nodeStyle = nodeWindow.SelectSingleNode("Style");
            XmlNode nodeLocation = nodeWindow.SelectSingleNode("Location");

            m_strWindowName = nodeWindow.Attributes["Name"].InnerText;
            // A flag is true only for the exact text "1"; any other text, including "true", reads
            // as false.
            m_bUseProp = (nodeWindow.Attributes["UseProp"].InnerText == "1");
            m_strHelpURL = nodeWindow.Attributes["URL"].InnerText;

            m_bToolbar = (nodeStyle.Attributes["Toolbar"].InnerText == "1");
            m_bLocation = (nodeStyle.Attributes["Location"].InnerText == "1");
            m_bDirectories = (nodeStyle.Attributes["Directories"].InnerText == "1");
            m_bStatus = (nodeStyle.Attributes["Status"].InnerText == "1");
            m_bScrollbars = (nodeStyle.Attributes["Scrollbars"].InnerText == "1");
            m_bMenubar = (nodeStyle.Attributes["Menubar"].InnerText == "1");
            m_bResizable = (nodeStyle.Attributes["Resizable"].InnerText == "1");

            // Int32.Parse throws FormatException on text like "90%", because the unit is carried
            // separately in the matching *Type attribute.
            m_nLeft = Int32.Parse(nodeLocation.Attributes["Left"].InnerText);
            m_nTop = Int32.Parse(nodeLocation.Attributes["Top"].InnerText);
            m_nWidth = Int32.Parse(nodeLocation.Attributes["Width"].InnerText);
            m_nHeight = Int32.Parse(nodeLocation.Attributes["Height"].InnerText);

            // A type of "0" marks the value as a percentage and any other type clears the flag;
            // for example, Left="20" with LeftType="1" gives m_nLeft 20 and m_bLeftPercent false.
            m_bLeftPercent = (nodeLocation.Attributes["LeftType"].InnerText == "0");
            m_bTopPercent = (nodeLocation.Attributes["TopType"].InnerText == "0");
            m_bWidthPercent = (nodeLocation.Attributes["WidthType"].InnerText == "0");
            m_bHeightPercent = (nodeLocation.Attributes["HeightType"].InnerText == "0");

            return true;
        }

        #region Variable declaration

        public string   m_strWindowName;
        public string   m_strHelpURL;
        public bool     m_bUseProp;

        public bool     m_bToolbar;
        public bool     m_bLocation;
        public bool     m_bDirectories;
        public bool     m_bStatus;
        public bool     m_bScrollbars;
        public bool     m_bMenubar;
        public bool     m_bResizable;

        public int      m_nLeft;
        public int      m_nTop;
        public int      m_nWidth;
        public int      m_nHeight;

        public bool     m_bLeftPercent;
        public bool     m_bTopPercent;
        public bool     m_bWidthPercent;
        public bool     m_bHeightPercent;

        #endregion
    }

    /// <summary>
    /// Stores a single Spider result.
    /// </summary>
    public class CRoboEngineResult
    {
        public CRoboEngineResult()
        {
            m_nRank = 0;
            m_strTitle = "";
            m_strURL = "";
            m_strSummary = "";
            m_strType = "";
            m_strImage = "";
            m_strFrame = "";
        }

        public int      m_nRank;
        public string   m_strTitle;
        public string   m_strURL;
        public string   m_strSummary;
        public string   m_strType;
        public string   m_strImage;
        public string   m_strFrame;
    }

    /// <summary>
    /// Encapsulates the Robo Spider Search Results.
    /// </summary>
    public class CRoboEngineResultEnum
    {
        /// <summary>
        /// Position of the result last returned by Next; -1 means no result has been returned yet.
        /// </summary>
        private int         m_nIndex;
        private CRoboEngineResult   
                            m_cResult = new CRoboEngineResult();
        /// <summary>
        /// The seven lists stay parallel: entry i of each list belongs to the same result, since
        /// SetData fills them together and Next reads them together.
        /// </summary>
        private ArrayList   m_cRanks = new ArrayList();
        private ArrayList   m_cTitles = new ArrayList();
        private ArrayList   m_cURLs = new ArrayList();
        private ArrayList   m_cSummaries = new ArrayList();
        private ArrayList   m_cTypes = new ArrayList();
        private ArrayList   m_cImages = new ArrayList();
        private ArrayList   m_cFrames = new ArrayList();

        public CRoboEngineResultEnum()
        {
            m_nIndex = -1;
        }

        /// <summary>
        /// Resets the current enumerator.
        /// </summary>
        public bool Reset()
        {
            m_nIndex = -1;

            return true;
        }

        /// <summary>
        /// Returns the next Search Result in the list, null if no more results.
        /// </summary>
        public CRoboEngineResult Next()
        {
            m_nIndex++;
            // Next advances first and then checks, so from the starting index of -1 the first call
            // returns entry 0.
            if (m_nIndex < m_cRanks.Count)
            {
                // The ranks were stored as boxed ints, so the ToString and Parse round trip gives
                // back the same value.
                m_cResult.m_nRank = Int32.Parse(m_cRanks[m_nIndex].ToString());
                m_cResult.m_strTitle = m_cTitles[m_nIndex].ToString();
                m_cResult.m_strURL = m_cURLs[m_nIndex].ToString();
                m_cResult.m_strSummary = m_cSummaries[m_nIndex].ToString();
                m_cResult.m_strType = m_cTypes[m_nIndex].ToString();
                m_cResult.m_strImage = m_cImages[m_nIndex].ToString();
                m_cResult.m_strFrame = m_cFrames[m_nIndex].ToString();

                return m_cResult;
            }
            else
            {
                // Stepping back leaves the index on the last entry, so every further call past the
                // end keeps returning null instead of moving further out.
                m_nIndex--;
                return null;
            }
        }

        /// <summary>
        /// Sets the Results of a Search with the specified XML.
        /// </summary>
        /// <param name="strXML">The XML used to set the Results.</param>
        public bool SetData(string strXML)
        {
            // Clearing drops any earlier results, but m_nIndex is left as it was, so Next
            // continues from the old position unless Reset is called.
            m_cRanks.Clear();
            m_cTitles.Clear();
            m_cURLs.Clear();
            m_cSummaries.Clear();
            m_cTypes.Clear();
            m_cImages.Clear();
            m_cFrames.Clear();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<Data>" + strXML + "</Data>");

            // The pattern matches elements exactly three levels under the added Data root, such as
            // Data/A/B/SearchResults, whatever the two middle names are. With no matches the lists
            // stay empty and the first Next returns null.
            XmlNodeList nodeResults = xmlDoc.SelectNodes("/*/*/*/SearchResults");

            for (int i = 0, nCount = nodeResults.Count; i < nCount; i++)
            {
                XmlNode nodeResult = nodeResults.Item(i);
                // Every SearchResults element needs all seven children. A missing one throws
                // NullReferenceException after the earlier Adds for that result have already run,
                // which leaves the lists at different lengths.
                m_cRanks.Add(Int32.Parse(nodeResult.SelectSingleNode("Rank").InnerText));
                m_cImages.Add(nodeResult.SelectSingleNode("Image").InnerText);
                m_cTypes.Add(nodeResult.SelectSingleNode("Type").InnerText);
                m_cFrames.Add(nodeResult.SelectSingleNode("Frame").InnerText);
                m_cURLs.Add(nodeResult.SelectSingleNode("URL").InnerText);
                m_cSummaries.Add(nodeResult.SelectSingleNode("Summary").InnerText);
                m_cTitles.Add(nodeResult.SelectSingleNode("Title").InnerText);
            }

            return true;
        }
    }

    /// <summary>
    /// Represents the RoboEngine CGI.
    /// </summary>
    public class CRoboEngine
    {
        public CRoboEngine()
        {
        }

        /// <summary>
        /// Queries RoboEngine CGI for information about a Robo Window.
        /// </summary>
        /// <param name="strServer">The server name.</param>
        /// <param name="strType">The selection type.</param>
        /// <param name="strData">The selection data.</param>
        /// <param name="strData2">Additional data needed by strType.</param>
        public CRoboEngineWindow RoboWindow(string strServer, string strType, string strData, string strData2)
        {
            try{
                CRoboEngineWindow cRoboWindow = new CRoboEngineWindow();
                RoboEngineService  cRoboSOAP = new RoboEngineService();
                cRoboSOAP.Url = String.Format("http://{0}/RoboEngine/RoboEngine.dll?Handler=Default", strServer);

                // Only a WebException from the SOAP call is caught, so XML or missing-node errors
                // thrown by SetData reach the caller.
                cRoboWindow.SetData(cRoboSOAP.RoboWindow(strType, strData, strData2));

                cRoboWindow.m_strHelpURL = String.Format("http://{0}/Robo/Bin/{1}", strServer, cRoboWindow.m_strHelpURL);

                return cRoboWindow;
            }
            catch(System.Net.WebException)
            {
                // Not working for whatever reason
            }
            // Reached only after a WebException, so null signals that the service could not be
            // reached or answered with an error.
            return null;
        }

        /// <summary>
        /// Queries RoboEngine CGI for search results.
        /// </summary>
        /// <param name="strServer">The server name.</param>
        /// <param name="strProject">The project key.</param>
        /// <param name="strSentence">The search query.</param>
        public CRoboEngineResultEnum Search(string strServer, string strProject, string strSentence)
        {
            try
            {
                CRoboEngineResultEnum cRoboResult = new CRoboEngineResultEnum();
                RoboEngineService cRoboSOAP = new RoboEngineService();
                cRoboSOAP.Url = String.Format("http://{0}/RoboEngine/RoboEngine.dll?Handler=Default", strServer);

                // As in RoboWindow, parse failures inside SetData propagate, and only a
                // WebException turns into the null return below.
                cRoboResult.SetData(cRoboSOAP.Search(strProject, strSentence));

                return cRoboResult;
            }
            catch (System.Net.WebException)
            {
                // Not working for whatever reason
            }
            return null;
        }

        #region ServerControl

        public bool IsServerOnline(string strServer)
        {
            bool bOnline = false;
            // The probe uses a different path from the SOAP endpoint, so a true result does not
            // show that the SOAP handler itself answers.
            string strVerURL = String.Format("http://{0}/robo/bin/robo.dll?mgr=sys&cmd=ver", strServer);
            try
            {
                System.Net.HttpWebRequest wReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strVerURL);
                // The timeout is 2000 milliseconds; when it expires, GetResponse raises a
                // WebException, which reports the server as offline.
                wReq.Timeout = 2000;

                System.Net.HttpWebResponse wResp = (System.Net.HttpWebResponse)wReq.GetResponse();

                // Only status 200 counts as online. GetResponse throws WebException for error
                // statuses, so those land in the catch block.
                if (wResp != null && wResp.StatusCode == System.Net.HttpStatusCode.OK)
                    bOnline = true;

                // Closing the response releases its connection, which would otherwise stay held
                // after the check.
                if (wResp != null)
                    wResp.Close();
            }
            catch (System.Net.WebException)
            {
                bOnline = false;
            }
            return bOnline;
        }
        #endregion
    }
}

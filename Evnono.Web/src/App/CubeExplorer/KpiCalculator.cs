/*
 * Holds one KPI's value, goal, status and trend, with formatted text and an error text, and turns
 * the status or trend number into the URL of a KPI graphic. The constructor builds a lookup table
 * that maps each graphic type name to an image base name and its highest frame number. The status
 * and trend getters both go through the private overload. That overload scales a number in the
 * range -1 to 1 onto those frames and asks the BIViewer for the image URL.
 */
using System;
using System.Collections;

using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

namespace App.CubeExplorer
{
    /// <summary>
    /// UI Formatting class.
    /// </summary>
    internal class KpiCalculator
    {
        #region Private KPI Helpers
        /// <summary>
        /// Pairs an image base name with the highest frame index. Frames run from 0 to LastFrame,
        /// so a LastFrame of 4 means five images.
        /// </summary>
        private class KpiImageInfo
        {
            public string ImageName;
            public int LastFrame;
            public KpiImageInfo(string imageName, int lastFrame)
            {
                ImageName = imageName;
                this.LastFrame = lastFrame;
            }
        }
        #endregion

        #region Member variables
        private double _KpiValue=0.0;
        private double _KpiGoal=0.0;
        private double _KpiStatus=0.0;
        private double _KpiTrend=0.0;

        private string _KpiValueFormatted;
        private string _KpiGoalFormatted;

        private string _KpiError;
        #endregion

        /// <summary>
        /// Filled once per instance by CreateTypeLookupTable. Keys are the graphic type names
        /// passed in as KpiType and are matched exactly, with the Hashtable's default
        /// case-sensitive comparison.
        /// </summary>
        private Hashtable KpiTypeTable = null;
        
        public KpiCalculator()
        {
            // build lookup hashtable
            CreateTypeLookupTable();
        }

        /// <summary>
        /// Uses the status number stored through KpiStatus, so that property must be set before
        /// this call.
        /// </summary>
        public string GetStatusImageUrl(Evnono.Web.BIViewer viewer, string KpiType)
        {
            return GetStatusImageUrl(viewer, KpiType, _KpiStatus);
        }
        public string GetTrendImageUrl(Evnono.Web.BIViewer viewer, string KpiType)
        {
            return GetStatusImageUrl(viewer, KpiType, _KpiTrend);
        }
        /// <summary>
        /// Maps kpiNumberValue from -1..1 onto frames 0..LastFrame. With LastFrame 4, -1 gives 0, 0
        /// gives 2, 1 gives 4 and 0.3 gives Math.Round(2.6) = 3. Values outside the range are
        /// clamped to the first or last frame. Math.Round rounds halves to even, so with LastFrame
        /// 2 a value of 0.5 gives 1.5 and then frame 2.
        /// </summary>
        private string GetStatusImageUrl(Evnono.Web.BIViewer viewer, string KpiType, double kpiNumberValue)
        {
            // A null KpiType makes the Hashtable indexer throw. An unknown name returns null,
            // which leads to the empty result below.
            KpiImageInfo imageInfo = (KpiImageInfo)KpiTypeTable[KpiType];
            if (imageInfo == null)
            {
                // A graphic with no images of its own gets none.
                return String.Empty;
            }

            int i = (int) Math.Round(imageInfo.LastFrame * (kpiNumberValue + 1) / 2);
            if (i < 0)
                i = 0;
            else if (i > imageInfo.LastFrame)
                i = imageInfo.LastFrame;

            // Builds a name such as KPI.Arrow_Beveled3.gif and lets the viewer turn it into a URL.
            return viewer.GetImageUrl("KPI." + imageInfo.ImageName + i + ".gif");
        }
        private void CreateTypeLookupTable()
        {
            KpiTypeTable = new Hashtable();

            KpiTypeTable.Add("Standard Arrow", new KpiImageInfo("Arrow_Beveled", 4));
            KpiTypeTable.Add("XP Arrow", new KpiImageInfo("Arrow_XP", 4));

            KpiTypeTable.Add("Status Arrow - Ascending", new KpiImageInfo("Arrow_Status_Asc", 4));
            KpiTypeTable.Add("Status Arrow - Descending", new KpiImageInfo("Arrow_Status_Desc", 4));

            KpiTypeTable.Add("Traffic Light - Single", new KpiImageInfo("Stoplight_Single", 2));
            KpiTypeTable.Add("Traffic Light - Multiple", new KpiImageInfo("Stoplight_Multiple", 2));

            KpiTypeTable.Add("Road Signs", new KpiImageInfo("Road", 2));

            KpiTypeTable.Add("Gauge - Ascending", new KpiImageInfo("Gauge_Asc", 4));
            KpiTypeTable.Add("Gauge - Descending", new KpiImageInfo("Gauge_Desc", 4));
            
            KpiTypeTable.Add("Thermometer", new KpiImageInfo("Therm", 2));

            KpiTypeTable.Add("Cylinder", new KpiImageInfo("Cylinder", 2));

            KpiTypeTable.Add("Smiley Face", new KpiImageInfo("Smiley", 2));
        }

        #region Properties
        public double KpiValue
        {
            get { return _KpiValue; }
            set { _KpiValue = value; }
        }

        public string KpiValueFormatted
        {
            get { return _KpiValueFormatted; }
            set { _KpiValueFormatted = value; }
        }

        public double KpiGoal
        {
            get { return _KpiGoal; }
            set { _KpiGoal = value; }
        }

        public string KpiGoalFormatted
        {
            get { return _KpiGoalFormatted; }
            set { _KpiGoalFormatted = value; }
        }

        public double KpiStatus
        {
            get { return _KpiStatus; }
            set { _KpiStatus = value; }
        }

        public double KpiTrend
        {
            get { return _KpiTrend; }
            set { _KpiTrend = value; }
        }

        public string KpiError
        {
            get { return _KpiError; }
            set { _KpiError = value; }
        }
        #endregion
    }
}

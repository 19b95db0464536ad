using System;
using System.Xml;
using System.Collections;

using Nevron.Chart;
using Nevron.Chart.WebForm;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

namespace Evnono.Web
{
    #region MDXFilterCollection
    /// <summary>
    /// MDXFilterCollection holds a list of MDXFilter Objects.
    /// </summary>
    public class MDXFilterCollection : System.Collections.CollectionBase
    {
        #region Member Variables
        private App.CubeExplorer.QueryBuilder Owner;
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public MDXFilterCollection()
            : base()
        {
        }

        /// <summary>
        /// Constructor with reference to the Parent.
        /// </summary>
        /// <param name="owner"></param>
        internal MDXFilterCollection(App.CubeExplorer.QueryBuilder owner)
        {
            Owner = owner;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads all the Filters from an Xml Nodelist.
        /// </summary>
        internal bool LoadNodes(System.Xml.XmlNodeList nodes)
        {
            bool retCode = false;
            try
            {
                retCode = true;
                for (int i = 0; i < nodes.Count; i++)
                {
                    MDXFilter curFilter = new MDXFilter();
                    if (curFilter.LoadFromXml(nodes[i]))
                        this.List.Add(curFilter);
                    else
                        retCode = false;
                }
            }
            catch
            {
                retCode = false;
            }
            return retCode;
        }
        /// <summary>
        /// Loads all the Filters from an xml string.
        /// </summary>
        internal bool AddFilter(string filterXml)
        {
            bool retCode = false;
            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.LoadXml(filterXml);
                XmlNodeList nodes = xDoc.SelectNodes("Filters/Filter");
                retCode = this.LoadNodes(nodes);
            }
            catch
            {
                retCode = false;
            }
            return retCode;
        }


        /// <summary>
        /// Returns a new Collection based on the dimension unique name.
        /// </summary>
        public MDXFilterCollection FindByDimension(string dimensionUniqueId)
        {
            MDXFilterCollection retColl = new MDXFilterCollection();
            foreach (MDXFilter filter in this.List)
            {
                if (filter.Dimension == dimensionUniqueId)
                {
                    retColl.Add(filter);
                    break;
                }
            }
            return retColl;
        }
        /// <summary>
        /// Returns a new Collection based on the hierarchyUName.
        /// </summary>
        public MDXFilterCollection FindByHierarchy(string hierarchyUniqueId)
        {
            MDXFilterCollection retColl = new MDXFilterCollection();
            foreach (MDXFilter filter in this.List)
            {
                if (filter.Hierarchy == hierarchyUniqueId)
                {
                    retColl.Add(filter);
                    break;
                }
            }
            return retColl;
        }
        /// <summary>
        /// Returns a new Collection based on the hierarchyUName and hierarchyLevelName.
        /// </summary>
        public MDXFilterCollection FindByHierarchy(string hierarchyUniqueId, string levelUniqueName)
        {
            MDXFilterCollection retColl = new MDXFilterCollection();
            foreach (MDXFilter filter in this.List)
            {
                if (filter.Hierarchy == hierarchyUniqueId && filter.HierarchyLevelUniqueName == levelUniqueName)
                {
                    retColl.Add(filter);
                    break;
                }
            }
            return retColl;
        }

        /// <summary>
        /// Returns a new Collection based on the IsApplied flag.
        /// </summary>
        public MDXFilterCollection FindAllUnapplied()
        {
            MDXFilterCollection retColl = new MDXFilterCollection();
            foreach (MDXFilter filter in this.List)
            {
                if (!filter.IsApplied)
                {
                    retColl.Add(filter);
                }
            }
            return retColl;
        }

        /// <summary>
        /// Returns a Query Segment for the filter.
        /// </summary>
        public override string ToString()
        {
            string retStr = string.Empty;
            for (int i = 0; i < this.List.Count; i++)
            {
                retStr += this.List[i].ToString();
                if (i + 1 < this.List.Count)
                {
                    retStr += " AND ";
                }
            }
            if (retStr.Length > 0)
            {
                retStr = "( " + retStr + " )";
            }
            return retStr;
        }
        #endregion

        #region Collection Methods/Properties
        /// <summary>
        /// To Access Items in the Collection.
        /// </summary>
        public MDXFilter this[int index]
        {
            // Returns the item from the collection.
            get
            {
                return (MDXFilter)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        /// <summary>
        /// Adds a MDXFilter to the collection.
        /// </summary>
        public int Add(MDXFilter item)
        {
            return this.List.Add(item);
        }
        /// <summary>
        /// Inserts a MDXFilter into the collection.
        /// </summary>
        public void Insert(int index, MDXFilter item)
        {
            List.Insert(index, item);
        }
        /// <summary>
        /// Removes a MDXFilter from the collection.
        /// </summary>
        public void Remove(MDXFilter item)
        {
            List.Remove(item);
        }
        /// <summary>
        /// Determines whether a MDXFilter is in the collection.
        /// </summary>
        public bool Contains(MDXFilter item)
        {
            return List.Contains(item);
        }
        /// <summary>
        /// Gets the Index of a MDXFilter in the collection.
        /// </summary>
        public int IndexOf(MDXFilter item)
        {
            return List.IndexOf(item);
        }
        /// <summary>
        /// Copies the collection to an MDXFilter Array.
        /// </summary>
        public void CopyTo(MDXFilter[] array, int index)
        {
            List.CopyTo(array, index);
        }
        #endregion

    }
    #endregion
}

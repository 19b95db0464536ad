using System;
using System.Xml;
using System.Collections;

using Nevron.Chart;
using Nevron.Chart.WebForm;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

namespace App.CubeExplorer
{
    /// <summary>
    /// Collection of Axes.
    /// </summary>
    internal class AxisCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Reference to parent object.
        /// </summary>
        private QueryBuilder Owner;

        internal AxisCollection(QueryBuilder owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Load the Axes from the xml node collection.
        /// </summary>
        /// <param name="nodes"></param>
        public bool AddNodes(System.Xml.XmlNodeList nodes)
        {
            bool retCode = false;
            try
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    AxisDimension axis = new AxisDimension(Owner, nodes[i]);
                    this.List.Add(axis);
                }
                retCode = true;
            }
            catch
            {
                retCode = false;
            }
            return retCode;
        }

        /// <summary>
        /// Load the Axes from the xml string
        /// </summary>
        public bool LoadFromXml(string filterXml)
        {
            bool retCode = false;
            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.LoadXml(filterXml);
                System.Xml.XmlNodeList nodes = xDoc.SelectNodes("Filters/Filter");
                retCode = this.AddNodes(nodes);
            }
            catch
            {
                retCode = false;
            }
            return retCode;
        }

        /// <summary>
        /// Returns an Axis object for a specific dimension.
        /// </summary>
        /// <param name="Dimension">Unique Dimension Name</param>
        /// <returns></returns>
        public AxisDimension FindByUniqueName(string Dimension)
        {
            AxisDimension retAxis = null;
            foreach (AxisDimension axis in List)
            {
                if (axis.UniqueName == Dimension)
                {
                    retAxis = axis;
                    break;
                }
            }
            return retAxis;
        }

        /// <summary>
        /// Generates an MDX filter from the Axes
        /// </summary>
        public override string ToString()
        {
            string retStr = string.Empty;
            foreach (AxisDimension axis in List)
            {
                retStr += axis.ToString() + ",";
            }
            if (retStr.Length > 0)
            {
                retStr = retStr.TrimEnd(",".ToCharArray());
                retStr = "( " + retStr + " )";
            }
            return retStr;
        }

        #region TypeSafe Helper Methods
        /// <summary>
        /// Adds an Axis to the end of the list.
        /// </summary>
        public int Add(AxisDimension item)
        {
            return this.List.Add(item);
        }

        /// <summary>
        /// Inserts an Axis to the collection at a specific index.
        /// </summary>
        public void Insert(int index, AxisDimension item)
        {
            List.Insert(index, item);
        }
        /// <summary>
        /// Removes an Axis from the collection.
        /// </summary>
        public void Remove(AxisDimension item)
        {
            List.Remove(item);
        }

        /// <summary>
        /// True if Axis is found in collection, false if it is not.
        /// </summary>
        public bool Contains(AxisDimension item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Returns the index of an Axis object.
        /// </summary>
        public int IndexOf(AxisDimension item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Copies collection to Axis Array.
        /// </summary>
        public void CopyTo(AxisDimension[] array, int index)
        {
            List.CopyTo(array, index);
        }

        public AxisDimension this[int index]
        {
            // Returns the item from the collection.
            get
            {
                return (AxisDimension)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        #endregion
    }
}

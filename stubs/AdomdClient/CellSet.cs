// Stand-in for ADOMD.NET's CellSet: the axes, positions, members and cells of a query's answer, and the same
// answer written as an XML/A MDDataSet for ExecuteXmlReader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Microsoft.AnalysisServices.AdomdClient
{
	public class CellSet
	{
		private const string MdDataSet = "urn:schemas-microsoft-com:xml-analysis:mddataset";
		private readonly MdxResult _result;

		internal CellSet(MdxResult result)
		{
			if (result.Drillthrough)
				throw new AdomdErrorResponseException("The query could not be processed: a DRILLTHROUGH query answers only as rows.");
			_result = result;
			Axes = new AxisCollection();
			foreach (MdxResult.Axis axis in result.Axes)
				Axes.Items.Add(new Axis(axis));
			Cells = new CellCollection(result);
		}

		public AxisCollection Axes { get; private set; }

		public CellCollection Cells { get; private set; }

		internal XmlDocument ToMDDataSet()
		{
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root", MdDataSet);
			doc.AppendChild(root);
			// Only AxesInfo is written under OlapInfo and no SlicerAxis under Axes, whereas an
			// MDDataSet from Analysis Services also carries CubeInfo, CellInfo and the slicer
			// axis.
			XmlElement axesInfo = Add(Add(root, "OlapInfo"), "AxesInfo");
			XmlElement axes = Add(root, "Axes");
			foreach (MdxResult.Axis axis in _result.Axes)
			{
				XmlElement axisInfo = Add(axesInfo, "AxisInfo");
				axisInfo.SetAttribute("name", axis.Name);
				if (axis.Tuples.Count > 0)
					foreach (CubeMember m in axis.Tuples[0])
					{
						XmlElement info = Add(axisInfo, "HierarchyInfo");
						string hierarchy = HierarchyName(m);
						info.SetAttribute("name", hierarchy);
						foreach (var field in new[] { "UName:MEMBER_UNIQUE_NAME", "Caption:MEMBER_CAPTION", "LName:LEVEL_UNIQUE_NAME", "LNum:LEVEL_NUMBER" }
							.Concat(axis.Properties.Select(p => p + ":" + p)))
							Add(info, field.Split(':')[0]).SetAttribute("name", hierarchy + ".[" + field.Split(':')[1] + "]");
					}

				XmlElement tuples = Add(Add(axes, "Axis"), "Tuples");
				((XmlElement)tuples.ParentNode).SetAttribute("name", axis.Name);
				foreach (CubeMember[] tuple in axis.Tuples)
				{
					XmlElement xt = Add(tuples, "Tuple");
					foreach (CubeMember m in tuple)
					{
						XmlElement xm = Add(xt, "Member");
						xm.SetAttribute("Hierarchy", HierarchyName(m));
						Add(xm, "UName").InnerText = m.UniqueName;
						Add(xm, "Caption").InnerText = m.Caption;
						Add(xm, "LName").InnerText = MdxQuery.Property(m, "LEVEL_UNIQUE_NAME");
						Add(xm, "LNum").InnerText = MdxQuery.Property(m, "LEVEL_NUMBER");
						foreach (string property in axis.Properties)
							Add(xm, property).InnerText = MdxQuery.Property(m, property);
					}
				}
			}
			XmlElement cellData = Add(root, "CellData");
			for (int i = 0; i < _result.Values.Length; i++)
			{
				if (_result.Values[i] == null)
					continue;
				XmlElement cell = Add(cellData, "Cell");
				cell.SetAttribute("CellOrdinal", i.ToString(CultureInfo.InvariantCulture));
				Add(cell, "Value").InnerText = Convert.ToString(_result.Values[i], CultureInfo.InvariantCulture);
				Add(cell, "FmtValue").InnerText = _result.Formatted[i];
			}
			return doc;
		}

		private static string HierarchyName(CubeMember m)
		{
			return m.Hierarchy != null ? m.Hierarchy.UniqueName : m.UniqueName;
		}

		private static XmlElement Add(XmlElement parent, string name)
		{
			XmlElement child = parent.OwnerDocument.CreateElement(name, MdDataSet);
			parent.AppendChild(child);
			return child;
		}
	}

	public class Axis
	{
		internal Axis(MdxResult.Axis axis)
		{
			Positions = new PositionCollection();
			for (int i = 0; i < axis.Tuples.Count; i++)
				Positions.Items.Add(new Position(i, axis.Tuples[i]));
		}

		public PositionCollection Positions { get; private set; }
	}

	public class Position
	{
		internal Position(int ordinal, CubeMember[] tuple)
		{
			Ordinal = ordinal;
			Members = new MemberCollection();
			foreach (CubeMember m in tuple)
				Members.Items.Add(new Member(m));
		}

		public int Ordinal { get; private set; }

		public MemberCollection Members { get; private set; }
	}

	public class Member
	{
		private readonly CubeMember _member;

		internal Member(CubeMember member)
		{
			_member = member;
		}

		public string UniqueName { get { return _member.UniqueName; } }
		public string Caption { get { return _member.Caption; } }
		public long ChildCount { get { return _member.Children.Count; } }
		public int LevelDepth { get { return _member.Level == null ? 0 : _member.Level.LevelNumber; } }
		public string LevelName { get { return MdxQuery.Property(_member, "LEVEL_UNIQUE_NAME"); } }
	}

	public class Cell
	{
		internal Cell(object value, string formattedValue)
		{
			Value = value;
			FormattedValue = formattedValue;
		}

		public object Value { get; private set; }

		public string FormattedValue { get; private set; }
	}

	public class CellCollection
	{
		private readonly MdxResult _result;

		internal CellCollection(MdxResult result)
		{
			_result = result;
		}

		public Cell this[int ordinal]
		{
			get
			{
				if (ordinal < 0 || ordinal >= _result.Values.Length)
					throw new ArgumentOutOfRangeException("ordinal");
				return new Cell(_result.Values[ordinal], _result.Formatted[ordinal]);
			}
		}

		/// <summary>The cell at one position on each axis; Axis0 varies fastest.</summary>
		public Cell this[params int[] coordinates]
		{
			get
			{
				int ordinal = 0, stride = 1;
				for (int a = 0; a < coordinates.Length; a++)
				{
					ordinal += coordinates[a] * stride;
					stride *= _result.Axes[a].Tuples.Count;
				}
				return this[ordinal];
			}
		}
	}

	/// <summary>A read-only list, as ADOMD.NET's collections of query results and metadata are.</summary>
	public abstract class ResultCollection<T> : IEnumerable
	{
		internal readonly List<T> Items = new List<T>();

		public int Count { get { return Items.Count; } }

		public T this[int index] { get { return Items[index]; } }

		public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
	}

	public class AxisCollection : ResultCollection<Axis> { }

	public class PositionCollection : ResultCollection<Position> { }

	public class MemberCollection : ResultCollection<Member> { }
}

// Stand-in for ADOMD.NET's metadata objects (cubes, measures, dimensions, hierarchies, levels, KPIs),
// filled from the cube file by CubeFile.
using System;
using System.Collections.Generic;

namespace Microsoft.AnalysisServices.AdomdClient
{
	public enum DimensionTypeEnum
	{
		Unknown = 0,
		Measure = 2
	}

	/// <summary>A read-only list of metadata objects that can be found by name.</summary>
	public abstract class MetadataCollection<T> : ResultCollection<T> where T : class
	{
		public T Find(string name)
		{
			return Items.Find(item => string.Equals(NameOf(item), name, StringComparison.OrdinalIgnoreCase));
		}

		internal abstract string NameOf(T item);
	}

	public class CubeDef
	{
		internal CubeDef() { }
		public string Name { get; internal set; }
		public string Caption { get; internal set; }
		public MeasureCollection Measures { get; } = new MeasureCollection();
		public DimensionCollection Dimensions { get; } = new DimensionCollection();
		public KpiCollection Kpis { get; } = new KpiCollection();
		internal readonly List<FactRow> Facts = new List<FactRow>();
	}

	public class CubeCollection : MetadataCollection<CubeDef>
	{
		internal override string NameOf(CubeDef item) { return item.Name; }
	}

	public class Measure
	{
		internal Measure() { }
		internal string Name;
		public string UniqueName { get; internal set; }
		public string Caption { get; internal set; }
		public string Description { get; internal set; }
		internal string DefaultFormatString;
	}

	public class MeasureCollection : MetadataCollection<Measure>
	{
		internal override string NameOf(Measure item) { return item.Name; }
	}

	public class Dimension
	{
		internal Dimension() { }
		internal string Name;
		public string UniqueName { get; internal set; }
		public string Caption { get; internal set; }
		public string Description { get; internal set; }
		public DimensionTypeEnum DimensionType { get; internal set; }
		public HierarchyCollection Hierarchies { get; } = new HierarchyCollection();
	}

	public class DimensionCollection : MetadataCollection<Dimension>
	{
		internal override string NameOf(Dimension item) { return item.Name; }
	}

	public class Hierarchy
	{
		internal Hierarchy() { }
		internal string Name;
		public string UniqueName { get; internal set; }
		public string Caption { get; internal set; }
		public string Description { get; internal set; }
		public LevelCollection Levels { get; } = new LevelCollection();
		internal Dimension ParentDimension;
		/// <summary>Every member, the All member first; parents come before their children.</summary>
		internal readonly List<CubeMember> Members = new List<CubeMember>();
	}

	public class HierarchyCollection : MetadataCollection<Hierarchy>
	{
		internal override string NameOf(Hierarchy item) { return item.Name; }
	}

	public class Level
	{
		internal Level() { }
		internal string Name;
		public string UniqueName { get; internal set; }
		internal int LevelNumber;
		internal Hierarchy ParentHierarchy;
	}

	public class LevelCollection : MetadataCollection<Level>
	{
		internal override string NameOf(Level item) { return item.Name; }
	}

	public class Kpi
	{
		internal Kpi() { }
		public string Name { get; internal set; }
		public string Caption { get; internal set; }
		public string Description { get; internal set; }
		public string StatusGraphic { get; internal set; }
		public string TrendGraphic { get; internal set; }
		public CubeDef ParentCube { get; internal set; }
		internal string ValueMeasure;
		internal double Goal;
		internal double Trend;
	}

	public class KpiCollection : MetadataCollection<Kpi>
	{
		internal override string NameOf(Kpi item) { return item.Name; }
	}

	/// <summary>A member of a hierarchy as the cube file defines it; measures are members of [Measures].</summary>
	internal class CubeMember
	{
		public Hierarchy Hierarchy;
		public Level Level;
		public string Name;
		public string UniqueName;
		public string Caption;
		public CubeMember Parent;
		public readonly List<CubeMember> Children = new List<CubeMember>();
		public Measure Measure;
		/// <summary>A calculated member: its value for a cell, given the sum of a measure's fact rows under that cell.</summary>
		public Func<Func<Measure, double?>, object> Formula;

		public int MemberType
		{
			get { return Formula != null ? 4 : Measure != null ? 3 : Parent == null && Level.LevelNumber == 0 ? 2 : 1; }
		}

		public bool IsSelfOrAncestorOf(CubeMember leaf)
		{
			for (CubeMember m = leaf; m != null; m = m.Parent)
				if (m == this)
					return true;
			return false;
		}
	}

	/// <summary>One fact row: a leaf member per hierarchy and a value per measure.</summary>
	internal class FactRow
	{
		public readonly Dictionary<Hierarchy, CubeMember> Members = new Dictionary<Hierarchy, CubeMember>();
		public readonly Dictionary<Measure, double> Values = new Dictionary<Measure, double>();
	}
}

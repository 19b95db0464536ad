// Stand-in for an Analysis Services server: reads the cube file that a connection string's Data Source names.
// The file is plain XML:
//   <Cubes><Cube name caption>
//     <Measure name caption description format />
//     <Dimension name caption description><Hierarchy name caption description>
//       <Level name /> ... <Member name caption> (nested members are children) </Member> ...
//     </Hierarchy></Dimension>
//     <Kpi name caption description statusGraphic trendGraphic value="measure unique name" goal trend />
//     <Row hierarchyName="leaf member name" ... measureName="value" ... />
//   </Cube></Cubes>
// Every hierarchy gets an (All) level and an All member above its own levels.
using System;
using System.Globalization;
using System.Xml;

namespace Microsoft.AnalysisServices.AdomdClient
{
	internal static class CubeFile
	{
		public static CubeCollection Load(string path)
		{
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			var cubes = new CubeCollection();
			foreach (XmlElement node in doc.SelectNodes("/Cubes/Cube"))
				cubes.Items.Add(LoadCube(node));
			return cubes;
		}

		private static string Attr(XmlElement node, string name)
		{
			return node.GetAttribute(name);
		}

		private static string Bracket(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

		private static CubeDef LoadCube(XmlElement node)
		{
			var cube = new CubeDef { Name = Attr(node, "name"), Caption = Attr(node, "caption") };

			var measures = new Dimension { Name = "Measures", UniqueName = "[Measures]", Caption = "Measures", Description = "", DimensionType = DimensionTypeEnum.Measure };
			var measureHierarchy = new Hierarchy { Name = "Measures", UniqueName = "[Measures]", Caption = "Measures", Description = "", ParentDimension = measures };
			var measureLevel = new Level { Name = "MeasuresLevel", UniqueName = "[Measures].[MeasuresLevel]", LevelNumber = 0, ParentHierarchy = measureHierarchy };
			measureHierarchy.Levels.Items.Add(measureLevel);
			measures.Hierarchies.Items.Add(measureHierarchy);
			cube.Dimensions.Items.Add(measures);
			foreach (XmlElement m in node.SelectNodes("Measure"))
			{
				var measure = new Measure { Name = Attr(m, "name"), UniqueName = "[Measures]." + Bracket(Attr(m, "name")), Caption = Attr(m, "caption"), Description = Attr(m, "description"), DefaultFormatString = Attr(m, "format") };
				cube.Measures.Items.Add(measure);
				measureHierarchy.Members.Add(new CubeMember { Hierarchy = measureHierarchy, Level = measureLevel, Name = measure.Name, UniqueName = measure.UniqueName, Caption = measure.Caption, Measure = measure });
			}

			foreach (XmlElement d in node.SelectNodes("Dimension"))
			{
				var dimension = new Dimension { Name = Attr(d, "name"), UniqueName = Bracket(Attr(d, "name")), Caption = Attr(d, "caption"), Description = Attr(d, "description") };
				foreach (XmlElement h in d.SelectNodes("Hierarchy"))
					dimension.Hierarchies.Items.Add(LoadHierarchy(h, dimension));
				cube.Dimensions.Items.Add(dimension);
			}

			foreach (XmlElement k in node.SelectNodes("Kpi"))
			{
				cube.Kpis.Items.Add(new Kpi
				{
					Name = Attr(k, "name"), Caption = Attr(k, "caption"), Description = Attr(k, "description"),
					StatusGraphic = Attr(k, "statusGraphic"), TrendGraphic = Attr(k, "trendGraphic"), ParentCube = cube,
					ValueMeasure = Attr(k, "value"),
					Goal = double.Parse(Attr(k, "goal"), CultureInfo.InvariantCulture),
					Trend = double.Parse(Attr(k, "trend"), CultureInfo.InvariantCulture)
				});
			}

			foreach (XmlElement r in node.SelectNodes("Row"))
			{
				var row = new FactRow();
				foreach (Dimension dimension in cube.Dimensions)
					foreach (Hierarchy hierarchy in dimension.Hierarchies)
					{
						if (dimension.DimensionType == DimensionTypeEnum.Measure)
							continue;
						string key = Attr(r, hierarchy.Name);
						CubeMember leaf = hierarchy.Members.Find(m => m.Name == key && m.Children.Count == 0);
						if (leaf == null)
							throw new FormatException("Fact row names no leaf member '" + key + "' of " + hierarchy.UniqueName + ".");
						row.Members[hierarchy] = leaf;
					}
				foreach (Measure measure in cube.Measures)
					if (r.HasAttribute(measure.Name))
						row.Values[measure] = double.Parse(Attr(r, measure.Name), CultureInfo.InvariantCulture);
				cube.Facts.Add(row);
			}
			return cube;
		}

		private static Hierarchy LoadHierarchy(XmlElement node, Dimension dimension)
		{
			var hierarchy = new Hierarchy { Name = Attr(node, "name"), Caption = Attr(node, "caption"), Description = Attr(node, "description"), ParentDimension = dimension };
			hierarchy.UniqueName = dimension.UniqueName + "." + Bracket(hierarchy.Name);
			// Every hierarchy gets an (All) level here, while in Analysis Services a hierarchy
			// that is not aggregatable has none.
			var all = new Level { Name = "(All)", UniqueName = hierarchy.UniqueName + ".[(All)]", LevelNumber = 0, ParentHierarchy = hierarchy };
			hierarchy.Levels.Items.Add(all);
			foreach (XmlElement l in node.SelectNodes("Level"))
				hierarchy.Levels.Items.Add(new Level { Name = Attr(l, "name"), UniqueName = hierarchy.UniqueName + "." + Bracket(Attr(l, "name")), LevelNumber = hierarchy.Levels.Count, ParentHierarchy = hierarchy });
			var allMember = new CubeMember { Hierarchy = hierarchy, Level = all, Name = "All", UniqueName = hierarchy.UniqueName + ".[All]", Caption = "All" };
			hierarchy.Members.Add(allMember);
			LoadMembers(node, allMember, 1);
			return hierarchy;
		}

		private static void LoadMembers(XmlElement node, CubeMember parent, int depth)
		{
			Hierarchy hierarchy = parent.Hierarchy;
			foreach (XmlElement m in node.SelectNodes("Member"))
			{
				if (depth >= hierarchy.Levels.Count)
					throw new FormatException("Members of " + hierarchy.UniqueName + " are nested deeper than its levels.");
				var member = new CubeMember
				{
					Hierarchy = hierarchy, Level = hierarchy.Levels[depth], Parent = parent, Name = Attr(m, "name"),
					UniqueName = hierarchy.UniqueName + ".&" + Bracket(Attr(m, "name")),
					Caption = m.HasAttribute("caption") ? Attr(m, "caption") : Attr(m, "name")
				};
				parent.Children.Add(member);
				hierarchy.Members.Add(member);
				LoadMembers(m, member, depth + 1);
			}
		}
	}
}

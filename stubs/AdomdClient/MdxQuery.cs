// Stand-in for the Analysis Services query processor: parses the MDX the viewer writes and answers it from the
// cube file's fact rows. A cell is the sum of the fact rows under its members and the WHERE slicer; a slicer set of
// several members of one hierarchy sums over them, and a slicer set of no tuple leaves every cell empty.
// What it does not understand is refused with AdomdErrorResponseException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.AnalysisServices.AdomdClient
{
	/// <summary>The answer to one query: the axes' tuples and the cells, Axis0 varying fastest.</summary>
	internal class MdxResult
	{
		public class Axis
		{
			public string Name;
			public List<CubeMember[]> Tuples = new List<CubeMember[]>();
			public List<string> Properties = new List<string>();
			public bool NonEmpty;
		}

		public CubeDef Cube;
		public bool Drillthrough;
		public List<Axis> Axes = new List<Axis>();
		public object[] Values;
		public string[] Formatted;
		public List<FactRow> DrillthroughRows;
	}

	internal class MdxQuery
	{
		private class Token
		{
			public char Kind; // '[' name, '&' key, 'w' word, 's' string, 'n' number, else the symbol itself
			public string Text;
		}

		private class Ctx
		{
			public CubeDef Cube;
			public CubeMember[] Current = new CubeMember[0];
		}

		private delegate object Expr(Ctx ctx);

		private readonly List<Token> _tokens = new List<Token>();
		private int _pos;
		private readonly Dictionary<string, Expr> _named = new Dictionary<string, Expr>(StringComparer.OrdinalIgnoreCase);

		private MdxQuery(string text, IDictionary<string, object> parameters)
		{
			Tokenize(text, parameters);
		}

		public static MdxResult Execute(string text, CubeCollection cubes, IDictionary<string, object> parameters)
		{
			return new MdxQuery(text, parameters).Run(cubes);
		}

		private static AdomdErrorResponseException Error(string what)
		{
			return new AdomdErrorResponseException("The query could not be processed: " + what);
		}

		#region Tokens

		private void Tokenize(string s, IDictionary<string, object> parameters)
		{
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '[' || (c == '&' && i + 1 < s.Length && s[i + 1] == '['))
				{
					int start = c == '&' ? i + 2 : i + 1;
					var name = new StringBuilder();
					int j = start;
					for (; j < s.Length; j++)
					{
						if (s[j] == ']' && j + 1 < s.Length && s[j + 1] == ']') { name.Append(']'); j++; }
						else if (s[j] == ']') break;
						else name.Append(s[j]);
					}
					if (j >= s.Length) throw Error("an unclosed '['");
					_tokens.Add(new Token { Kind = c, Text = name.ToString() });
					i = j + 1;
				}
				else if (c == '\'')
				{
					var str = new StringBuilder();
					int j = i + 1;
					for (; j < s.Length; j++)
					{
						if (s[j] == '\'' && j + 1 < s.Length && s[j + 1] == '\'') { str.Append('\''); j++; }
						else if (s[j] == '\'') break;
						else str.Append(s[j]);
					}
					if (j >= s.Length) throw Error("an unclosed string");
					_tokens.Add(new Token { Kind = 's', Text = str.ToString() });
					i = j + 1;
				}
				else if (char.IsDigit(c))
				{
					int j = i;
					while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
					_tokens.Add(new Token { Kind = 'n', Text = s.Substring(i, j - i) });
					i = j;
				}
				else if (char.IsLetter(c) || c == '_' || c == '@')
				{
					int j = i + 1;
					while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
					string word = s.Substring(i + 1, j - i - 1);
					if (c == '@')
					{
						object value;
						if (parameters == null || !parameters.TryGetValue(word, out value))
							throw Error("no value for the parameter @" + word);
						_tokens.Add(new Token { Kind = 's', Text = Convert.ToString(value, CultureInfo.InvariantCulture) });
					}
					else
						_tokens.Add(new Token { Kind = 'w', Text = s.Substring(i, j - i) });
					i = j;
				}
				else if ((c == '>' || c == '<') && i + 1 < s.Length && (s[i + 1] == '=' || s[i + 1] == '>'))
				{
					_tokens.Add(new Token { Kind = c, Text = s.Substring(i, 2) });
					i += 2;
				}
				else if ("{}(),.-=<>".IndexOf(c) >= 0)
				{
					_tokens.Add(new Token { Kind = c, Text = c.ToString() });
					i++;
				}
				else
					throw Error("the character '" + c + "'");
			}
		}

		private Token Peek(int ahead = 0)
		{
			return _pos + ahead < _tokens.Count ? _tokens[_pos + ahead] : new Token { Kind = '\0', Text = "the end of the query" };
		}

		private bool IsWord(string word, int ahead = 0)
		{
			Token t = Peek(ahead);
			return t.Kind == 'w' && string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase);
		}

		private bool Accept(char kind)
		{
			if (Peek().Kind != kind) return false;
			_pos++;
			return true;
		}

		private bool AcceptWord(string word)
		{
			if (!IsWord(word)) return false;
			_pos++;
			return true;
		}

		private void Expect(char kind)
		{
			if (!Accept(kind)) throw Error("'" + kind + "' expected at '" + Peek().Text + "'");
		}

		private void ExpectWord(string word)
		{
			if (!AcceptWord(word)) throw Error(word + " expected at '" + Peek().Text + "'");
		}

		#endregion

		#region Statement

		private MdxResult Run(CubeCollection cubes)
		{
			// Only WITH or SELECT may follow DRILLTHROUGH here; the MAXROWS and RETURN clauses
			// that Analysis Services accepts are refused.
			var result = new MdxResult { Drillthrough = AcceptWord("DRILLTHROUGH") };
			if (AcceptWord("WITH"))
			{
				while (!IsWord("SELECT"))
				{
					bool isMember = AcceptWord("MEMBER");
					if (!isMember) ExpectWord("SET");
					string name = PathText();
					ExpectWord("AS");
					Expr body = ParseExpr();
					// A calculated member's value is its expression evaluated in the context where
					// the member is named, whatever the cell, so every cell gets the same value;
					// Analysis Services evaluates it anew in each cell.
					_named[name] = isMember ? (Expr)(ctx => new CubeMember
					{
						Name = name, UniqueName = name, Caption = name.Trim('[', ']'),
						Formula = sum => body(ctx)
					}) : body;
				}
			}
			ExpectWord("SELECT");
			var axes = new SortedDictionary<int, KeyValuePair<MdxResult.Axis, Expr>>();
			do
			{
				var axis = new MdxResult.Axis();
				if (AcceptWord("NON")) { ExpectWord("EMPTY"); axis.NonEmpty = true; }
				Expr set = ParseExpr();
				if (AcceptWord("DIMENSION"))
				{
					ExpectWord("PROPERTIES");
					do
					{
						Token p = Peek();
						if (p.Kind != 'w') throw Error("a property name expected at '" + p.Text + "'");
						_pos++;
						axis.Properties.Add(p.Text.ToUpperInvariant());
					} while (Accept(','));
				}
				ExpectWord("ON");
				int index;
				// Axes are named COLUMNS, ROWS, PAGES or a plain number; Analysis Services also
				// takes CHAPTERS, SECTIONS and AXIS(n), which are refused here.
				if (AcceptWord("COLUMNS")) index = 0;
				else if (AcceptWord("ROWS")) index = 1;
				else if (AcceptWord("PAGES")) index = 2;
				else if (Peek().Kind == 'n') index = int.Parse(_tokens[_pos++].Text, CultureInfo.InvariantCulture);
				else throw Error("an axis name expected at '" + Peek().Text + "'");
				if (axes.ContainsKey(index)) throw Error("axis " + index + " given twice");
				axis.Name = "Axis" + index;
				axes[index] = new KeyValuePair<MdxResult.Axis, Expr>(axis, set);
			} while (Accept(','));
			if (axes.Keys.Last() != axes.Count - 1) throw Error("axes that do not run from 0");

			ExpectWord("FROM");
			// The cube must be a single name; a subselect in FROM, which Analysis Services allows,
			// is refused.
			string cubeName = Peek().Kind == '[' || Peek().Kind == 'w' ? _tokens[_pos++].Text : null;
			result.Cube = cubeName == null ? null : cubes.Find(cubeName);
			if (result.Cube == null) throw Error("no cube named '" + (cubeName ?? Peek().Text) + "'");
			Expr where = AcceptWord("WHERE") ? ParseExpr() : null;
			if (Peek().Kind != '\0') throw Error("'" + Peek().Text + "' after the end of the query");

			var context = new Ctx { Cube = result.Cube };
			foreach (var axis in axes.Values)
			{
				axis.Key.Tuples = ToSet(axis.Value(context));
				foreach (string property in axis.Key.Properties)
					foreach (CubeMember[] tuple in axis.Key.Tuples)
						foreach (CubeMember member in tuple)
							Property(member, property);
				result.Axes.Add(axis.Key);
			}
			var slicer = where == null ? null : ToSet(where(context));
			Evaluate(result, slicer);
			return result;
		}

		private string PathText()
		{
			var text = new StringBuilder();
			do
			{
				Token t = Peek();
				if (t.Kind != '[' && t.Kind != '&') throw Error("a name expected at '" + t.Text + "'");
				_pos++;
				if (text.Length > 0) text.Append('.');
				text.Append(t.Kind == '&' ? "&[" : "[").Append(t.Text.Replace("]", "]]")).Append(']');
			} while (Peek().Kind == '.' && (Peek(1).Kind == '[' || Peek(1).Kind == '&') && Accept('.'));
			return text.ToString();
		}

		#endregion

		#region Expressions

		private Expr ParseExpr()
		{
			Expr left = ParseCompare();
			while (AcceptWord("AND"))
			{
				Expr l = left, r = ParseCompare();
				// AND crossjoins its two sides as sets, so {[A]} AND {[B]} gives the tuple ([A],
				// [B]); in Analysis Services AND is a logical operator, and sets are crossjoined
				// with * or CrossJoin.
				left = ctx => CrossJoin(new[] { ToSet(l(ctx)), ToSet(r(ctx)) });
			}
			return left;
		}

		private Expr ParseCompare()
		{
			Expr left = ParseUnary();
			string op = Peek().Kind == '>' || Peek().Kind == '<' || Peek().Kind == '=' ? Peek().Text : null;
			if (op == null) return left;
			_pos++;
			Expr right = ParseUnary();
			return ctx =>
			{
				int c = Convert.ToDouble(left(ctx), CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right(ctx), CultureInfo.InvariantCulture));
				switch (op)
				{
					case ">": return c > 0;
					case "<": return c < 0;
					case "=": return c == 0;
					case ">=": return c >= 0;
					case "<=": return c <= 0;
					default: return c != 0;
				}
			};
		}

		private Expr ParseUnary()
		{
			if (Accept('-'))
			{
				Expr operand = ParseUnary();
				return ctx => Complement(ToSet(operand(ctx)));
			}
			return ParsePostfix(ParsePrimary());
		}

		private Expr ParsePrimary()
		{
			Token t = Peek();
			if (Accept('{'))
			{
				var items = new List<Expr>();
				if (!Accept('}'))
				{
					do items.Add(ParseExpr()); while (Accept(','));
					Expect('}');
				}
				return ctx => items.SelectMany(item => ToSet(item(ctx))).ToList();
			}
			if (Accept('('))
			{
				var items = new List<Expr>();
				do items.Add(ParseExpr()); while (Accept(','));
				Expect(')');
				if (items.Count == 1) return items[0];
				return ctx => CrossJoin(items.Select(item => ToSet(item(ctx))));
			}
			if (t.Kind == '[' || t.Kind == '&')
			{
				string path = PathText();
				return ctx => Resolve(ctx, path);
			}
			if (t.Kind == 's') { _pos++; return ctx => t.Text; }
			if (t.Kind == 'n') { _pos++; double n = double.Parse(t.Text, CultureInfo.InvariantCulture); return ctx => n; }
			if (t.Kind == 'w' && Peek(1).Kind == '(')
			{
				_pos += 2;
				var args = new List<Expr>();
				if (!Accept(')'))
				{
					do args.Add(ParseExpr()); while (Accept(','));
					Expect(')');
				}
				return Function(t.Text.ToUpperInvariant(), args);
			}
			throw Error("'" + t.Text + "'");
		}

		private Expr ParsePostfix(Expr target)
		{
			while (Peek().Kind == '.' && Peek(1).Kind == 'w')
			{
				_pos++;
				string name = _tokens[_pos++].Text.ToUpperInvariant();
				Expr inner = target;
				switch (name)
				{
					case "CHILDREN":
						target = ctx => ToMember(inner(ctx)).Children.Select(m => new[] { m }).ToList();
						break;
					case "ALLMEMBERS":
					case "MEMBERS":
						target = ctx =>
						{
							object o = inner(ctx);
							var level = o as Level;
							Hierarchy h = level != null ? level.ParentHierarchy : o as Hierarchy;
							if (h == null) throw Error("." + name + " of something that is not a hierarchy or level");
							return h.Members.Where(m => level == null || m.Level == level).Select(m => new[] { m }).ToList();
						};
						break;
					case "FIRSTCHILD":
						target = ctx => ToMember(inner(ctx)).Children.FirstOrDefault();
						break;
					case "LEVEL":
						target = ctx => ToMember(inner(ctx)).Level;
						break;
					case "UNIQUENAME":
						target = ctx =>
						{
							object o = inner(ctx);
							var level = o as Level;
							return level != null ? level.UniqueName : ToMember(o).UniqueName;
						};
						break;
					case "CURRENTMEMBER":
						target = ctx =>
						{
							Hierarchy h = ToMember(inner(ctx)).Hierarchy;
							return ctx.Current.FirstOrDefault(m => m.Hierarchy == h) ?? h.Members[0];
						};
						break;
					case "PROPERTIES":
						Expect('(');
						Expr property = ParseExpr();
						Expect(')');
						target = ctx => Property(ToMember(inner(ctx)), Convert.ToString(property(ctx)).ToUpperInvariant());
						break;
					default:
						throw Error("the function ." + name);
				}
			}
			return target;
		}

		private Expr Function(string name, List<Expr> args)
		{
			switch (name)
			{
				case "CROSSJOIN":
					return ctx => CrossJoin(args.Select(a => ToSet(a(ctx))));
				case "ADDCALCULATEDMEMBERS":
					// The set is returned unchanged, so no calculated members are added as
					// Analysis Services would add them.
					return ctx => ToSet(args[0](ctx));
				case "FILTER":
					return ctx =>
					{
						var kept = new List<CubeMember[]>();
						foreach (CubeMember[] tuple in ToSet(args[0](ctx)))
						{
							var inner = new Ctx { Cube = ctx.Cube, Current = tuple };
							if (Convert.ToBoolean(args[1](inner)))
								kept.Add(tuple);
						}
						return kept;
					};
				case "INSTR":
					return ctx => (double)(Convert.ToString(args[0](ctx)).IndexOf(Convert.ToString(args[1](ctx)), StringComparison.Ordinal) + 1);
				case "KPIVALUE":
				case "KPIGOAL":
				case "KPISTATUS":
				case "KPITREND":
					// Goal and trend are fixed numbers from the cube file, and status follows the
					// rule below; an Analysis Services KPI's goal, status and trend are MDX
					// expressions defined with it.
					return ctx =>
					{
						string kpiName = Convert.ToString(args[0](ctx));
						Kpi kpi = ctx.Cube.Kpis.Find(kpiName);
						if (kpi == null) throw Error("no KPI named '" + kpiName + "'");
						Measure measure = ctx.Cube.Measures.Items.Find(m => m.UniqueName == kpi.ValueMeasure);
						Func<Func<Measure, double?>, object> formula;
						switch (name)
						{
							case "KPIVALUE": formula = sum => sum(measure); break;
							case "KPIGOAL": formula = sum => kpi.Goal; break;
							case "KPITREND": formula = sum => kpi.Trend; break;
							default:
								// Status runs from -1 (far under the goal) to 1 (at or past twice the goal).
								formula = sum => Math.Max(-1.0, Math.Min(1.0, ((sum(measure) ?? 0) - kpi.Goal) / kpi.Goal));
								break;
						}
						return new CubeMember { Name = name, UniqueName = name + "(" + kpi.Name + ")", Caption = kpi.Caption, Measure = name == "KPIVALUE" || name == "KPIGOAL" ? measure : null, Formula = formula };
					};
				default:
					throw Error("the function " + name);
			}
		}

		private object Resolve(Ctx ctx, string path)
		{
			Expr named;
			if (_named.TryGetValue(path, out named))
				return named(ctx);
			foreach (Dimension d in ctx.Cube.Dimensions)
			{
				if (Same(d.UniqueName, path)) return d.Hierarchies[0];
				foreach (Hierarchy h in d.Hierarchies)
				{
					if (Same(h.UniqueName, path)) return h;
					foreach (Level l in h.Levels)
						if (Same(l.UniqueName, path)) return l;
					foreach (CubeMember m in h.Members)
						if (Same(m.UniqueName, path)) return m;
				}
			}
			throw Error("the name " + path);
		}

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Sets

		private static CubeMember ToMember(object o)
		{
			var member = o as CubeMember;
			if (member != null) return member;
			var hierarchy = o as Hierarchy;
			if (hierarchy != null) return hierarchy.Members[0];
			var set = o as List<CubeMember[]>;
			if (set != null && set.Count == 1 && set[0].Length == 1) return set[0][0];
			throw Error("a member expected, not " + (o == null ? "nothing" : o.GetType().Name));
		}

		private static List<CubeMember[]> ToSet(object o)
		{
			var set = o as List<CubeMember[]>;
			if (set != null) return set;
			var level = o as Level;
			if (level != null) return level.ParentHierarchy.Members.Where(m => m.Level == level).Select(m => new[] { m }).ToList();
			return new List<CubeMember[]> { new[] { ToMember(o) } };
		}

		private static List<CubeMember[]> CrossJoin(IEnumerable<List<CubeMember[]>> sets)
		{
			IEnumerable<CubeMember[]> result = new[] { new CubeMember[0] };
			foreach (List<CubeMember[]> set in sets)
			{
				List<CubeMember[]> right = set;
				result = result.SelectMany(l => right.Select(r => l.Concat(r).ToArray())).ToList();
			}
			return result.ToList();
		}

		/// <summary>The members of the set's levels that the set does not hold.</summary>
		private static List<CubeMember[]> Complement(List<CubeMember[]> set)
		{
			var members = set.Select(t => t[0]).ToList();
			if (members.Count == 0) return set;
			return members[0].Hierarchy.Members
				.Where(m => members.Any(s => s.Level == m.Level) && !members.Contains(m))
				.Select(m => new[] { m }).ToList();
		}

		#endregion

		#region Cells

		internal static string Property(CubeMember m, string name)
		{
			Hierarchy h = m.Hierarchy;
			switch (name)
			{
				case "MEMBER_TYPE": return m.MemberType.ToString(CultureInfo.InvariantCulture);
				case "MEMBER_NAME": return m.Name;
				case "MEMBER_CAPTION": return m.Caption;
				case "MEMBER_UNIQUE_NAME": return m.UniqueName;
				case "DIMENSION_UNIQUE_NAME": return h == null ? "" : h.ParentDimension.UniqueName;
				case "HIERARCHY_UNIQUE_NAME": return h == null ? "" : h.UniqueName;
				case "LEVEL_NUMBER": return m.Level == null ? "0" : m.Level.LevelNumber.ToString(CultureInfo.InvariantCulture);
				case "LEVEL_UNIQUE_NAME": return m.Level == null ? "" : m.Level.UniqueName;
				case "CHILDREN_CARDINALITY": return m.Children.Count.ToString(CultureInfo.InvariantCulture);
				case "PARENT_UNIQUE_NAME": return m.Parent == null ? "" : m.Parent.UniqueName;
				// Other intrinsic member properties that Analysis Services knows, such as
				// PARENT_LEVEL or PARENT_COUNT, are refused.
				default: throw Error("the member property " + name);
			}
		}

		private static List<FactRow> Rows(CubeDef cube, IEnumerable<CubeMember> members, List<CubeMember> slicer)
		{
			var coordinate = members.Where(m => m.Hierarchy != null && m.Measure == null && m.Formula == null).ToList();
			var sliced = slicer.Where(m => m.Hierarchy != null && m.Measure == null && m.Formula == null).GroupBy(m => m.Hierarchy).ToList();
			return cube.Facts.Where(row =>
				coordinate.All(m => m.IsSelfOrAncestorOf(row.Members[m.Hierarchy])) &&
				sliced.All(g => g.Any(m => m.IsSelfOrAncestorOf(row.Members[g.Key])))).ToList();
		}

		private static void Evaluate(MdxResult result, List<CubeMember[]> where)
		{
			CubeDef cube = result.Cube;
			List<CubeMember> slicer = where == null ? new List<CubeMember>() : where.SelectMany(t => t).ToList();
			bool noSlice = where != null && where.Count == 0;
			int[] sizes = result.Axes.Select(a => a.Tuples.Count).ToArray();
			int count = sizes.Aggregate(1, (a, b) => a * b);
			var values = new object[count];
			var formats = new string[count];
			for (int ordinal = 0; ordinal < count; ordinal++)
			{
				var members = new List<CubeMember>();
				for (int a = 0, rest = ordinal; a < sizes.Length; rest /= sizes[a], a++)
					members.AddRange(result.Axes[a].Tuples[rest % sizes[a]]);
				List<FactRow> rows = noSlice ? new List<FactRow>() : Rows(cube, members, slicer);
				members.AddRange(slicer);
				if (result.Drillthrough)
				{
					result.DrillthroughRows = rows;
					return;
				}
				if (noSlice)
				{
					formats[ordinal] = "";
					continue;
				}
				Func<Measure, double?> sum = measure =>
				{
					var present = rows.Where(r => r.Values.ContainsKey(measure)).ToList();
					return present.Count == 0 ? (double?)null : present.Sum(r => r.Values[measure]);
				};
				CubeMember formula = members.FirstOrDefault(m => m.Formula != null);
				Measure cellMeasure = members.Where(m => m.Measure != null).Select(m => m.Measure).FirstOrDefault() ?? cube.Measures[0];
				object value = formula != null ? formula.Formula(sum) : sum(cellMeasure);
				values[ordinal] = value;
				if (value is double && formula != null && formula.Measure == null)
					formats[ordinal] = ((double)value).ToString(CultureInfo.InvariantCulture);
				else if (value is double)
					formats[ordinal] = ((double)value).ToString(string.IsNullOrEmpty(cellMeasure.DefaultFormatString) ? "G" : cellMeasure.DefaultFormatString, CultureInfo.InvariantCulture);
				else
					formats[ordinal] = value == null ? "" : value.ToString();
			}
			if (result.Drillthrough)
			{
				result.DrillthroughRows = new List<FactRow>();
				return;
			}

			// NON EMPTY drops the positions whose cells are all empty, judged against the other axes' full sets.
			var keep = new List<int>[sizes.Length];
			for (int a = 0; a < sizes.Length; a++)
			{
				keep[a] = Enumerable.Range(0, sizes[a]).ToList();
				if (!result.Axes[a].NonEmpty) continue;
				int stride = 1;
				for (int b = 0; b < a; b++) stride *= sizes[b];
				keep[a] = keep[a].Where(p => Enumerable.Range(0, count).Any(o => (o / stride) % sizes[a] == p && values[o] != null)).ToList();
			}
			int kept = keep.Aggregate(1, (n, k) => n * k.Count);
			result.Values = new object[kept];
			result.Formatted = new string[kept];
			for (int ordinal = 0; ordinal < kept; ordinal++)
			{
				int original = 0, stride = 1;
				for (int a = 0, rest = ordinal; a < sizes.Length; rest /= keep[a].Count, a++)
				{
					original += keep[a][rest % keep[a].Count] * stride;
					stride *= sizes[a];
				}
				result.Values[ordinal] = values[original];
				result.Formatted[ordinal] = formats[original];
			}
			for (int a = 0; a < sizes.Length; a++)
			{
				List<CubeMember[]> tuples = result.Axes[a].Tuples;
				result.Axes[a].Tuples = keep[a].Select(p => tuples[p]).ToList();
			}
		}

		#endregion
	}
}

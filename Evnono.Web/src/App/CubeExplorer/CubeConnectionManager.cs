/*
 * Reads metadata and KPI values from an Analysis Services cube over ADOMD.NET and turns them into
 * JavaScript object-literal text for a browser client. The BIViewer context supplies the
 * connection string, raises the pre-query event and formats errors. Every query method opens its
 * own connection through OpenConnection and closes it with Close(false). That keeps the server
 * session open, so the session ID recorded on the first open is reused by later connections. The
 * *ToJson helpers build nested text with unquoted keys, and GetCubeJson and GetCubeKpisJson wrap
 * that text in single-quoted script literals.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Data.OleDb;
using Microsoft.AnalysisServices.AdomdClient;
using Evnono.Web;

namespace App.CubeExplorer
{
    /// <summary>
    /// Owns no connection between calls: the only state it holds is the context reference and the
    /// remembered server session ID.
    /// </summary>
    internal class CubeConnectionManager : IDisposable
    {
        /// <summary>
        /// Source of the connection string, the pre-query event and exception formatting.
        /// </summary>
        private BIViewer _context;

        public CubeConnectionManager(BIViewer context)
        {
            _context = context;
        }

        /// <summary>
        /// Empty means no server session has been captured yet, so the next connection starts a new
        /// one.
        /// </summary>
        private string _sessionid = String.Empty;

        public string SessionID
        {
            private set
            {
                _sessionid = value;
            }

            get
            {
                return _sessionid;
            }
        }

        /// <summary>
        /// Forgets the captured session so that the next CreateConnection starts a fresh server
        /// session and records its ID.
        /// </summary>
        public void ResetSession()
        {
            _sessionid = String.Empty;
        }

        public AdomdConnection OpenConnection()
        {
            return CreateConnection(true);
        }

        /// <summary>
        /// When open_connection is false the connection is configured but not opened, and the
        /// caller must call Open itself.
        /// </summary>
        public AdomdConnection CreateConnection(bool open_connection)
        {
            AdomdConnection conn = new AdomdConnection();

            try
            {
                // try to connect to the previous session
                if (SessionID != String.Empty)
                {
                    conn.SessionID = SessionID;
                }

                conn.ConnectionString = _context.ConnectionString;
                // Keeps hidden cubes, dimensions and other metadata out of the collections that
                // the listing methods walk.
                conn.ShowHiddenObjects = false;

                if (open_connection)
                    conn.Open();
                
                // Only the first connection records its session ID, and later ones reuse it;
                // ResetSession is the only way to clear it.
                if (SessionID == String.Empty)
                {
                    SessionID = conn.SessionID;
                }
            }
            catch (Microsoft.AnalysisServices.AdomdClient.AdomdConnectionException)
            {
                throw;
            }
            catch (Microsoft.AnalysisServices.AdomdClient.AdomdErrorResponseException)
            {
                throw;
            }
            catch (Microsoft.AnalysisServices.AdomdClient.AdomdUnknownResponseException)
            {
                throw;
            }
            catch (Microsoft.AnalysisServices.AdomdClient.AdomdCacheExpiredException)
            {
                throw;
            }
            catch (Microsoft.AnalysisServices.AdomdClient.AdomdException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            
            return conn;
        }

        /// <summary>
        /// Maps cube name to caption for every visible cube. Hashtable.Add throws ArgumentException
        /// if the same name occurs twice.
        /// </summary>
        public Hashtable GetCubeNames()
        {
            Hashtable hash = new Hashtable();

            try
            {
                using (AdomdConnection cn = OpenConnection())
                {
                    foreach (CubeDef cube in cn.Cubes)
                    {
                        // Cubes whose names begin with "$" are left out; GetFirstCubeName applies
                        // the same test.
                        if (!cube.Name.StartsWith("$"))
                        {
                            hash.Add(cube.Name, cube.Caption);
                        }
                    }
                    // Passing false closes the client connection but leaves the server session
                    // alive, so the stored SessionID can be reused.
                    cn.Close(false);
                }
            }
            catch
            {
                throw;
            }

            return hash;
        }

        /// <summary>
        /// Returns an empty string when the server has no cube whose name lacks the "$" prefix.
        /// </summary>
        public string GetFirstCubeName()
        {
            string cubename = string.Empty;
            
            try
            {
                using (AdomdConnection cn = OpenConnection())
                {
                    foreach (CubeDef cube in cn.Cubes)
                    {
                        if (!cube.Name.StartsWith("$"))
                        {
                            cubename = cube.Name;
                            break;
                        }
                    }
                    cn.Close(false);
                }
            }
            catch
            {
                throw;
            }

            return cubename;
        }
        

        /// <summary>
        /// An unknown cube name gives an empty table rather than an error, because Find returns
        /// null and the loop is skipped.
        /// </summary>
        public Hashtable GetKpiNames(string cube_name)
        {
            Hashtable hash = new Hashtable();

            try
            {
                using (AdomdConnection cn = OpenConnection())
                {

                    CubeDef cube = cn.Cubes.Find(cube_name);
                    if (cube != null)
                    {
                        foreach (Kpi kpi in cube.Kpis)
                        {
                            hash.Add(kpi.Name, kpi.Caption);
                        }
                    }
                    cn.Close(false);
                }
            }
            catch
            {
                throw;
            }

            return hash;
        }

        /// <summary>
        /// Returns a single-quoted script literal holding the {kpis:[...]} text; if the cube is not
        /// found the result is just two apostrophes.
        /// </summary>
        public string GetCubeKpisJson(BIViewer viewer, string cube_name, MDXFilterCollection filters)
        {
            string mdxdata = String.Empty;
            
            try
            {
                string kpisArray = String.Empty;
                // Cubes.Find matches the bare name, so a bracketed name such as "[Sales]" is
                // reduced to "Sales" first.
                cube_name = cube_name.Replace("[", String.Empty);
                cube_name = cube_name.Replace("]", String.Empty);

                using (AdomdConnection cn = OpenConnection())
                {
                    CubeDef cube = cn.Cubes.Find(cube_name);
                    if (cube != null)
                    {
                        // Each KPI costs one more server query, because KpisToJson calls
                        // GetKpiValues and that opens its own connection.
                        kpisArray = KpisToJson(viewer, cube.Kpis, filters);
                    }
                    cn.Close(false);
                }
                // ScriptString runs after the object text is built, so the double-quote escapes
                // added by KpisToJson survive inside the single-quoted literal.
                mdxdata = "'" + ScriptString(kpisArray) + "'";
            }
            catch
            {
                throw;
            }
            return mdxdata;
        }

        /// <summary>
        /// Produces two comma-separated single-quoted literals, measures first and then dimensions,
        /// suitable for dropping into a script argument list.
        /// </summary>
        public string GetCubeJson(string cube_name)
        {
            string mdxdata = String.Empty;

            try
            {
                string measures = String.Empty;
                string dimensions = String.Empty;

                using (AdomdConnection cn = OpenConnection())
                {
                    // With no name given it falls back to index 0 of the cube collection, which
                    // here is not filtered for the "$" prefix as it is in GetFirstCubeName.
                    if ((cube_name == null || cube_name.Length == 0) && cn.Cubes.Count > 0)
                    {
                        cube_name = cn.Cubes[0].Name;
                    }
                    else
                    {
                        cube_name = cube_name.Replace("[", String.Empty);
                        cube_name = cube_name.Replace("]", String.Empty);
                    }

                    // A name that does not match leaves both parts empty, giving "'', ''".
                    CubeDef cube = cn.Cubes.Find(cube_name);
                    if (cube != null)
                    {
                        measures = MeasuresToJson(cube.Measures);
                        dimensions = DimensionsToJson(cube.Dimensions);
                    }
                    cn.Close(false);
                }
                mdxdata = String.Format(CultureInfo.InvariantCulture, "'{0}', '{1}'", ScriptString(measures), ScriptString(dimensions));
            }
            catch
            {
                throw;
            }

            return mdxdata;
        }

        /// <summary>
        /// Never throws: any failure is turned into text by the context and stored in KpiError, and
        /// any fields set before the failure keep their values.
        /// </summary>
        public KpiCalculator GetKpiValues(Kpi k, MDXFilterCollection filters)
        {
            KpiCalculator kpiInfo = new KpiCalculator();

            try
            {
                using (AdomdConnection cn = OpenConnection())
                {
                    // The four KPI functions on the column axis produce four cells in a fixed
                    // order: value 0, goal 1, status 2, trend 3.
                    string mdx = "SELECT { KPIValue(@KPIName), KPIGoal(@KPIName), KPIStatus(@KPIName), KPITrend(@KPIName) } ON COLUMNS FROM [" + k.ParentCube.Name + "]";

                    // add filters in where clause
                    if (filters != null && filters.Count > 0)
                    {
                        // Each filter's text is appended as-is to the WHERE clause, while the KPI
                        // name alone is passed as a command parameter.
                        mdx += " WHERE " + filters.ToString();
                    }

                    using (AdomdCommand cmd = new AdomdCommand(mdx, cn))
                    {
                        cmd.Parameters.Add(new AdomdParameter("KPIName", k.Name));

                        CellSet cs = cmd.ExecuteCellSet();

                        double kpiValue;
                        // TryParse leaves 0 when the cell text is not a number, so a missing value
                        // or goal shows as 0 while the formatted text keeps the server's
                        // formatting.
                        double.TryParse(cs.Cells[0].Value.ToString(), out kpiValue);
                        kpiInfo.KpiValue = kpiValue;
                        kpiInfo.KpiValueFormatted = cs.Cells[0].FormattedValue;

                        double kpiGoal;
                        double.TryParse(cs.Cells[1].Value.ToString(), out kpiGoal);
                        kpiInfo.KpiGoal = kpiGoal;
                        kpiInfo.KpiGoalFormatted = cs.Cells[1].FormattedValue;

                        // Unlike value and goal, status and trend use Parse, so non-numeric text
                        // throws and the KPI ends up with KpiError set. Both parse with the
                        // current thread culture.
                        kpiInfo.KpiStatus = double.Parse(cs.Cells[2].Value.ToString());
                        kpiInfo.KpiTrend = double.Parse(cs.Cells[3].Value.ToString());
                    }

                    cn.Close(false);
                }
            }
            catch (Exception exc)
            { 
                kpiInfo.KpiError = _context.BuildExceptionDetails(exc);
            }

            return kpiInfo;
        }
        
        /// <summary>
        /// Any XML load failure is wrapped in an ApplicationException that keeps the parser error
        /// as its inner exception.
        /// </summary>
        public XmlDocument ParseSettingsXml(string server_settings)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, references to external DTDs or entities in the settings text are
            // not fetched.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(server_settings);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Could not load settings xml.", exc);
            }

            return doc;
        }

        /// <summary>
        /// Returns {members:[{member:{UniqueName,LevelDepth,LevelName,Caption,ChildCount}},...]}
        /// for one level, or an empty string when a pre-query handler cancels.
        /// </summary>
        public string GetLevelMembersJson(string cube_name, string hierarchy_unique_name, string level_unique_name, int levels_count, string view_type)
        {
            StringBuilder sb = new StringBuilder();
            string mdx = String.Empty;

            // if level not specified use the hierarchy
            if (level_unique_name == String.Empty)
            {
                level_unique_name = hierarchy_unique_name;
            }

            try
            {
                using (AdomdConnection cn = OpenConnection())
                {
                    string level = String.Empty;
                    
                    // A single-level hierarchy lists the given level directly. Otherwise a
                    // calculated member asks the server for the unique name of the level holding
                    // the first child, and the children of that level are listed.
                    if (levels_count == 1)
                    {
                        level = level_unique_name;
                    }
                    else
                    {
                        mdx = "WITH MEMBER [LevelName] AS " + level_unique_name + ".FirstChild.Level.UniqueName SELECT [LevelName] ON 0 FROM " + QueryBuilder.QuoteName(cube_name);
                        using (AdomdCommand cmd = new AdomdCommand(mdx, cn))
                        {
                            using (AdomdDataReader reader = cmd.ExecuteReader())
                            {
                                // If the reader returns no row, level stays empty, and the filter
                                // lookup below runs with an empty level name.
                                if (reader.Read())
                                {
                                    level = reader[0].ToString();
                                }
                            }
                        }
                    }

                    // mdx for view members
                    mdx = "WITH SET [LevelMembers] AS ";
                    
                    // The pre-query event gives handlers the cube name, and they can cancel or
                    // supply filters that narrow the member list.
                    QueryBuilder query_details = new QueryBuilder(_context);
                    query_details.CubeName = cube_name;
                    BIViewerPreQueryEventArgs pre_query_args = new BIViewerPreQueryEventArgs(query_details);

                    _context.OnPreQuery(pre_query_args);

                    // quit if cancelled
                    if (pre_query_args.CancelQuery)
                    {
                        return String.Empty;
                    }

                    MDXFilterCollection preview_filters = null;
                    // For multi-level hierarchies the filter lookup uses the resolved child level,
                    // so only filters for that level apply.
                    if (levels_count != 1)
                    {
                        preview_filters = pre_query_args.Filters.FindByHierarchy(hierarchy_unique_name, level);
                    }
                    else
                    {
                        preview_filters = pre_query_args.Filters.FindByHierarchy(hierarchy_unique_name);
                    }
 
                    // Only the first matching filter is used: it wraps the base set, for example
                    // [H].[L].ALLMEMBERS or [H].[L].CHILDREN, in its own expression.
                    if (preview_filters.Count > 0)
                        mdx += preview_filters[0].BuildExpression(level_unique_name + (levels_count == 1 ? ".ALLMEMBERS" : ".CHILDREN"));
                    else
                        mdx += levels_count == 1 ? level_unique_name + ".ALLMEMBERS" : level_unique_name + ".CHILDREN";
                    
                    // Members go on axis 0 with an empty set on axis 1, so the cellset carries the
                    // member list with no cell values. The DIMENSION PROPERTIES clause requests
                    // the member properties read below.
                    mdx += " SELECT [LevelMembers] DIMENSION PROPERTIES MEMBER_NAME, MEMBER_TYPE, MEMBER_CAPTION, MEMBER_UNIQUE_NAME ON 0, {} ON 1 FROM " + QueryBuilder.QuoteName(cube_name);

                    sb.Append("{members:[");

                    using (AdomdCommand cmd = new AdomdCommand(mdx, cn))
                    {
                        CellSet cs = cmd.ExecuteCellSet();
                        if (cs.Axes.Count > 0 && cs.Axes[0].Positions.Count > 0)
                        {
                            PositionCollection positions = cs.Axes[0].Positions;
                            for (int i = 0; i < positions.Count; i++)
                            {
                                Position position = positions[i];
                                // Positions with no members are skipped, so the output can hold
                                // fewer entries than positions.
                                if (position.Members.Count == 0) // skip positions without members
                                    continue;
                                Member member = position.Members[0];

                                string caption = member.Caption;
                                // Line breaks are removed rather than escaped. Backslashes are
                                // doubled before quotes are escaped, so a"b becomes a\"b and the
                                // added backslash is not doubled again.
                                caption = caption.Replace("\n", String.Empty);
                                caption = caption.Replace("\r", String.Empty);
                                caption = caption.Replace(@"\", @"\\");
                                caption = caption.Replace("\"", @"\""");

                                string uname = member.UniqueName;
                                uname = uname.Replace(@"\", @"\\");
                                uname = uname.Replace("\"", @"\""");

                                string childcount = member.ChildCount.ToString(CultureInfo.InvariantCulture);
                                string leveldepth = member.LevelDepth.ToString(CultureInfo.InvariantCulture);
                                string levelname = member.LevelName.ToString(CultureInfo.InvariantCulture);

                                sb.Append("{member:{UniqueName:\"" + uname + "\",LevelDepth:\"" + leveldepth + "\",LevelName:\"" + levelname + "\",Caption:\"" + caption + "\",ChildCount:\"" + childcount + "\"}}");
                                // A comma follows every entry except the one at the last position
                                // index.
                                if ((i + 1) < positions.Count)
                                {
                                    sb.Append(",");
                                }
                            }
                        }
                        sb.Append("]}");
                    }
                    cn.Close(false);
                }
            }
            catch
            {
                throw;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Escapes a literal's backslashes and apostrophes for the single-quoted script string that carries it.
        /// </summary>
        internal static string ScriptString(string literal)
        {
            return literal.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        /// <summary>
        /// Each measure's unique name, caption and description are escaped for double-quoted
        /// values, with backslashes first.
        /// </summary>
        public string MeasuresToJson(MeasureCollection measures)
        {
            string json = String.Empty;
            
            json += "{measures:[";
            foreach (Measure m in measures)
            {
                string caption = m.Caption;
                caption = caption.Replace(@"\", @"\\");
                caption = caption.Replace("\"", @"\""");

                string uname = m.UniqueName;
                uname = uname.Replace(@"\", @"\\");
                uname = uname.Replace("\"", @"\""");

                string desc = m.Description;
                desc = desc.Replace(@"\", @"\\");
                desc = desc.Replace("\"", @"\""");

                json += "{measure:{UniqueName:\"" + uname + "\",Caption:\"" + caption + "\",Description:\"" + desc + "\"}},";
            }
            // Every entry ends with a comma, and this removes the last one; an empty collection
            // gives {measures:[]}.
            json = json.TrimEnd(",".ToCharArray());
            json += "]}";

            return json;
        }
        public string DimensionsToJson(DimensionCollection dimensions)
        {
            string json = String.Empty;

            json += "{dimensions:[";
            foreach (Dimension d in dimensions)
            {
                // filter measures
                if (d.DimensionType == DimensionTypeEnum.Measure)
                {
                    continue;
                }
                
                string caption = d.Caption;
                caption = caption.Replace(@"\", @"\\");
                caption = caption.Replace("\"", @"\""");

                string uname = d.UniqueName;
                uname = uname.Replace(@"\", @"\\");
                uname = uname.Replace("\"", @"\""");

                string desc = d.Description;
                desc = desc.Replace(@"\", @"\\");
                desc = desc.Replace("\"", @"\""");

                // The hierarchies fragment is nested as a property inside each dimension object.
                json += "{dimension:{UniqueName:\"" + uname + "\",Caption:\"" + caption + "\",Description:\"" + desc + "\"," + HierarchiesToJson(d.Hierarchies) + "}},";
            }
            json = json.TrimEnd(",".ToCharArray());
            json += "]}";

            return json;
        }
        /// <summary>
        /// Returns a bare hierarchies:[...] property fragment, not a standalone object, for
        /// embedding by DimensionsToJson.
        /// </summary>
        public string HierarchiesToJson(HierarchyCollection hierarchies)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("hierarchies:[");

            foreach (Hierarchy hierarchy in hierarchies)
            {
                string caption = hierarchy.Caption;
                caption = caption.Replace(@"\", @"\\");
                caption = caption.Replace("\"", @"\""");

                string uname = hierarchy.UniqueName;
                uname = uname.Replace(@"\", @"\\");
                uname = uname.Replace("\"", @"\""");

                string desc = hierarchy.Description;
                desc = desc.Replace(@"\", @"\\");
                desc = desc.Replace("\"", @"\""");

                string levelunique = "(Unknown)";
                // With two or more levels the level at index 1, the one after the first, is
                // reported. A single-level hierarchy reports its only level, and one with no
                // levels reports "(Unknown)".
                if (hierarchy.Levels.Count > 1)
                {
                    levelunique = hierarchy.Levels[1].UniqueName;
                }
                else if (hierarchy.Levels.Count == 1)
                {
                    levelunique = hierarchy.Levels[0].UniqueName;
                }

                // LevelCount lets the client tell single-level hierarchies apart, the case that
                // GetLevelMembersJson treats differently.
                string levelscount = hierarchy.Levels.Count.ToString(CultureInfo.InvariantCulture);

                sb.Append("{hierarchy:{UniqueName:\"" + uname + "\",Caption:\"" + caption + "\",Description:\"" + desc + "\",LevelUniqueName:\"" + levelunique + "\",LevelCount:\"" + levelscount + "\"}},");
            }
            // Drops the comma after the final entry before the array is closed.
            sb.Remove(sb.Length-1, 1);
            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Builds {kpis:[...]} with one entry per KPI. Each entry gets live value, goal, status and
        /// trend through a separate GetKpiValues query using the same filters.
        /// </summary>
        public string KpisToJson(BIViewer viewer, KpiCollection kpis, MDXFilterCollection filters)
        {
            string json = String.Empty;
            
            json += "{kpis:[";
            foreach (Kpi k in kpis)
            {
                string caption = k.Caption;
                caption = caption.Replace(@"\", @"\\");
                caption = caption.Replace("\"", @"\""");

                string name = k.Name;
                name = name.Replace(@"\", @"\\");
                name = name.Replace("\"", @"\""");

                string desc = k.Description;
                desc = desc.Replace(@"\", @"\\");
                desc = desc.Replace("\"", @"\""");

                // The status and trend graphic names are escaped before they are passed to the
                // image URL builders below.
                string scaption = k.StatusGraphic;
                scaption = scaption.Replace(@"\", @"\\");
                scaption = scaption.Replace("\"", @"\""");

                string tcaption = k.TrendGraphic;
                tcaption = tcaption.Replace(@"\", @"\\");
                tcaption = tcaption.Replace("\"", @"\""");

                // get status and trend values from server
                KpiCalculator kpiInfo = GetKpiValues(k, filters);
                
                string sImageUrl = kpiInfo.GetStatusImageUrl(viewer, scaption);
                string tImageUrl = kpiInfo.GetTrendImageUrl(viewer, tcaption);

                // Status and Trend are doubles joined to the string with current-culture
                // formatting, while Value and Goal use the server's formatted text.
                json += "{kpi:{Name:\"" + name + "\",Value:\"" + kpiInfo.KpiValueFormatted + "\",Goal:\"" + kpiInfo.KpiGoalFormatted + "\",Caption:\"" + caption + "\",Description:\"" + desc + "\",StatusImageUrl:\"" + sImageUrl + "\",TrendImageUrl:\"" + tImageUrl + "\",Status:\"" + kpiInfo.KpiStatus + "\",Trend:\"" + kpiInfo.KpiTrend + "\"}},";
            }
            json = json.TrimEnd(",".ToCharArray());
            json += "]}";

            return json;
        }

        /// <summary>
        /// There is nothing to release, since connections are opened and disposed inside each
        /// method.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

// Stand-in for ADOMD.NET's connection, command, parameter, reader, data adapter and exceptions. The connection
// string's Data Source is the path of a cube file (CubeFile.cs), relative paths from the application's folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.AnalysisServices.AdomdClient
{
	public class AdomdConnection : IDisposable
	{
		private CubeCollection _cubes;

		public AdomdConnection()
		{
			ConnectionString = string.Empty;
		}

		public AdomdConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; set; }

		public string SessionID { get; set; }

		public bool ShowHiddenObjects { get; set; }

		public CubeCollection Cubes
		{
			get
			{
				if (_cubes == null)
					throw new InvalidOperationException("The connection is not open.");
				return _cubes;
			}
		}

		public void Open()
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
			object source;
			if (!builder.TryGetValue("Data Source", out source))
				throw new AdomdConnectionException("The connection string names no Data Source.");
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Convert.ToString(source));
			try
			{
				_cubes = CubeFile.Load(path);
			}
			catch (Exception e)
			{
				throw new AdomdConnectionException("A connection cannot be made to the cube file '" + path + "'.", e);
			}
			if (string.IsNullOrEmpty(SessionID))
				SessionID = Guid.NewGuid().ToString();
		}

		public void Close(bool endSession)
		{
			_cubes = null;
			if (endSession)
				SessionID = null;
		}

		public void Dispose()
		{
			_cubes = null;
		}
	}

	public class AdomdParameter
	{
		public AdomdParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		internal readonly string ParameterName;
		internal readonly object Value;
	}

	public class AdomdParameterCollection
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public AdomdParameter Add(AdomdParameter parameter)
		{
			Values[parameter.ParameterName.TrimStart('@')] = parameter.Value;
			return parameter;
		}
	}

	public class AdomdCommand : IDisposable
	{
		private readonly AdomdConnection _connection;

		private readonly string _commandText;

		public AdomdCommand(string commandText, AdomdConnection connection)
		{
			_commandText = commandText;
			_connection = connection;
			Parameters = new AdomdParameterCollection();
		}

		public AdomdParameterCollection Parameters { get; private set; }

		internal MdxResult Execute()
		{
			return MdxQuery.Execute(_commandText, _connection.Cubes, Parameters.Values);
		}

		public CellSet ExecuteCellSet()
		{
			return new CellSet(Execute());
		}

		public XmlReader ExecuteXmlReader()
		{
			return new XmlNodeReader(new CellSet(Execute()).ToMDDataSet());
		}

		/// <summary>The answer flattened to rows: the captions of each row's members, then its cells.</summary>
		public AdomdDataReader ExecuteReader()
		{
			MdxResult result = Execute();
			if (result.Drillthrough)
				return new AdomdDataReader(Drillthrough(result));
			var table = new DataTable();
			int columns = result.Axes[0].Tuples.Count;
			List<CubeMember[]> rows = result.Axes.Count > 1 ? result.Axes[1].Tuples : new List<CubeMember[]> { new CubeMember[0] };
			int headers = rows.Count > 0 ? rows[0].Length : 0;
			for (int i = 0; i < headers + columns; i++)
				table.Columns.Add("Column" + i, typeof(object));
			for (int r = 0; r < rows.Count; r++)
				table.Rows.Add(rows[r].Select(m => (object)m.Caption)
					.Concat(Enumerable.Range(0, columns).Select(c => result.Values[r * columns + c])).ToArray());
			return new AdomdDataReader(table);
		}

		/// <summary>The fact rows under a DRILLTHROUGH query's first cell: a column per hierarchy, then per measure.</summary>
		internal static DataTable Drillthrough(MdxResult result)
		{
			var table = new DataTable();
			var hierarchies = result.Cube.Dimensions.Items.SelectMany(d => d.Hierarchies.Items).Where(h => h.ParentDimension.DimensionType != DimensionTypeEnum.Measure).ToList();
			foreach (Hierarchy h in hierarchies)
				table.Columns.Add(h.UniqueName, typeof(string)).Caption = h.Caption;
			foreach (Measure m in result.Cube.Measures)
				table.Columns.Add(m.UniqueName, typeof(double)).Caption = m.Caption;
			foreach (FactRow row in result.DrillthroughRows)
				table.Rows.Add(hierarchies.Select(h => (object)row.Members[h].Caption)
					.Concat(result.Cube.Measures.Items.Select(m => row.Values.ContainsKey(m) ? (object)row.Values[m] : DBNull.Value)).ToArray());
			return table;
		}

		public void Dispose()
		{
		}
	}

	public class AdomdDataReader : IDisposable
	{
		private readonly DataTable _table;
		private int _row = -1;

		internal AdomdDataReader(DataTable table)
		{
			_table = table;
		}

		public bool Read()
		{
			return ++_row < _table.Rows.Count;
		}

		public object this[int index]
		{
			get { return _table.Rows[_row][index]; }
		}

		public void Dispose()
		{
		}
	}

	public class AdomdDataAdapter
	{
		private readonly AdomdCommand _command;

		public AdomdDataAdapter(string commandText, AdomdConnection connection)
		{
			_command = new AdomdCommand(commandText, connection);
		}

		/// <summary>Fills the table with a DRILLTHROUGH query's fact rows; returns how many.</summary>
		public int Fill(DataTable dataTable)
		{
			MdxResult result = _command.Execute();
			// Only DRILLTHROUGH queries fill a table here, with their fact rows; ADOMD.NET's Fill
			// also accepts an MDX SELECT and fills the table with its flattened answer.
			if (!result.Drillthrough)
				throw new AdomdErrorResponseException("The query could not be processed: only DRILLTHROUGH queries fill a table.");
			dataTable.Merge(AdomdCommand.Drillthrough(result));
			return result.DrillthroughRows.Count;
		}
	}

	public class AdomdException : Exception
	{
		public AdomdException(string message) : base(message) { }
		public AdomdException(string message, Exception inner) : base(message, inner) { }
	}

	public class AdomdConnectionException : AdomdException
	{
		public AdomdConnectionException(string message) : base(message) { }
		public AdomdConnectionException(string message, Exception inner) : base(message, inner) { }
	}

	public class AdomdErrorResponseException : AdomdException
	{
		public AdomdErrorResponseException(string message) : base(message) { }
	}

	public class AdomdUnknownResponseException : AdomdException
	{
		public AdomdUnknownResponseException(string message) : base(message) { }
	}

	public class AdomdCacheExpiredException : AdomdException
	{
		public AdomdCacheExpiredException(string message) : base(message) { }
	}
}

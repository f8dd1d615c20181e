// Stand-in for the Microsoft Jet OLE DB engine (Microsoft.Jet.OLEDB.4.0), which Mono does not have.
// It is not the Jet engine: it holds only the members db.cs calls, reads the database from the
// DataSet XML file (with inline schema) named like the connection's Data Source but ending .xml,
// and runs the SELECT statements db.cs hands it: SELECT * FROM [table] [WHERE ...] [ORDER BY ...].
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		private string connection_string;
		internal DataSet database;

		public OleDbConnection(string connectionString)
		{
			connection_string = connectionString;
		}

		public void Open()
		{
			// The path is built with a backslash; on other systems it stands for the separator.
			string source = Regex.Match(connection_string, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
			string path = Path.ChangeExtension(source.Replace('\\', Path.DirectorySeparatorChar), ".xml");
			DataSet read = new DataSet();
			read.ReadXml(path, XmlReadMode.ReadSchema);
			database = read;
		}
	}

	public class OleDbDataAdapter
	{
		// The blanks around FROM and ORDER BY may be missing, as in "SELECT *FROM" and "]ORDER BY".
		private static readonly Regex select = new Regex(
			@"^\s*SELECT\s*\*\s*FROM\s*\[(?<table>[^\]]+)\]\s*(WHERE\s(?<where>.*?))?\s*(ORDER\s+BY\s(?<order>.*?))?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private string select_command;
		private OleDbConnection connection;

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			select_command = selectCommandText;
			connection = selectConnection;
		}

		/// <summary>
		/// Adds the rows the query selects, in its order, to the table; columns the table lacks are
		/// added first with the database's types.
		/// </summary>
		public int Fill(DataTable dataTable)
		{
			if (connection == null || connection.database == null)
				throw new InvalidOperationException("The connection is not open.");

			Match query = select.Match(select_command);
			if (!query.Success)
				throw new NotSupportedException("Query not supported: " + select_command);

			DataTable source = connection.database.Tables[query.Groups["table"].Value];
			if (source == null)
				throw new InvalidOperationException("No table " + query.Groups["table"].Value);

			DataRow[] rows = source.Select(query.Groups["where"].Value, query.Groups["order"].Value);

			foreach (DataColumn column in source.Columns)
			{
				if (!dataTable.Columns.Contains(column.ColumnName))
					dataTable.Columns.Add(column.ColumnName, column.DataType);
			}

			foreach (DataRow row in rows)
			{
				DataRow copy = dataTable.NewRow();
				foreach (DataColumn column in source.Columns)
					copy[column.ColumnName] = row[column];
				dataTable.Rows.Add(copy);
				copy.AcceptChanges();
			}
			return rows.Length;
		}
	}
}

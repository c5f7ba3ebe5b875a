// Stand-in for the Jet OLE DB provider behind System.Data.OleDb, which Mono does not implement and
// which exists on Windows only. It holds just the members that Mdb2Sdf calls, and hands the reading
// of the .mdb file on to Debian's mdbtools (mdb-tables, mdb-schema, mdb-export).
namespace System.Data.OleDb
{
    /// <summary>
    /// The schema rowsets that <see cref="OleDbConnection.GetOleDbSchemaTable"/> serves
    /// </summary>
    public static class OleDbSchemaGuid
    {
        /// <summary>
        /// The tables rowset: one row per user table, the name in column 2 (TABLE_NAME)
        /// </summary>
        public static readonly System.Guid Tables = new System.Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");

        /// <summary>
        /// The columns rowset of one table
        /// </summary>
        public static readonly System.Guid Columns = new System.Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }

    /// <summary>
    /// A connection to an Access database file
    /// </summary>
    public class OleDbConnection
    {
        /// <summary>
        /// This member contains the database file name, once opened
        /// </summary>
        private string m_strDataSource;

        /// <summary>
        /// The OLE DB connection string; its Data Source names the database file
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Open the database file that the connection string names
        /// </summary>
        public void Open()
        {
            System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();

            builder.ConnectionString = ConnectionString;

            string strDataSource = builder["Data Source"].ToString();

            if(System.IO.File.Exists(strDataSource) == false)
            {
                throw new System.IO.FileNotFoundException("Could not find file '" + strDataSource + "'.", strDataSource);
            }

            m_strDataSource = strDataSource;
        }

        /// <summary>
        /// Close the connection; mdbtools holds nothing open between calls
        /// </summary>
        public void Close()
        {
            m_strDataSource = null;
        }

        /// <summary>
        /// Get a schema rowset: the user tables, or the columns of the table named in restrictions[2]
        /// </summary>
        /// <param name="schema">OleDbSchemaGuid.Tables or OleDbSchemaGuid.Columns</param>
        /// <param name="restrictions">The restrictions; for columns, the table name in element 2</param>
        public System.Data.DataTable GetOleDbSchemaTable(System.Guid schema, object[] restrictions)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if(schema == OleDbSchemaGuid.Tables)
            {
                dataTable.Columns.Add("TABLE_CATALOG");
                dataTable.Columns.Add("TABLE_SCHEMA");
                dataTable.Columns.Add("TABLE_NAME");
                dataTable.Columns.Add("TABLE_TYPE");

                foreach(string strTableName in RunMdbTool("mdb-tables", "-1", m_strDataSource).Split(new char[] {'\n'}, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    dataTable.Rows.Add(null, null, strTableName, "TABLE");
                }

                return dataTable;
            }

            dataTable.Columns.Add("COLUMN_NAME");
            dataTable.Columns.Add("DATA_TYPE", typeof(int));
            dataTable.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
            dataTable.Columns.Add("IS_NULLABLE", typeof(bool));

            // a column line of the Access schema: [Name]  Text (50) NOT NULL,
            System.Text.RegularExpressions.Regex regexColumn = new System.Text.RegularExpressions.Regex(@"^\t\[(.*)\]\t+([^(,]+?)(?: \((\d+)[^)]*\))?( NOT NULL)?,? *$");

            foreach(string strLine in RunMdbTool("mdb-schema", "-T", restrictions[2].ToString(), m_strDataSource, "access").Split('\n'))
            {
                System.Text.RegularExpressions.Match match = regexColumn.Match(strLine);

                if(match.Success)
                {
                    int nDataType = DataType(match.Groups[2].Value);

                    dataTable.Rows.Add(
                        match.Groups[1].Value,
                        nDataType,
                        nDataType == 130 && match.Groups[3].Success ? (object)long.Parse(match.Groups[3].Value) : System.DBNull.Value,
                        match.Groups[4].Success == false);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Read all rows of a table, each value typed as Jet hands it
        /// </summary>
        /// <param name="strTableName">The table name</param>
        internal System.Data.DataTable ReadTable(string strTableName)
        {
            System.Data.DataTable schemaTable = GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] {null, null, strTableName});
            System.Data.DataTable dataTable = new System.Data.DataTable();

            foreach(System.Data.DataRow dataRow in schemaTable.Rows)
            {
                dataTable.Columns.Add(dataRow["COLUMN_NAME"].ToString(), typeof(object));
            }

            string strFormat = "yyyy-MM-dd HH:mm:ss";
            string strCsv = RunMdbTool("mdb-export", "-H", "-D", "%Y-%m-%d %H:%M:%S", "-T", "%Y-%m-%d %H:%M:%S", m_strDataSource, strTableName);
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

            foreach(System.Collections.Generic.List<string> record in ParseCsv(strCsv))
            {
                object[] values = new object[record.Count];

                for(int i = 0; i<record.Count; i++)
                {
                    string strValue = record[i];

                    if(strValue == null)
                    {
                        values[i] = System.DBNull.Value;
                        continue;
                    }

                    switch((int)schemaTable.Rows[i]["DATA_TYPE"])
                    {
                        case 17: values[i] = byte.Parse(strValue, culture); break;
                        case 2: values[i] = short.Parse(strValue, culture); break;
                        case 3: values[i] = int.Parse(strValue, culture); break;
                        case 4: values[i] = float.Parse(strValue, culture); break;
                        case 5: values[i] = double.Parse(strValue, culture); break;
                        case 6:
                        case 131: values[i] = decimal.Parse(strValue, culture); break;
                        case 7: values[i] = System.DateTime.ParseExact(strValue, strFormat, culture); break;
                        case 11: values[i] = strValue != "0"; break;
                        default: values[i] = strValue; break;
                    }
                }

                dataTable.Rows.Add(values);
            }

            return dataTable;
        }

        /// <summary>
        /// The OLE DB type code of an Access type as mdb-schema names it
        /// </summary>
        /// <param name="strType">The Access type name</param>
        private static int DataType(string strType)
        {
            switch(strType)
            {
                case "Byte": return 17;
                case "Integer": return 2;
                case "Long Integer": return 3;
                case "Single": return 4;
                case "Double": return 5;
                case "Numeric": return 131;
                case "DateTime": return 7;
                case "Currency": return 6;
                case "Boolean": return 11;
                case "Binary":
                case "OLE": return 128;
                default: return 130;
            }
        }

        /// <summary>
        /// Split mdb-export's CSV into records; an unquoted empty field is null
        /// </summary>
        /// <param name="strCsv">The CSV text, without header</param>
        private static System.Collections.Generic.List<System.Collections.Generic.List<string>> ParseCsv(string strCsv)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<string>> records = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            System.Collections.Generic.List<string> record = new System.Collections.Generic.List<string>();
            System.Text.StringBuilder field = new System.Text.StringBuilder();
            bool bQuoted = false;
            bool bInQuotes = false;

            for(int i = 0; i<strCsv.Length; i++)
            {
                char c = strCsv[i];

                if(bInQuotes)
                {
                    if(c == '"' && i + 1 < strCsv.Length && strCsv[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if(c == '"')
                    {
                        bInQuotes = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if(c == '"')
                {
                    bInQuotes = bQuoted = true;
                }
                else if(c == ',' || c == '\n')
                {
                    record.Add(bQuoted || field.Length > 0 ? field.ToString() : null);
                    field.Clear();
                    bQuoted = false;

                    if(c == '\n')
                    {
                        records.Add(record);
                        record = new System.Collections.Generic.List<string>();
                    }
                }
                else if(c != '\r')
                {
                    field.Append(c);
                }
            }

            return records;
        }

        /// <summary>
        /// Run one of the mdbtools and return what it prints
        /// </summary>
        /// <param name="strTool">The tool name</param>
        /// <param name="arguments">Its arguments</param>
        private static string RunMdbTool(string strTool, params string[] arguments)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(strTool);

            foreach(string strArgument in arguments)
            {
                startInfo.Arguments += "\"" + strArgument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" ";
            }

            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;

            using(System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                string strOutput = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                if(process.ExitCode != 0)
                {
                    throw new System.InvalidOperationException(strTool + " failed on '" + arguments[arguments.Length - 1] + "'.");
                }

                return strOutput;
            }
        }
    }

    /// <summary>
    /// A command on an Access database; it reads SELECT * FROM &lt;table&gt;
    /// </summary>
    public class OleDbCommand
    {
        /// <summary>
        /// The connection the command runs on
        /// </summary>
        public OleDbConnection Connection { get; set; }

        /// <summary>
        /// The command text
        /// </summary>
        public string CommandText { get; set; }

        /// <summary>
        /// Read the rows of the table that the command names
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(ReadTable());
        }

        /// <summary>
        /// The first value of the first row, or null
        /// </summary>
        public object ExecuteScalar()
        {
            System.Data.DataTable dataTable = ReadTable();

            return dataTable.Rows.Count > 0 && dataTable.Columns.Count > 0 ? dataTable.Rows[0][0] : null;
        }

        /// <summary>
        /// Read the table named after FROM in the command text
        /// </summary>
        private System.Data.DataTable ReadTable()
        {
            string strTableName = System.Text.RegularExpressions.Regex.Match(CommandText, @"\bFROM\s+\[?([^\]]+?)\]?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;

            return Connection.ReadTable(strTableName);
        }
    }

    /// <summary>
    /// A forward-only reader over the rows a command read
    /// </summary>
    public class OleDbDataReader
    {
        /// <summary>
        /// This member contains the rows
        /// </summary>
        private readonly System.Data.DataTable m_dataTable;

        /// <summary>
        /// This member contains the current row index
        /// </summary>
        private int m_nRow = -1;

        /// <summary>
        /// Initialize new instance of the <see cref="OleDbDataReader"/>
        /// </summary>
        /// <param name="dataTable">The rows</param>
        internal OleDbDataReader(System.Data.DataTable dataTable)
        {
            m_dataTable = dataTable;
        }

        /// <summary>
        /// <b>true</b> if there is at least one row
        /// </summary>
        public bool HasRows
        {
            get
            {
                return m_dataTable.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Move to the next row
        /// </summary>
        public bool Read()
        {
            return ++m_nRow < m_dataTable.Rows.Count;
        }

        /// <summary>
        /// The value of the named column in the current row
        /// </summary>
        public object this[string strColumnName]
        {
            get
            {
                return m_dataTable.Rows[m_nRow][strColumnName];
            }
        }

        /// <summary>
        /// Close the reader
        /// </summary>
        public void Close()
        {
        }
    }
}

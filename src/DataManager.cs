using System;
using System.Data;
using System.Data.Odbc;
using Beldator.Helpers;
using Beldator.Utilities;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RenlaNor
{
	public class DataManager : Objects.PropertyChangedObject
	{
		/// <summary>
		/// Rows kept before the base row when a window is loaded: CacheData(baseRow) starts the
		/// 300-row window this many rows earlier, so baseRow 250 loads rows 150 to 449 and baseRow
		/// 50 starts at 0.
		/// </summary>
		public const int CachePrevRows = 100;
		/// <summary>
		/// Subtracted from the target row when MoveTo prefetches while the user steps upward
		/// through the cache.
		/// </summary>
		public const int CacheNextRows = 200;

		/// <summary>
		/// A change of data type also runs UpdateCurrentRowValues, so switching to None clears
		/// CurrentValues once a cache table exists.
		/// </summary>
		public static readonly DependencyProperty ExternalDataTypeProperty
			= DependencyProperty.Register("ExternalDataType", typeof(ExternalDataType), typeof(DataManager),
				new UIPropertyMetadata(ExternalDataType.None, OnCurrentRowChanged));

		/// <summary>
		/// For file types this is resolved against theLabelFile through GetActualName before every
		/// fetch.
		/// </summary>
		public static readonly DependencyProperty ConnectionStringProperty
			= DependencyProperty.Register("ConnectionString", typeof(SuperFileName), typeof(DataManager),
				new UIPropertyMetadata(SuperFileName.Empty));

		/// <summary>
		/// Each change rebuilds the upper-cased field-name lookup used by GetExternalDataValue.
		/// </summary>
		public static readonly DependencyProperty DataTableDescProperty
			= DependencyProperty.Register("DataTableDesc", typeof(TableDesc), typeof(DataManager),
				new UIPropertyMetadata(null, OnDataTableDescChanged));

		public static readonly DependencyProperty DataTotalRowsProperty
			= DependencyProperty.Register("DataTotalRows", typeof(int), typeof(DataManager),
				new UIPropertyMetadata(0));

		/// <summary>
		/// Each change refreshes CurrentValues from the cached row; the callback fires only when
		/// the value really changes.
		/// </summary>
		public static readonly DependencyProperty CurrentRowProperty
			= DependencyProperty.Register("CurrentRow", typeof(int), typeof(DataManager),
				new UIPropertyMetadata(0, OnCurrentRowChanged));

		/// <summary>
		/// Each change raises the application-wide DatabaseData notification.
		/// </summary>
		public static readonly DependencyProperty CurrentValuesProperty
			= DependencyProperty.Register("CurrentValues", typeof(ArrayList), typeof(DataManager),
				new UIPropertyMetadata(null, OnCurrentValuesChanged));

		/// <summary>
		/// Replacing the cached block also refreshes CurrentValues for the current row.
		/// </summary>
		protected static readonly DependencyProperty CacheTableProperty
			= DependencyProperty.Register("CacheTable", typeof(DataTable), typeof(Objects.PropertyChangedObject),
				new UIPropertyMetadata(null, OnCurrentRowChanged));

		/// <summary>
		/// Absolute row number held by row 0 of CacheTable.
		/// </summary>
		protected static readonly DependencyProperty CacheStartRowProperty
			= DependencyProperty.Register("CacheStartRow", typeof(int), typeof(Objects.PropertyChangedObject),
				new UIPropertyMetadata(0));

		[Description("外部数据类型。")]
		public ExternalDataType ExternalDataType
		{
			get { return (ExternalDataType)GetValue(ExternalDataTypeProperty); }
			set
			{
				// None is stored by clearing the local value, which falls back to the registered
				// default of None.
				if (value != ExternalDataType.None)
					SetValue(ExternalDataTypeProperty, value);
				else
					ClearValue(ExternalDataTypeProperty);
			}
		}

		[Description("外部数据连接字符串，对于文件类型，是文件的路径名称。")]
		public SuperFileName ConnectionString
		{
			get { return (SuperFileName)GetValue(ConnectionStringProperty); }
			set
			{
				// An equal non-null value returns early, so no change callback runs; null or empty
				// clears back to SuperFileName.Empty.
				if (value != null && value.CompareTo(ConnectionString) == 0) return;

				if (value == null || value.IsEmpty)
					ClearValue(ConnectionStringProperty);
				else
					SetValue(ConnectionStringProperty, value);
			}
		}

		[Description("当前选中数据表的结构定义。")]
		public TableDesc DataTableDesc
		{
			get { return (TableDesc)GetValue(DataTableDescProperty); }
			set
			{
				// Equal descriptions are ignored so the field lookup isn't rebuilt needlessly;
				// null clears to the default null.
				if (value != null && value.CompareTo(DataTableDesc) == 0) return;

				if (value == null)
					ClearValue(DataTableDescProperty);
				else
					SetValue(DataTableDescProperty, value);
			}
		}

		[Description("当前选中表的数据行数。")]
		public int DataTotalRows
		{
			get { return (int)GetValue(DataTotalRowsProperty); }
			set
			{
				// Zero or negative counts clear the value, so a count of -3 reads back as 0.
				if (value <= 0)
					ClearValue(DataTotalRowsProperty);
				else
					SetValue(DataTotalRowsProperty, value);
			}
		}

		[Description("当前数据行的行号，0 表示第一行，>= DataRows 表示已经到数据行尾，没有数据了。")]
		public int CurrentRow
		{
			get { return (int)GetValue(CurrentRowProperty); }
			set
			{
				// Zero or negative rows clear back to the default, so -1 reads back as 0.
				if (value <= 0)
					ClearValue(CurrentRowProperty);
				else
					SetValue(CurrentRowProperty, value);
			}
		}

		[Description("当前数据行的所有列的数据。")]
		public ArrayList CurrentValues
		{
			get { return (ArrayList)GetValue(CurrentValuesProperty); }
			set
			{
				// A null or empty list clears the value to its null default.
				if (value == null || value.Count <= 0)
					ClearValue(CurrentValuesProperty);
				else
				{
					ArrayList currentValues = CurrentValues;
					// With equal lengths the lists are compared as strings from the last element
					// down; if every pair matches, i ends at -1 and the setter returns without
					// raising the change notification. For example ["a","b"] against a new
					// ["a","b"] is ignored.
					if (currentValues != null && currentValues.Count == value.Count)
					{
						int i;
						for (i = value.Count - 1; i >= 0; i--)
							if (string.Compare(value[i] as string, currentValues[i] as string) != 0) break;
						if (i < 0) return;
					}

					SetValue(CurrentValuesProperty, value);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataTable CacheTable
		{
			get { return (DataTable)GetValue(CacheTableProperty); }
			protected set
			{
				// Only the same instance is skipped; a different table with identical rows is
				// still stored and triggers the refresh.
				if (value != null
					&& value == CacheTable) return;

				if (value == null)
					ClearValue(CacheTableProperty);
				else
					SetValue(CacheTableProperty, value);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int CacheStartRow
		{
			get { return (int)GetValue(CacheStartRowProperty); }
			protected set
			{
				if (value <= 0)
					ClearValue(CacheStartRowProperty);
				else
					SetValue(CacheStartRowProperty, value);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int CacheCount
		{
			// Zero when no block has been cached.
			get { return (CacheTable == null) ? 0 : CacheTable.Rows.Count; }
		}

		/// <summary>
		/// Shared by all instances; CacheData and FetchData resolve ConnectionString against it to
		/// get the real data file path.
		/// </summary>
		public static string theLabelFile = string.Empty;
		protected static string baseFileName { get { return theLabelFile; } }

		/// <summary>
		/// When the base file changes, file-based sources get a new SuperFileName built from the
		/// new base and the file name resolved against the old base; case-insensitively equal paths
		/// leave everything unchanged.
		/// </summary>
		public void UpdateActualDataFile(string oldBaseFile, string newBaseFile)
		{
			// 不相同才能继续。
			if (string.Equals(oldBaseFile, newBaseFile, StringComparison.OrdinalIgnoreCase)) return;

			switch (ExternalDataType)
			{
			case ExternalDataType.None:
			// ODBC connection strings are not file paths, so moving the base file does not affect
			// them.
			case ExternalDataType.ODBC:
				// 外部数据不需要操作。
				break;

			default:
				// 实际文件名。
				ConnectionString = new SuperFileName(newBaseFile, ConnectionString.GetActualName(oldBaseFile));
				break;
			}
		}

		protected static void OnDataTableDescChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as DataManager).OnDataTableDescChanged(e.OldValue as TableDesc, e.NewValue as TableDesc);
		}

		protected Dictionary<string, int> _fieldNameToOrdinal;
		/// <summary>
		/// Maps each field's upper-cased ShownName to its ordinal; if two names differ only by
		/// case, the later field wins.
		/// </summary>
		protected void OnDataTableDescChanged(TableDesc oldValue, TableDesc newValue)
		{
			if (newValue == null)
				_fieldNameToOrdinal = null;
			else
			{
				if (newValue.CompareTo(oldValue) == 0) return;

				_fieldNameToOrdinal = new Dictionary<string, int>();
				// An empty map, not null, is kept for a description without fields; lookups then
				// return -1.
				if (newValue.FieldCount <= 0) return;

				foreach (FieldName field in newValue.Fields) _fieldNameToOrdinal[field.ShownName.ToUpper()] = field.Ordinal;
			}
		}

		/// <summary>
		/// Case-insensitive lookup by upper-casing; returns -1 when there is no description or no
		/// such field.
		/// </summary>
		protected int GetFieldOrdinal(string fieldName)
		{
			if (_fieldNameToOrdinal == null) return -1;

			fieldName = fieldName.ToUpper();
			if (_fieldNameToOrdinal.ContainsKey(fieldName)) return _fieldNameToOrdinal[fieldName];

			return -1;
		}

		protected static void OnCurrentRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as DataManager).UpdateCurrentRowValues();
		}

		/// <summary>
		/// If the row is outside the cached window a new 300-row window is loaded around it. If it
		/// is inside a full 300-row window, stepping forward onto the fifth-from-last row or
		/// backward onto the fifth row queues a reload at idle priority, so this move returns at
		/// once using the current cache.
		/// </summary>
		public bool MoveTo(int currentRow)
		{
			if (currentRow < 0) return false;

			if (!(CacheCount > 0 && currentRow >= CacheStartRow && currentRow < (CacheStartRow + CacheCount)))
			{
				if (!CacheData(currentRow)) return false;
			} else if (CacheCount >= 300)
			{
				// Example: cache rows 1000 to 1299, moving from 1293 to 1294 (1000 + 300 - 5)
				// queues a reload from 1194 covering 1194 to 1493.
				if (currentRow == CurrentRow + 1 && currentRow == CacheStartRow + CacheCount - 5)
					Dispatcher.BeginInvoke(new MethodInvoker(() => CacheData(Math.Max(0, currentRow - CachePrevRows), 300)),
						DispatcherPriority.ApplicationIdle);
				else if (currentRow == CurrentRow - 1 && currentRow == CacheStartRow + 5)
					Dispatcher.BeginInvoke(new MethodInvoker(() => CacheData(Math.Max(0, currentRow - CacheNextRows), 300)),
						DispatcherPriority.ApplicationIdle);
			}

			// The reload can clamp its start near the table end, so the requested row may still
			// lie outside the window; then nothing moves.
			if (currentRow < CacheStartRow || currentRow >= CacheStartRow + CacheCount) return false;

			CurrentRow = currentRow;
			// Called explicitly because setting an unchanged CurrentRow raises no property
			// callback.
			UpdateCurrentRowValues();
			return true;
		}

		/// <summary>
		/// With DataTotalRows of 0, MoveLast asks for -1 and MovePrev at row 0 also asks for -1, so
		/// both return false.
		/// </summary>
		public bool MoveFirst() { return MoveTo(0); }
		public bool MovePrev() { return MoveTo(CurrentRow - 1); }
		public bool MoveNext() { return MoveTo(CurrentRow + 1); }
		public bool MoveLast() { return MoveTo(DataTotalRows - 1); }

		protected static void OnCurrentValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SystemInfo.NotifyChange(InfoChangeType.DatabaseData);
		}

		/// <summary>
		/// Turns the cached row into a list of strings, with DBNull becoming an empty string.
		/// </summary>
		protected void UpdateCurrentRowValues()
		{
			if (CacheTable == null) return;

			if (ExternalDataType == ExternalDataType.None)
			{
				CurrentValues = null;
				return;
			}

			// Out-of-range rows leave the previous CurrentValues in place.
			if (CurrentRow < 0 || CurrentRow >= DataTotalRows) return;
			if (CurrentRow < CacheStartRow || CurrentRow >= CacheStartRow + CacheTable.Rows.Count) return;

			ArrayList currentValues = new ArrayList();

			// The cache index is the absolute row minus CacheStartRow, e.g. row 420 with start 400
			// reads cache row 20.
			DataRow dataRow = CacheTable.Rows[CurrentRow - CacheStartRow];
			for (int i = 0; i < CacheTable.Columns.Count; i++)
			{
				if (dataRow.IsNull(i))
					currentValues.Add(string.Empty);
				else
					currentValues.Add(dataRow[i].ToString());
			}

			CurrentValues = currentValues;
		}

		/// <summary>
		/// Reloads the window around the current row; the file-change refresh uses this.
		/// </summary>
		public bool CacheData()
		{
			return CacheData(CurrentRow);
		}

		public bool CacheData(int baseRow)
		{
			return CacheData(Math.Max(baseRow - CachePrevRows, 0), 300);
		}

		/// <summary>
		/// Returns false without fetching when the type, the resolved file or the table name is
		/// missing. Otherwise it stores the fetched block, its column layout, the total row count
		/// and the block start, then pulls CurrentRow into the block.
		/// </summary>
		public bool CacheData(int startRow, int maxRows)
		{
			string databaseFile = null;
			try
			{
				if (ExternalDataType == ExternalDataType.None) return false;

				// 实际的数据文件名称。
				string dataFileName = ConnectionString.GetActualName(baseFileName);
				if (string.IsNullOrEmpty(dataFileName)) return false;
				if (DataTableDesc == null || DataTableDesc.Name == null
					|| string.IsNullOrEmpty(DataTableDesc.Name.Name)) return false;

				// 获取数据。
				int dataTotalRows = DataTotalRows;
				ODBCSourceTypeDesc sourceTypeDesc = new ODBCSourceTypeDesc();
				// startRow is passed by reference and can be moved back so the window ends at the
				// last row: 350 total rows, start 200, 300 rows gives start 50.
				DataTable dataTable = FetchData(ExternalDataType, dataFileName, DataTableDesc.Name,
					ref startRow, maxRows, sourceTypeDesc, null, ref dataTotalRows);
				// For file sources this is the file or database path the watcher observes; for SQL
				// Server drivers it is "database@server", which is no file or directory, so the
				// watcher is stopped.
				databaseFile = sourceTypeDesc.Database;

				if (dataTable == null) return false;

				ArrayList fieldNames = new ArrayList();
				foreach (DataColumn dataColumn in dataTable.Columns) fieldNames.Add(new FieldName(dataColumn));
				// The description is rebuilt from the columns actually returned, which also
				// rebuilds the field lookup when it differs.
				DataTableDesc = new TableDesc(DataTableDesc.Name, fieldNames);

				// 记录数据。
				DataTotalRows = dataTotalRows;
				CacheTable = dataTable;
				CacheStartRow = startRow;

				// 校准当前行。
				if (CacheTable.Rows.Count > 0)
				{
					// Example: block 50 to 349 with CurrentRow 10 moves it to 50, and CurrentRow
					// 400 moves it to 349; an empty block sets the last row of the table, or 0.
					if (CurrentRow < startRow)
						CurrentRow = startRow;
					else if (CurrentRow >= startRow + CacheTable.Rows.Count)
						CurrentRow = startRow + CacheTable.Rows.Count - 1;
				} else
					CurrentRow = Math.Max(0, dataTotalRows - 1);

				// Called explicitly in case CurrentRow kept its value.
				UpdateCurrentRowValues();
				return true;
			} finally
			{
				// Runs even on early returns or exceptions; a null path stops any running watcher.
				StartFileWatcher(databaseFile);
			}
		}

		/// <summary>
		/// Reads a block without touching the cache; any exception gives null.
		/// </summary>
		public DataTable FetchData(int startRow, int maxRows)
		{
			try
			{
				if (ExternalDataType == ExternalDataType.None) return null;

				// 实际的数据文件名称。
				string dataFileName = ConnectionString.GetActualName(baseFileName);
				if (string.IsNullOrEmpty(dataFileName)) return null;

				if (DataTableDesc == null || DataTableDesc.Name == null
					|| string.IsNullOrEmpty(DataTableDesc.Name.Name)) return null;

				// 获取数据。
				int dataTotalRows = DataTotalRows;
				// The callee may move startRow back near the table end, so the extra leading rows
				// are removed: 350 total rows, request 200 with 300 rows fetches from 50 and
				// removes 150 rows, leaving rows 200 to 349.
				int requestedStartRow = startRow;
				DataTable dataTable = FetchData(ExternalDataType, dataFileName, DataTableDesc.Name,
					ref startRow, maxRows, null, null, ref dataTotalRows);

				// If the fetched total differs from DataTotalRows, the cache is reloaded around
				// the current row.
				if (dataTable != null)
				{
					// 从后面提取到前面来的行会出现数据顺序错乱的问题，
					// 将头部提取到后面的行删除。
					for (; startRow < requestedStartRow; startRow++) dataTable.Rows.RemoveAt(0);
				}

				// 如果表行数发生变化，重新缓存数据。
				if (dataTable != null && dataTotalRows != DataTotalRows) CacheData();

				return dataTable;
			} catch
			{
				return null;
			}
		}

		/// <summary>
		/// Clearing CacheTable runs UpdateCurrentRowValues, which returns at once with no table, so
		/// CurrentValues keep their last contents.
		/// </summary>
		public void ClearCache()
		{
			CacheTable = null;
			CacheStartRow = 0;
		}

		/// <summary>
		/// Returns true when the range is already cached. Smaller requests are widened to 300 rows,
		/// moving the start back by a third of the padding: start 500 with 30 rows pads 270, moves
		/// back 90, and loads 410 to 709.
		/// </summary>
		public bool EnsureCache(int startRow, int rows)
		{
			if (startRow >= CacheStartRow && (startRow + rows <= CacheStartRow + CacheCount)) return true;
			if (rows < 300)
			{
				startRow -= (int)((300 - rows) * 100.0 / 300.0);
				if (startRow < 0) startRow = 0;
				rows = 300;
			}

			return CacheData(startRow, rows);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected FileSystemWatcher fileWatcher;
		/// <summary>
		/// A null or empty name stops and disposes the watcher. An existing file is watched by its
		/// folder and file-name filter, an existing directory with "*.*", and anything else stops
		/// watching.
		/// </summary>
		protected void StartFileWatcher(string fileName)
		{
			// 停止当前的 FileWatcher。
			if (string.IsNullOrEmpty(fileName))
			{
				if (fileWatcher == null) return;

				fileWatcher.Created -= fileWatcher_Changed;
				fileWatcher.Changed -= fileWatcher_Changed;
				fileWatcher.Deleted -= fileWatcher_Changed;
				fileWatcher.Renamed -= fileWatcher_Renamed;
				fileWatcher.Dispose();
				fileWatcher = null;
				return;
			}

			// 给定的目录名称或者文件名称。
			string fileWatcherPath = null;
			string fileWatcherFilter = null;
			if (File.Exists(fileName))
			{
				fileWatcherPath = FileName.GetFilePath(fileName);
				fileWatcherFilter = Path.GetFileName(fileName);
			} else if (Directory.Exists(fileName))
			{
				fileWatcherPath = fileName;
				fileWatcherFilter = "*.*";
			}

			if (string.IsNullOrEmpty(fileWatcherPath))
			{
				StartFileWatcher(null);
				return;
			}

			// The same path and filter keep the running watcher, because CacheData calls this
			// after every load.
			if (fileWatcher != null && fileWatcher.Path.Equals(fileWatcherPath, StringComparison.OrdinalIgnoreCase)
				&& fileWatcher.Filter.Equals(fileWatcherFilter, StringComparison.OrdinalIgnoreCase)) return;

			// 启动新的 FileWatcher。
			StartFileWatcher(null);

			fileWatcher = new FileSystemWatcher(fileWatcherPath, fileWatcherFilter);
			fileWatcher.IncludeSubdirectories = false;
			fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
			fileWatcher.Created += fileWatcher_Changed;
			fileWatcher.Changed += fileWatcher_Changed;
			fileWatcher.Deleted += fileWatcher_Changed;
			fileWatcher.Renamed += fileWatcher_Renamed;
			// Events are enabled only after all handlers are attached.
			fileWatcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Renames are handled like other changes; the event arguments are not used.
		/// </summary>
		private void fileWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			fileWatcher_Changed(sender, null);
		}

		/// <summary>
		/// Watcher events arrive on a thread-pool thread, so the timer is started on the dispatcher
		/// thread. Each event restarts the one-second timer, so a burst of writes produces one
		/// reload one second after the last event.
		/// </summary>
		private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// 不用直接 CacheData()，这样文件关闭后将立即被锁定。
			// 采用定时器延迟执行的方式，实现禁止写入操作。
			this.Dispatcher.BeginInvoke(new MethodInvoker(() => StartRefreshTimer(1000)));
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected DispatcherTimer refreshTimer;
		/// <summary>
		/// A positive delay restarts the timer; zero or less stops it and drops it. 1500 ms becomes
		/// 1 s plus 500 ms.
		/// </summary>
		private void StartRefreshTimer(int milliseconds)
		{
			if (milliseconds > 0)
			{
				if (refreshTimer == null)
				{
					refreshTimer = new DispatcherTimer();
					refreshTimer.Tick += refreshTimer_Tick;
				} else
					refreshTimer.Stop();

				refreshTimer.Interval = new TimeSpan(0, 0, 0, milliseconds / 1000, milliseconds % 1000);
				refreshTimer.Start();
			} else
			{
				if (refreshTimer == null) return;

				refreshTimer.Tick -= refreshTimer_Tick;
				refreshTimer.Stop();
				refreshTimer = null;
			}
		}

		/// <summary>
		/// Stopping first makes the timer one-shot; the reload then runs at idle priority.
		/// </summary>
		private void refreshTimer_Tick(object sender, EventArgs e)
		{
			StartRefreshTimer(0);
			this.Dispatcher.BeginInvoke(new MethodInvoker(() => CacheData()), DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// Opens an ODBC connection for the data type, optionally describes the source and lists
		/// its tables, counts the rows of tableName, clamps startRow and fills up to maxRows rows.
		/// Returns null on any failure and an empty table when no table is asked for. The
		/// connection is always closed, and a busy cursor is shown for the whole call.
		/// </summary>
		public static DataTable FetchData(ExternalDataType dataType, string connectionString,
			TableName tableName, ref int startRow, int maxRows,
			ODBCSourceTypeDesc sourceTypeDesc, ArrayList dataTables, ref int totalRows)
		{
			if (dataType == ExternalDataType.None) return null;
			if (string.IsNullOrEmpty(connectionString)) return null;

			using (new OverrideBusyCursor())
			{
				OdbcConnection odbcConnection = null;
				try
				{
					switch (dataType)
					{
					case ExternalDataType.Excel:
						// The broader driver name is tried first; ?? tries the older one only if
						// the first open returns null.
						if (File.Exists(connectionString))
							odbcConnection = OpenOdbcConnection(string.Format("Driver={{{0}}};DBQ={1};ReadOnly=1;",
								"Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)", connectionString))
									?? OpenOdbcConnection(string.Format("Driver={{{0}}};DBQ={1};ReadOnly=1;",
										"Microsoft Excel Driver (*.xls)", connectionString));
						break;

					case ExternalDataType.Access:
						if (File.Exists(connectionString))
							odbcConnection = OpenOdbcConnection(string.Format("Driver={{{0}}};DBQ={1};ReadOnly=1;",
								"Microsoft Access Driver (*.mdb, *.accdb)", connectionString))
									?? OpenOdbcConnection(string.Format("Driver={{{0}}};DBQ={1};ReadOnly=1;",
										"Microsoft Access Driver (*.mdb)", connectionString));
						break;

					case ExternalDataType.Text:
						if (File.Exists(connectionString))
						{
							// The text driver treats the folder as the database and each file as a
							// table: data\list.csv gives the folder as DefaultDir and
							// Extensions=csv, and a file without extension gives "*".
							string databasePath = FileName.GetFilePath(connectionString);
							string extensionName = Path.GetExtension(connectionString);
							if (string.IsNullOrEmpty(extensionName))
								extensionName = "*";
							else if (extensionName[0] == '.')
								extensionName = extensionName.Substring(1);

							odbcConnection = OpenOdbcConnection(string.Format("Driver={{{0}}};DefaultDir={1};Extensions={2};FIL=text;",
								"Microsoft Access Text Driver (*.txt, *.csv)", databasePath, extensionName))
									?? OpenOdbcConnection(string.Format("Driver={{{0}}};DefaultDir={1};Extensions={2};FIL=text;",
									"Microsoft Text Driver (*.txt, *.csv)", databasePath, extensionName));
						}
						break;

					case ExternalDataType.ODBC:
						// For ODBC the connection string is used verbatim.
						odbcConnection = OpenOdbcConnection(connectionString);
						break;

					default:
						return null;
					}
					// A missing file or drivers that fail to open end here with null.
					if (odbcConnection == null) return null;

					// 数据源类型描述。
					if (sourceTypeDesc != null)
					{
						// Driver name prefixes choose how Database and DataSource are reported.
						if (odbcConnection.Driver.StartsWith("SQLS", StringComparison.OrdinalIgnoreCase))
						{
							sourceTypeDesc.Database = string.Format("{0}@{1}", odbcConnection.Database, odbcConnection.DataSource);
							sourceTypeDesc.DataSource = "SQL Server";
						} else if (odbcConnection.Driver.StartsWith("SQLNC", StringComparison.OrdinalIgnoreCase))
						{
							sourceTypeDesc.Database = string.Format("{0}@{1}", odbcConnection.Database, odbcConnection.DataSource);
							sourceTypeDesc.DataSource = "SQL Native Client";
						} else if (dataType == ExternalDataType.Text)
						{
							sourceTypeDesc.Database = connectionString;
							sourceTypeDesc.DataSource = odbcConnection.DataSource;
						} else
						{
							sourceTypeDesc.Database = odbcConnection.Database;
							sourceTypeDesc.DataSource = odbcConnection.DataSource;
						}
					}

					// 表格列表。
					if (dataTables != null)
					{
						bool getSchemaTables = true;

						switch (dataType)
						{
						case ExternalDataType.Text:
							// A text source lists only its own file as a table.
							dataTables.Add(new TableName(TableType.Table, Path.GetFileName(connectionString)));
							getSchemaTables = false;
							break;

						case ExternalDataType.ODBC:
							// Non-shipped tables and views are read from the server catalog; if
							// this query fails, the schema collections below are used instead.
							DataTable tables = OpenOdbcReaderTable(odbcConnection, "select name, type_desc from sys.all_objects"
								+ " where is_ms_shipped = 0 and (type_desc like '%TABLE%' or type_desc like '%VIEW%')");
							if (tables != null)
							{
								foreach (DataRow row in tables.Rows)
								{
									bool isView = (row["type_desc"].ToString().IndexOf("VIEW",
										StringComparison.OrdinalIgnoreCase) >= 0);
									dataTables.Add(new TableName(isView ? TableType.View : TableType.Table, row["name"].ToString()));
								}
								getSchemaTables = false;
							}
							break;
						}

						if (getSchemaTables)
						{
							// Tables and views are read in separate try blocks, so a failure of
							// one still lets the other fill the list.
							try
							{
								bool isAccess = (odbcConnection.DataSource.Equals("ACCESS", StringComparison.OrdinalIgnoreCase));
								DataTable tables = odbcConnection.GetSchema("Tables");
								if (tables != null)
								{
									if (tables.Rows.Count > 0)
									{
										int tableTypeColumn = tables.Columns.IndexOf("TABLE_TYPE");
										foreach (DataRow row in tables.Rows)
										{
											// System tables are skipped only for Access sources
											// that report TABLE_TYPE.
											if (tableTypeColumn >= 0 && isAccess
												&& string.Compare(row[tableTypeColumn].ToString(), "SYSTEM TABLE", true) == 0) continue;

											dataTables.Add(new TableName(TableType.Table, row["TABLE_NAME"].ToString()));
										}
									}
								}
							} catch
							{
							}
							try
							{
								DataTable views = odbcConnection.GetSchema("Views");
								if (views != null)
								{
									if (views.Rows.Count > 0)
									{
										foreach (DataRow row in views.Rows) dataTables.Add(new TableName(TableType.View, row["TABLE_NAME"].ToString()));
									}
								}
							} catch
							{
							}
						}

						if (dataTables.Count > 0 && odbcConnection.DataSource.StartsWith("EXCEL", StringComparison.OrdinalIgnoreCase))
						{
							// Sheets whose names start with "Sheet" and whose count fails or is
							// zero are removed; walking backwards keeps the remaining indices
							// valid.
							for (int i = dataTables.Count - 1; i >= 0; i--)
							{
								string name = (dataTables[i] as TableName).Name;
								if (name.StartsWith("Sheet", StringComparison.OrdinalIgnoreCase))
								{
									int? itemCount = ExecuteOdbcScalar(odbcConnection, "select count(*) from " + QuoteIdentifier(name) + ";");
									if (!(itemCount.HasValue && itemCount.Value > 0)) dataTables.RemoveAt(i);
								}
							}
						}

						dataTables.Sort();
					}

					// Without a table name only the source description and table list are filled.
					if (tableName == null) return new DataTable();

					// If counting fails, the first listed table is used instead and its name is
					// written into tableName.
					int? countItems = ExecuteOdbcScalar(odbcConnection, "select count(*) from " + QuoteIdentifier(tableName.Name) + ";");
					if (!countItems.HasValue)
					{
						if (dataTables == null) return null;
						if (dataTables.Count <= 0) return new DataTable();

						tableName.Name = (dataTables[0] as TableName).Name;
						countItems = ExecuteOdbcScalar(odbcConnection, "select count(*) from " + QuoteIdentifier(tableName.Name) + ";");
						if (!countItems.HasValue) return null;
					}

					totalRows = countItems.Value;
					// Example: 350 rows with start 200 and 300 rows moves start to 50, and 100
					// rows moves it to 0.
					if (startRow > totalRows - maxRows) startRow = Math.Max(0, totalRows - maxRows);

					DataTable dataTable = new DataTable(tableName.Name);
					using (OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter("select * from " + QuoteIdentifier(tableName.Name) + ";",
						odbcConnection))
					{
						// This Fill overload skips startRow records and reads at most maxRows.
						odbcDataAdapter.Fill(startRow, maxRows, new DataTable[] { dataTable });
					}

					// For text sources every column not read as string, or lacking a ColN entry in
					// schema.ini, gets a "Name Char Width 255" entry, and the block is read again
					// so all columns come back as text.
					if (odbcConnection.DataSource.StartsWith("TEXT", StringComparison.OrdinalIgnoreCase)
						&& dataTable.Columns != null && dataTable.Columns.Count > 0)
					{
						bool needRefetch = false;
						IniFile schemaIni = new IniFile(FileName.GetSafePath(odbcConnection.Database) + "schema.ini");
						foreach (DataColumn dataColumn in dataTable.Columns)
						{
							string columnDesc = string.Format("Col{0}", dataColumn.Ordinal + 1);
							if (dataColumn.DataType != typeof(string) || string.IsNullOrEmpty(schemaIni.GetValueS(tableName.Name, columnDesc)))
							{
								needRefetch = true;
								schemaIni.SetValue(tableName.Name, columnDesc, string.Format("{0} Char Width 255", dataColumn.ColumnName));
							}
						}
						if (needRefetch)
						{
							dataTable = new DataTable(tableName.Name);
							using (OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter("select * from " + QuoteIdentifier(tableName.Name) + ";",
							odbcConnection))
							{
								odbcDataAdapter.Fill(startRow, maxRows, new DataTable[] { dataTable });
							}
						}

					}

					return dataTable;
				} catch
				{
					return null;
				} finally
				{
					// Errors while closing are ignored, so they never replace the result.
					if (odbcConnection != null)
					{
						try
						{
							odbcConnection.Close();
							odbcConnection.Dispose();
						} catch { }
					}
				}
			}
		}

		private static string QuoteIdentifier(string name)
		{
			// Embedded quotes are doubled: ab"c becomes "ab""c", and null becomes "".
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Returns null on failure or a closed state, which lets callers chain fallbacks with ??.
		/// </summary>
		private static OdbcConnection OpenOdbcConnection(string connectionString)
		{
			try
			{
				OdbcConnection odbcConnection = new OdbcConnection(connectionString);
				odbcConnection.Open();
				if (odbcConnection.State == ConnectionState.Closed) return null;
				return odbcConnection;
			} catch
			{
				return null;
			}
		}

		private static DataTable OpenOdbcReaderTable(OdbcConnection connection, string readerQuery)
		{
			try
			{
				OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(readerQuery, connection);
				DataTable dataTable = new DataTable();
				odbcDataAdapter.Fill(dataTable);
				return dataTable;
			} catch
			{
				return null;
			}
		}

		/// <summary>
		/// The scalar is parsed as text; null, non-numeric, out-of-range or failing results all
		/// give null.
		/// </summary>
		private static int? ExecuteOdbcScalar(OdbcConnection connection, string scalar)
		{
			try
			{
				object result = (new OdbcCommand(scalar, connection)).ExecuteScalar();
				if (result == null) return null;

				int countItems = 0;
				if (!int.TryParse(result.ToString(), out countItems)) return null;

				return countItems;
			} catch
			{
				return null;
			}
		}

		public bool ShowExternalDataProperty(DependencyObject owner)
		{
			return (new ExternalDataSetting(this)).ShowDialog(owner);
		}

		public bool ShowExternalDataProperty(ExternalDataType dataType, string connectionString, DependencyObject owner)
		{
			return (new ExternalDataSetting(this, dataType, connectionString)).ShowDialog(owner);
		}

		public bool SearchExternalData(DependencyObject owner)
		{
			return (new DataSearchDialog(this)).ShowDialog(owner);
		}

		/// <summary>
		/// Returns true with the current row's value for the field, matched regardless of case.
		/// Otherwise value gets the field mark from CombineFieldMark and false is returned.
		/// </summary>
		public bool GetExternalDataValue(string fieldName, ref string value)
		{
			int fieldOrdinal = GetFieldOrdinal(fieldName);
			if (fieldOrdinal >= 0 && CurrentValues != null && fieldOrdinal < CurrentValues.Count
				&& ExternalDataType != ExternalDataType.None)
			{
				value = CurrentValues[fieldOrdinal] as string;
				return true;
			}

			value = DataProperty.CombineFieldMark(fieldName);
			return false;
		}

		/// <summary>
		/// Shared default instance.
		/// </summary>
		public static DataManager theDataManager = new DataManager();
	}
}

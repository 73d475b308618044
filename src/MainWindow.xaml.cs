/*
 * Restores a SQL Server database from a .bak file the user picks, then starts a companion
 * executable and closes. Window_Loaded reads the database name and server from config.ini and
 * builds a Windows-authentication connection string against master. The restore click asks for
 * confirmation and locks the buttons. It then awaits RunRestoreScriptAsync, which reads the
 * backup's file list, finds the server's default data and log folders, forces the target into
 * single-user mode and restores it with relocated files. Success launches the companion program
 * and shuts the app down; failure shows the error and unlocks the controls.
 */
using RestoreData_WPF.Data;
using System;
using System.Data;

using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;


using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Microsoft.Win32;

using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;


namespace RestoreData_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region PROPERTIES

        // Khai báo biến
        private string DbName;
        /// <summary>
        /// Null until Window_Loaded runs, so RunRestoreScriptAsync relies on the window having
        /// loaded first.
        /// </summary>
        private string ConnectionString;
        private string Server;

        #endregion
        #region INTIAL
        public MainWindow()
        {
            InitializeComponent();
        }
        #endregion
        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both values come from the [Database] section. DbName is the database that gets
            // overwritten, while the connection targets master so this session holds no connection
            // to the database being replaced.
            DbName = Config.GetString("Database", "Database");
            Server = Config.GetString("Database", "Server");
            ConnectionString = $"Server={Server};Database=master;Trusted_Connection=True;";
        }

        /// <summary>
        /// Chọn file sao lưu (.bak)
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SQL Server Backup (*.bak)|*.bak";
            openFileDialog.Title = "Chọn file backup";

            if (openFileDialog.ShowDialog() == true)
            {
                txtFilePath.Text = openFileDialog.FileName;
                // Picking a file is what enables btnRestore; cancelling the dialog leaves the
                // button as it was.
                btnRestore.Foreground = Brushes.Black;
                btnRestore.IsEnabled = true;
            }
        }

        /// <summary>
        ///  Xử lý phục hồi dữ liệu
        /// </summary>
        private async void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            string backupPath = txtFilePath.Text;
            // An empty path returns before any prompt or UI change.
            if (string.IsNullOrEmpty(backupPath)) return;

            var result = MessageBox.Show(
                  $"Dữ liệu hiện tại trong '{DbName}' sẽ bị xóa và thay thế.\nBạn có chắc chắn không?",
                  "Cảnh báo", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes) return;

            // The handler yields to the UI thread while awaiting, so disabling both buttons stops
            // a second restore or a path change from starting mid-run.
            btnRestore.IsEnabled = false;
            btnBrowse.IsEnabled = false;
            progressBar.Visibility = Visibility.Visible;

            try
            {
                // 1. Chạy Restore
                await RunRestoreScriptAsync(backupPath);

                MessageBox.Show("Khôi phục dữ liệu thành công!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);

                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // The companion program is looked up beside the executable, like config.ini.
                string serverPath = Path.Combine(baseDir, "CAGServer.exe");

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = serverPath,
                    WorkingDirectory = baseDir
                };
                // If the executable cannot be started, the exception reaches the catch below, so
                // an error box follows the success message while the restored database stays in
                // place.
                Process.Start(psi);

                App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Lỗi: {ex.Message}", "Lỗi Restore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on both paths, so a failed restore leaves the window usable for another
                // attempt.
                btnRestore.IsEnabled = true;
                btnBrowse.IsEnabled = true;
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        #endregion
        #region FUNCTIONS

        /// <summary>
        /// Doubles any ']' and wraps the name in brackets, so "Sales]DB" becomes "[Sales]]DB]";
        /// null gives "[]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static string EscapeLiteral(string value)
        {
            // Doubling single quotes lets file paths like "O'Neil" sit inside an N'...' string
            // literal.
            return (value ?? string.Empty).Replace("'", "''");
        }

        private async Task RunRestoreScriptAsync(string backupFilePath)
        {
            // Clearing pools drops idle pooled connections from this process that could otherwise
            // hold the target database open and block SINGLE_USER or the restore.
            SqlConnection.ClearAllPools();

            // Forces master even if the configured string named another catalog.
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            builder.InitialCatalog = "master";
            string masterConnString = builder.ToString();

            using (SqlConnection conn = new SqlConnection(masterConnString))
            {
                await conn.OpenAsync();

                // The file list is read first so that a bad or unreadable backup fails without
                // touching the existing database.
                DataTable fileList = new DataTable();
                // FILELISTONLY returns one row per file in the backup; the loop below uses its
                // LogicalName and Type columns to build the MOVE list.
                string sqlGetFileList = "RESTORE FILELISTONLY FROM DISK = @path";

                using (SqlCommand cmd = new SqlCommand(sqlGetFileList, conn))
                {
                    cmd.Parameters.AddWithValue("@path", backupFilePath);
                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        fileList.Load(reader);
                    }
                }


                string defaultDataPath = string.Empty;
                string defaultLogPath = string.Empty;
                string sqlGetDataPath = "SELECT SERVERPROPERTY('InstanceDefaultDataPath') AS DataPath, SERVERPROPERTY('InstanceDefaultLogPath') AS LogPath";

                using (SqlCommand cmd = new SqlCommand(sqlGetDataPath, conn))
                {
                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        if (reader.Read())
                        {
                            // A NULL property comes back as DBNull, whose ToString is an empty
                            // string, which sends control into the fallback below.
                            defaultDataPath = reader["DataPath"]?.ToString();
                            defaultLogPath = reader["LogPath"]?.ToString();
                        }
                    }
                }

                if (string.IsNullOrEmpty(defaultDataPath))
                {
                    // Cuts master.mdf's physical path just before the file name, so
                    // "C:\Data\master.mdf" yields "C:\Data\". LOWER makes the match
                    // case-insensitive, and the log folder reuses the same path.
                    string sqlGetMasterPath = @"SELECT SUBSTRING(physical_name, 1, CHARINDEX(N'master.mdf', LOWER(physical_name)) - 1) 
                                                FROM master.sys.master_files 
                                                WHERE database_id = 1 AND file_id = 1";
                    using (SqlCommand cmd = new SqlCommand(sqlGetMasterPath, conn))
                    {
                        defaultDataPath = (string)await cmd.ExecuteScalarAsync();
                        defaultLogPath = defaultDataPath;
                    }
                }

                string quotedDbName = QuoteIdentifier(DbName);

                // ROLLBACK IMMEDIATE disconnects other sessions and rolls back their open work so
                // the restore cannot be blocked. The database is not dropped: WITH REPLACE
                // overwrites it, and a failed restore leaves its data in place.
                string sqlSingleUser = $@"
            IF EXISTS(SELECT * FROM sys.databases WHERE name = @DatabaseName)
            BEGIN
                ALTER DATABASE {quotedDbName} SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
            END";
                using (SqlCommand cmdSingleUser = new SqlCommand(sqlSingleUser, conn))
                {
                    // The existence check takes the name as a parameter, but ALTER DATABASE needs
                    // it inline as an identifier, hence the separate QuoteIdentifier call. A null
                    // DbName becomes DBNull, matches no row, and skips the ALTER.
                    cmdSingleUser.Parameters.AddWithValue("@DatabaseName", (object)DbName ?? DBNull.Value);
                    await cmdSingleUser.ExecuteNonQueryAsync();
                }


                // Example: DbName "Shop" with data files A and B and log file L maps A to
                // Shop.mdf, B to Shop_2.mdf and L to Shop_log.ldf. Any type other than "L" is
                // treated as data and goes to the data folder.
                string moveClause = "";
                int dataFiles = 0, logFiles = 0;
                foreach (DataRow row in fileList.Rows)
                {
                    string logicalName = row["LogicalName"].ToString();
                    string type = row["Type"].ToString(); // D = Data, L = Log

                    string extension = type.ToUpper() == "L" ? ".ldf" : ".mdf";
                    // The first file of each type keeps the plain name; later ones get "_2", "_3",
                    // ... so that no two files of a backup map to one path.
                    int number = type.ToUpper() == "L" ? ++logFiles : ++dataFiles;
                    string suffix = number > 1 ? $"_{number}" : "";
                    string physicalFileName = type.ToUpper() == "L" ? $"{DbName}_log{suffix}{extension}" : $"{DbName}{suffix}{extension}";
                    string targetFolder = type.ToUpper() == "L" ? defaultLogPath : defaultDataPath;
                    string targetPath = Path.Combine(targetFolder, physicalFileName);

                    moveClause += $"MOVE N'{EscapeLiteral(logicalName)}' TO N'{EscapeLiteral(targetPath)}', ";
                }

                // Removes the ", " left after the last MOVE entry.
                moveClause = moveClause.TrimEnd(',', ' ');

                // RECOVERY brings the database online in the same batch, and the trailing
                // MULTI_USER undoes the single-user switch made before the restore.
                string sqlRestore = $@"
            RESTORE DATABASE {quotedDbName} 
            FROM DISK = @path 
            WITH REPLACE, RECOVERY, 
            {moveClause};
            
            ALTER DATABASE {quotedDbName} SET MULTI_USER;
        ";
                using (SqlCommand cmdRestore = new SqlCommand(sqlRestore, conn))
                {
                    cmdRestore.Parameters.AddWithValue("@path", backupFilePath);
                    // Zero means no time limit; a large restore can easily outlast the default
                    // 30-second command timeout.
                    cmdRestore.CommandTimeout = 0;
                    await cmdRestore.ExecuteNonQueryAsync();
                }
            }
        }
        #endregion


    }
}

/*
 * Reads and writes the ConfigKeyVal table of a SQLite database under ../conf, relative to the
 * working directory. Each public method opens its own connection and closes it before returning,
 * so no connection is shared between calls. Reads map rows to ConfigKeyVal objects by column name.
 * Writes go through YwBaseService.ExecuteNonQuery, which logs errors and returns 0 instead of
 * throwing. Update_ConfigKeyVal chains a read and a write: it looks the key up first and inserts a
 * new usable row when none exists.
 */
using net.Yw.cmlog.log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using com.rallarex.working.tool;

namespace com.rallarex.working.service
{
    /// <summary>
    /// One row of the ConfigKeyVal table; rows with usable 1 are the ones Get_ConfigKeyValList
    /// returns and MesContext loads.
    /// </summary>
    public class ConfigKeyVal
    {
        public int id { get; set; }
        public string selection { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public int usable { get; set; }
    }

    public class YwBaseService
    {
        static Log LOG = LogFactory.getLog(typeof(YwBaseService));
        protected SQLiteConnection open_conn(string name)
        {
            // The path is relative to the process working directory, so which file opens depends
            // on where the process starts; for example, name "mes_cfg.db" opens
            // ../conf/mes_cfg.db.
            string dbPath = "../conf/" + name;
            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
            // The caller receives an open connection and is responsible for closing it.
            m_dbConnection.Open();
            return m_dbConnection;
        }
        protected int ExecuteNonQuery(SQLiteConnection m_dbConnection, string sql)
        {
            return ExecuteNonQuery(m_dbConnection, sql, new SQLiteParameter[0]);
        }
        /// <summary>
        /// Closes the connection in finally, on success too, so callers pass a freshly opened
        /// connection and cannot use it afterwards. Returns the affected row count, or 0 after
        /// logging a failure, so 0 does not tell "no matching row" apart from an error.
        /// </summary>
        protected int ExecuteNonQuery(SQLiteConnection m_dbConnection, string sql, params SQLiteParameter[] parameters)
        {
            int ret_val = 0;
            try
            {
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                // A null array, which params allows when null is passed explicitly, adds no
                // parameters.
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                ret_val = command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LOG.warn("{0}", e);
            }
            finally
            {
                if (m_dbConnection != null)
                {
                    m_dbConnection.Close();
                }
            }
            return ret_val;
        }
    }

    public class ConfigKeyValService: YwBaseService
    {
        static Log LOG = LogFactory.getLog(typeof(ConfigKeyValService));
        public string db { get; set; }

        public ConfigKeyValService(string db)
        {
            this.db = db;
        }

        /**
         * 连接ConfigDB数据库
         */
        public SQLiteConnection open_conn()
        {
            return this.open_conn(db);
        }

        /**
         * 查询 ConfigKeyValList
         **/
        public List<ConfigKeyVal> Get_ConfigKeyValList()
        {
            // Unlike the write paths, errors here are not caught; for example, a missing table
            // throws to the caller.
            SQLiteConnection m_dbConnection = open_conn();
            // Only enabled rows are returned; the list is empty, not null, when none match.
            string sql = "select * from ConfigKeyVal WHERE usable = 1";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            SQLiteDataReader reader = command.ExecuteReader();

            List<ConfigKeyVal> ConfigKeyValList = new List<ConfigKeyVal>(0);
            while (reader.Read())
            {
                ConfigKeyVal cfgVal = new ConfigKeyVal();
                cfgVal.id = Convert.ToInt32(reader["id"]);
                cfgVal.selection = Convert.ToString(reader["selection"]);
                // Convert.ToString turns a NULL column value into an empty string.
                cfgVal.key = Convert.ToString(reader["key"]);
                cfgVal.value = Convert.ToString(reader["value"]);
                cfgVal.usable = reader["usable"] != null ? Convert.ToInt32(reader["usable"]) : 0;

                ConfigKeyValList.Add(cfgVal);
            }
            m_dbConnection.Close();
            return ConfigKeyValList;
        }

        /**
         * 查询 ConfigKeyValList
         **/
        public List<ConfigKeyVal> Get_ConfigKeyValByKey(string key)
        {
            SQLiteConnection m_dbConnection = open_conn();
            // Matches rows whatever their usable flag, so disabled keys are found too.
            string sql = "select * from ConfigKeyVal WHERE key = @key";
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.Parameters.AddWithValue("@key", key);
            SQLiteDataReader reader = command.ExecuteReader();

            List<ConfigKeyVal> ConfigKeyValList = new List<ConfigKeyVal>(0);
            while (reader.Read())
            {
                ConfigKeyVal cfgVal = new ConfigKeyVal();
                cfgVal.id = Convert.ToInt32(reader["id"]);
                cfgVal.selection = Convert.ToString(reader["selection"]);
                cfgVal.key = Convert.ToString(reader["key"]);
                cfgVal.value = Convert.ToString(reader["value"]);
                cfgVal.usable = reader["usable"] != null ? Convert.ToInt32(reader["usable"]) : 0;

                ConfigKeyValList.Add(cfgVal);
            }
            m_dbConnection.Close();
            return ConfigKeyValList;
        }

        /**
         * 新增一条 Config 数据
         **/
        public int Insert_ConfigKeyVal(string selection, string key, string val)
        {
            SQLiteConnection m_dbConnection = open_conn();
            // New rows are inserted enabled.
            string sql = "INSERT INTO ConfigKeyVal (selection,key,value,usable) VALUES (@selection,@key,@value,@usable)";
            return this.ExecuteNonQuery(m_dbConnection, sql,
                new SQLiteParameter("@selection", selection),
                new SQLiteParameter("@key", key),
                new SQLiteParameter("@value", val),
                new SQLiteParameter("@usable", "1"));
        }
        /**
         * 更新Config数据
         */
        public int Update_ConfigKeyVal(string key, string value)
        {
            // Uses the fixed default selection label, which only takes effect when the key is new
            // and a row is inserted.
            return Update_ConfigKeyVal("默认设置", key, value);
        }

        /**
         * 更新Config数据
         * 
         **/
        public int Update_ConfigKeyVal(string selection, string key, string value)
        {
            // For a key with no row at all, inserts an enabled row with the given selection.
            // Otherwise every row with this key gets the new value, while its selection and usable
            // flag stay as they are. For example, updating a disabled key changes its value, but
            // MesContext still will not load it until it is enabled.
            List<ConfigKeyVal> cfgVal = Get_ConfigKeyValByKey(key);
            if((cfgVal != null && cfgVal.Count == 0) || cfgVal == null)
            {
                return this.Insert_ConfigKeyVal(selection, key, value);
            }

            // The lookup above closed its own connection, so a separate connection is opened for
            // the write.
            SQLiteConnection m_dbConnection = open_conn();
            string sql = "Update ConfigKeyVal Set value = @value WHERE key = @key";
            return this.ExecuteNonQuery(m_dbConnection, sql,
                new SQLiteParameter("@value", value),
                new SQLiteParameter("@key", key));
        }
        /**
         * Enable or Disable
         **/
        public int Update_ConfigKeyUsable(string key, string usable)
        {
            // Inserts nothing: for a key with no row it changes nothing and returns 0.
            SQLiteConnection m_dbConnection = open_conn();
            string sql = "Update ConfigKeyVal Set usable = @usable WHERE key = @key";
            return this.ExecuteNonQuery(m_dbConnection, sql,
                new SQLiteParameter("@usable", usable),
                new SQLiteParameter("@key", key));
        }
    }
}

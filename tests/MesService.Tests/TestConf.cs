using System;
using System.Data.SQLite;
using System.IO;
using com.rallarex.working;
using Xunit;

// MesContext reads ../conf/mes_cfg.db from the working folder: the tests that change it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MesService.Tests
{
    static class TestConf
    {
        // A new folder with conf/mes_cfg.db made from conf/mes_cfg.sql; the working folder becomes its run/.
        public static string Use()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "conf"));
            Directory.CreateDirectory(Path.Combine(root, "run"));
            string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf", "mes_cfg.sql"));
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(root, "conf", "mes_cfg.db")))
            {
                conn.Open();
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
            // The working folder must be run/ so that ../conf/mes_cfg.db resolves to the database
            // just built in this folder.
            Directory.SetCurrentDirectory(Path.Combine(root, "run"));
            // This reload comes after the folder change so that the map is read from the new
            // database rather than one left by an earlier test.
            MesContext.Reload_ConfigKeyValMap();
            return root;
        }

        public static string NewFolder()
        {
            // The "N" format gives the Guid as bare hex digits, so every call gets a fresh, unused
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "mes-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

/*
 * Keeps an in-memory key/value copy of the usable rows of the ConfigKeyVal table in mes_cfg.db.
 * The copy is loaded on first read and replaced wholesale on reload. Writes go straight to the
 * database through ConfigKeyValService and leave the cached map alone. So a value set, enabled or
 * disabled here is seen by Get_ConfigValue only after Reload_ConfigKeyValMap runs.
 */
using com.rallarex.working.service;
using com.rallarex.working.tool;
using net.Yw.cmlog.log;
using System;
using System.Collections.Generic;

namespace com.rallarex.working
{
    public class MesContext
    {
        static Log LOG = LogFactory.getLog(typeof(MesContext));
        /// <summary>
        /// Null until the first Get_ConfigKeyValMap call; static, so every caller shares the same
        /// map.
        /// </summary>
        private static YwDict<String, String> cfgKeyVal = null;
        public static YwDict<String, String> Get_ConfigKeyValMap()
        {
            if (cfgKeyVal == null)
            {
                cfgKeyVal = new YwDict<String, String>();
                ConfigKeyValService cfgService = new ConfigKeyValService("mes_cfg.db");
                List<ConfigKeyVal> cfgList = cfgService.Get_ConfigKeyValList();
                if (cfgList != null)
                {
                    LOG.info("LoadConfigKeyVal ..");
                    foreach (ConfigKeyVal cfg in cfgList)
                    {
                        LOG.debug("{0} => {1}", cfg.key, cfg.value);
                        // Put replaces the value on a repeated key, so when two usable rows share
                        // a key the row read last wins.
                        cfgKeyVal.Put(cfg.key, cfg.value);
                    }
                }
            }
            return cfgKeyVal;
        }
        public static void Reload_ConfigKeyValMap()
        {
            // A new map is built rather than the old one cleared, so a caller still holding the
            // old map keeps the old values.
            cfgKeyVal = new YwDict<String, String>();

            ConfigKeyValService cfgService = new ConfigKeyValService("mes_cfg.db");
            List<ConfigKeyVal> cfgList = cfgService.Get_ConfigKeyValList();
            if (cfgList != null)
            {
                LOG.info("LoadConfigKeyVal ..");
                foreach (ConfigKeyVal cfg in cfgList)
                {
                    LOG.debug("{0} => {1}", cfg.key, cfg.value);
                    cfgKeyVal.Put(cfg.key, cfg.value);
                }
            }
        }
        public static string Get_ConfigValue(string key)
        {
            // Returns null when the key is absent, and that includes keys whose row is disabled.
            return Get_ConfigKeyValMap().Get(key);
        }
        /// <summary>
        /// Writes to the database only; the cached map keeps the old value until
        /// Reload_ConfigKeyValMap runs. Returns the affected row count, or 0 if the statement
        /// failed.
        /// </summary>
        public static int Set_ConfigValue(string selection, string key, string val)
        {
            ConfigKeyValService cfgService = new ConfigKeyValService("mes_cfg.db");
            return cfgService.Update_ConfigKeyVal(selection, key, val);
        }
        public static int Enable_ConfigValue(string key)
        { 
            ConfigKeyValService cfgService = new ConfigKeyValService("mes_cfg.db");
            // Setting usable to "1" makes the row load on the next reload; returns 0 when no row
            // has this key or the write failed.
            return cfgService.Update_ConfigKeyUsable(key, "1");
        }
        public static int Disable_ConfigValue(string key)
        {
            ConfigKeyValService cfgService = new ConfigKeyValService("mes_cfg.db");
            return cfgService.Update_ConfigKeyUsable(key, "0");
        }
    }
}

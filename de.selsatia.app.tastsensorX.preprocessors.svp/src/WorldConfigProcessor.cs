/*
 * Finds world configurations: each direct subfolder of a worlds directory that holds
 * SelsatiaAppWorld.xml is parsed into a WorldInfo and collected in WorldConfigs. A WorldInfo keeps
 * the folder of its config file, so relative paths inside the XML, such as the settings file,
 * resolve against that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    public class WorldInfo
    {
        private readonly string _directory;
        private readonly XDocument _worldConfig;

        public WorldInfo(string worldConfigFile)
        {
            _directory = Path.GetDirectoryName(worldConfigFile);
            // Throws on a missing or malformed file; SearchWorlds relies on this to skip that
            // world.
            _worldConfig = XDocument.Load(worldConfigFile);
        }

        public string GetMenuSettingsPath()
        {
            // Takes the first SettingsFile element anywhere in the file, and First throws
            // InvalidOperationException when there is none. Example:
            // worlds/alpha/SelsatiaAppWorld.xml naming menu.xml yields worlds/alpha/menu.xml.
            string settingsFileName = _worldConfig.Descendants("SettingsFile").First().Value;
            return Path.Combine(_directory, settingsFileName);
        }
    }

    public class WorldConfigProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const   string       WorldConfigFileName = "SelsatiaAppWorld.xml";
        private readonly string      _worldsDirectory;
        public List<WorldInfo>       WorldConfigs = new List<WorldInfo>();

        public WorldConfigProcessor(string worldsDirectory)
        {
            // A missing directory is only logged: WorldConfigs stays empty and SearchWorlds is not
            // run.
            if (!Directory.Exists(worldsDirectory))
            {
                Log.Error("WorldConfigProcessor worlds directory: " + worldsDirectory + "not existing");
                return;
            }
            _worldsDirectory = worldsDirectory;
            SearchWorlds();
        }

        /// <summary>
        /// Looks only one level deep: each direct subfolder containing SelsatiaAppWorld.xml becomes
        /// a world, and malformed files are logged and skipped.
        /// </summary>
        internal void SearchWorlds()
        {
            string[] dirs = Directory.GetDirectories(_worldsDirectory);
            foreach (string directory in dirs)
            {
                string worldConfigFile = Path.Combine(directory, WorldConfigFileName);
                if (File.Exists(worldConfigFile))
                {
                    try
                    {
                        var config = new WorldInfo(worldConfigFile);
                        WorldConfigs.Add(config);
                    }
                    catch (Exception)
                    {
                        Log.Error("Error while opening world config file " + worldConfigFile);
                    }
                }
            }
        }
    }
}

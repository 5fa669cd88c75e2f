/*
 * Builds the settings menu pages from a menu XML file. The constructor checks that the menu file
 * and both XSL templates exist, then loads the menu into MenuConfig, which later steps edit in
 * place. External menu files can append entries. GenerateSettings filters entries by device
 * configuration, substitutes the primary function choices, attaches temperature data to rtc menus
 * and numbers every menu, then writes one page per menu plus a main page listing them. Ids must be
 * assigned before any page is written, since both the page file names and the main page read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using selsatia.app.project2html.lib.util;
using log4net;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    internal class XmlSettingsProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal string         XslMenuTemplate;
        internal string         XslMainMenuTemplate;
        internal string         SettingsPath;
        /// <summary>
        /// Loaded once in the constructor and edited in place by every later step; nothing reloads
        /// it.
        /// </summary>
        internal XDocument      MenuConfig;
        internal XmlConfigProcessor ConfigProcessor;

        public XmlSettingsProcessor(string workingPath, string sourcePath, string configFile, XmlConfigProcessor configProcessor)
        {
            XslMenuTemplate = Path.Combine(sourcePath, "xsl", "settings", "settingsmenu.xsl");
            XslMainMenuTemplate = Path.Combine(sourcePath, "xsl", "settings", "settings.xsl");
            SettingsPath = Path.Combine(workingPath, "templates", "settings");
            ConfigProcessor = configProcessor;

            // sanity checks
            if (!File.Exists(configFile))
            {
                // All three checks run before anything is loaded or any folder is created, so a
                // missing input leaves no output directory behind.
                throw new FileNotFoundException("System menu config file : " + configFile + " not found!");
            }

            if (!File.Exists(XslMenuTemplate))
            {
                throw new FileNotFoundException("System menu xsl menu template file not found!");
            }

            if (!File.Exists(XslMainMenuTemplate))
            {
                throw new FileNotFoundException("System menu xsl main menu template file not found!");
            }

            // load system menu configuration
            MenuConfig = XDocument.Load(configFile);

            // create directories
            Directory.CreateDirectory(SettingsPath);
        }

        internal void AddExternalSettingsFiles(List<string> settingsMenuFiles)
        {
            foreach (string file in settingsMenuFiles)
            {
                AddExternalSettingsFile(file);
            }
        }

        public void AddExternalSettingsFile(string fullFileName)
        {
            // load system menu configuration
            XDocument config;
            try
            {
                config = XDocument.Load(fullFileName);
            }
            catch (Exception e)
            {
                Log.Error("Could not load external settings menu config file : " + fullFileName + " original error:/n"+ e.Message);
                return;
            }

            // Only files whose root is externalmenu are merged, and their child elements are
            // appended to the menu root in file order. A load failure or any other root is logged
            // and skipped without throwing.
            var externalMenu = config.Element("externalmenu");
            if (externalMenu != null)
            {
                // add menu entries
                MenuConfig.Elements().First().Add(externalMenu.Elements());

                // set onload attribute
                if (externalMenu.Attribute("onload") != null)
                {
                    string onload = string.Empty;
                    var    attr   = MenuConfig.Elements().First().Attribute("onload");
                    if (attr != null)
                    {
                       onload =  attr.Value;
                    }
                    // Joins onload handlers with "; ". An existing "a()" plus an external "b()"
                    // gives "a(); b()"; with no existing attribute the result is "; b()".
                    MenuConfig.Elements().First().SetAttributeValue("onload", onload + "; " + externalMenu.Attribute("onload").Value);
                }
            }
            else
            {
                Log.Error("Error in external settings menu config file : " + fullFileName + "did not find xml element \"externalmenu\" !");
            }
        }

        private ArrayList GeneratePrimaryFunctionSelection()
        {
            
            ArrayList pfselection = new ArrayList();
            // Each channel needs a Description/Language element with Index 0 plus Index and
            // ContainerIndex attributes; if any of these is missing, a NullReferenceException is
            // thrown.
            foreach (XElement channel in ConfigProcessor.GetPrimaryFunctionChannels())
            {
                // load pf name
                string channelname = channel.XPathSelectElement("./Description/Language[@Index = 0]").Value;

                // load index
                var index          = channel.Attribute("Index").Value;
                // Example: container 2, index 5 yields icon {{{2-5-list-functionsymbol}}} and
                // channelId 2_5, with the channel name as the item's text.
                var containerindex = channel.Attribute("ContainerIndex").Value;

                // String concat := messy!
                pfselection.Add(new XElement("menuItem", new XAttribute("type", "radiobuttonWithIcon"), new XAttribute("icon", "{{{" + containerindex + "-" + index + "-list-functionsymbol}}}"), new XAttribute("channelId", containerindex + "_" + index), channelname));
            }
            return pfselection;
        }


        internal void ApplyMenuFilters()
        {
            var deleteList = new List<string>();

            // Filter values are collected here and removed in one pass by FilterMenuElements.
            // Example: a DCS device without a weather station collects KNX and dcsOnly, since DCS
            // is neither TastsensorX nor KNX_TPUART_30.
            var configType = this.ConfigProcessor.GlobalConfigProcessor.GetDeviceBaseConfiguration();
            if (configType != XmlGlobalConfigProcessor.DeviceBaseConfiguration.TastsensorX && configType != XmlGlobalConfigProcessor.DeviceBaseConfiguration.KNX_TPUART_30)
                deleteList.Add("KNX");
            if (configType == XmlGlobalConfigProcessor.DeviceBaseConfiguration.DCS &&
                !ConfigProcessor.GlobalConfigProcessor.HasWeatherStation())
                deleteList.Add("dcsOnly");
            // Calibration entries are filtered when the temperature configuration has no
            // CalibrateRoomTemperature element, or when any of them has Enable set to false; with
            // no temperature configuration they stay.
            if (this.ConfigProcessor.GetTemperatureConfiguration() != null)
            {
                IEnumerable<XElement> elements = this.ConfigProcessor.GetTemperatureConfiguration().Elements("CalibrateRoomTemperature");
                if (elements.Any())
                {
                    IEnumerable<XElement> disabledElements = elements.Where(ele => (String)ele.Attribute("Enable") == "false");
                    if (disabledElements.Any())
                        deleteList.Add("CalibrateRoomTemperature");
                }
                else
                    deleteList.Add("CalibrateRoomTemperature");
            }

            FilterMenuElements(deleteList);
        }

        internal void FilterMenuElements(List<String> filterValues)
        {
            // Matches menu and menuItem elements at any depth whose filterValue is in the list;
            // removing one also removes everything nested inside it.
            IEnumerable<XElement> filteredMenus = from menu in this.MenuConfig.XPathSelectElements("//menu | //menuItem")
                                                  where menu.Attribute("filterValue") != null && filterValues.Contains(menu.Attribute("filterValue").Value)
                                                  select menu;
            // The query is lazy, so the log loop and the removal each evaluate it again; Remove
            // takes a snapshot of the matches before detaching them.
            foreach (XElement ele in filteredMenus)
                XmlSettingsProcessor.Log.Info("removing" + ele.Attribute("title"));
            // remove all elements which contain a filterValue of the list
            filteredMenus.Remove();
        }
        public void GenerateSettings(IndividualizationProcessor individualizationProcessor, string individualisationOutFile)
        {
            // fill menus
            ApplyMenuFilters();

            // render primary function selection
            ReplaceElement("PrimaryFunction", GeneratePrimaryFunctionSelection());

            // Runs after filtering, so rtc menus that were removed get no temperature data.
            foreach (var element in MenuConfig.Descendants("menu"))
            {
                if ((string)element.Attribute("function") == "rtc")
                {
                    AddTemperatureTag(element);
                }
            }

            // assign unique ids to every menu
            InsertIdAttributes(MenuConfig);
            // generate pages from config file
            foreach (var element in MenuConfig.Descendants("menu"))
            {
                // Each menu is rendered on its own page together with its nested items, and the
                // file name comes from its id, for example menuPage_0.xhtml.
                XslTransform.TransformXElement(XslMenuTemplate, element, Path.Combine(SettingsPath, element.Attribute("id").Value + ".xhtml"));
            }

            // generate submenu overlay
            CreateSettingsOverlay(MenuConfig);

            // generate settings visualization for reset to user-individualisation
            if (individualizationProcessor != null)
            {
                // An optional step: callers without individualisation pass null, and then only the
                // settings pages are produced.
                individualizationProcessor.WriteFolderStructure(individualisationOutFile);
            }
        }

        public XElement AddTemperatureTag(XElement element)
        {
            // Reads GetRtcConfiguration; when it returns null, the menu is returned unchanged.
            XElement temperatureConfiguration = ConfigProcessor.GetRtcConfiguration();
            if (temperatureConfiguration != null)
            {
                // XPathSelectElement returns only the first internal or external temperature data
                // point. With no match, Add receives null, which LINQ to XML ignores, so an empty
                // temperature element results.
                XElement temperatures = temperatureConfiguration.XPathSelectElement("//Temperatures/Temperature/DataPoints/DataPoint[@Name='InternalTemperature' or @Name='ExternalTemperature']");
                var temperatureElement = new XElement("temperature");
                temperatureElement.Add(temperatures);

                // Only the menu's first direct menuItem child receives the temperature element.
                var menuItem = element.Element("menuItem");
                if (menuItem != null)
                {
                    menuItem.Add(temperatureElement);
                }
            }
            return element;
        }
        private void ReplaceElement(string targetElement, ArrayList replacement)
        {
            // Only the first element with that name anywhere in the menu is replaced, by all
            // generated items in order; if there is none, the selection is dropped.
            XElement node = MenuConfig.XPathSelectElement("//" + targetElement);
            if (node != null)
            {
                node.ReplaceWith(replacement);
            }
        }
        private void CreateSettingsOverlay(XDocument menuConfig)
        {
            // Lists each menu id in document order for the main settings page; for example, three
            // menus give menu children menuPage_0 to menuPage_2.
            var mainMenu = new XElement("MainMenu", String.Empty);
            foreach (var element in menuConfig.Descendants("menu"))
            {
                mainMenu.Add(new XElement("menu", element.Attribute("id").Value));
            }

            // transform and write config to xhtml
            string outputHtml = Path.Combine(SettingsPath, "settings.xhtml");
            XslTransform.TransformXElement(XslMainMenuTemplate, mainMenu, outputHtml);
        }

        internal static void InsertIdAttributes(XDocument menuConfig)
        {
            // Numbers menus in document order starting at 0, so nested menus are counted too; each
            // pass counts and walks the descendants again.
            for (int i = 0; i < menuConfig.Descendants("menu").Count(); i++)
            {
                var    element   = menuConfig.Descendants("menu").ElementAt(i);
                element.Add(new XAttribute("id", "menuPage_" + i));
            }
        }
    }
}

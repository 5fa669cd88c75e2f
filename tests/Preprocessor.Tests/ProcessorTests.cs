/*
 * Exercises the preprocessor's classes against small projects built from XML strings and against
 * the shared example project. Channel and Container compose project markup. Config writes it with
 * a room temperature control channel and a TemperatureConfiguration, then loads it with an
 * optional global config. ExampleWithHome repeats Program's step of appending the home container.
 * Each test runs one or two processors and checks file names, index orders and text in the written
 * pages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using de.selsatia.app.tastsensorX.preprocessors.svp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Preprocessor.Tests
{
    public class ProcessorTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into its own folder.
        /// </summary>
        private readonly string _folder = TestFiles.NewFolder();

        private static string Channel(string index, string type = "Switch", bool topView = false)
        {
            // The FunctionSymbol Id equals the channel index, so channel 13's symbol source is
            // gc4_grid_13.svg. The type argument becomes the last part of the TypeURN.
            return "<Channel TypeURN=\"de.selsatia.schema.channels." + type + "\" Index=\"" + index + "\" TopView=\"" + (topView ? "true" : "false") +
                   "\"><Description><Language Index=\"0\">Channel " + index + "</Language></Description><FunctionSymbol Enable=\"true\" Id=\"" + index + "\"/></Channel>";
        }

        private static string Container(string index, bool topView, params string[] channels)
        {
            // Every container gets symbol Id 9 and the description Room <index>.
            return "<Container Index=\"" + index + "\" TopView=\"" + (topView ? "true" : "false") + "\"><Description><Language Index=\"0\">Room " + index +
                   "</Language></Description><Symbol Enable=\"true\" Id=\"9\"/><Channels>" + string.Concat(channels) + "</Channels></Container>";
        }

        private XmlConfigProcessor Config(string globalConfig, params string[] containers)
        {
            // The World channel under the root, with Index rtc, is what GetRtcConfiguration finds.
            string project = TestFiles.Write(_folder, "project.xml", "<Project>" + string.Concat(containers) +
                "<Channel TypeURN=\"de.selsatia.schema.channels.World\" Index=\"rtc\"><Temperatures><Temperature><DataPoints><DataPoint Name=\"InternalTemperature\"/></DataPoints></Temperature></Temperatures></Channel>" +
                "<TemperatureConfiguration><CalibrateRoomTemperature Enable=\"false\"/></TemperatureConfiguration></Project>");
            // A null globalConfig passes a null path, so the global config falls back to its
            // defaults.
            return new XmlConfigProcessor(project, new XmlGlobalConfigProcessor(globalConfig == null ? null : TestFiles.Write(_folder, "global.json", globalConfig)));
        }

        private static XmlConfigProcessor ExampleWithHome()
        {
            var config = new XmlConfigProcessor(TestFiles.ExampleProject, new XmlGlobalConfigProcessor(TestFiles.ExampleGlobalConfig));
            config.ConfigDoc.Root.Add(new XmlTopViewProcessor(config).GenerateTopview());
            return config;
        }

        /// <summary>
        /// Returns the Channel indexes in document order, so assertions compare orders, not only
        /// members.
        /// </summary>
        private static List<string> ChannelIndexes(XElement container)
        {
            return container.Element("Channels").Elements("Channel").Select(c => c.Attribute("Index").Value).ToList();
        }

        [Fact]
        public void GlobalConfig_ReadsTheFileAndFallsBackToDefaults()
        {
            // Both flags set to false and the base configuration dcs make a device that has TKS
            // only and is described as TKS.
            var global = new XmlGlobalConfigProcessor(TestFiles.Write(_folder, "dcs.json", "{\"WEATHER\":\"false\", \"DCS\":\"false\", \"DeviceBaseConfiguration\":\"dcs\", \"selectedLanguage\":\"en\"}"));
            Assert.Equal("en", global.CurrentLanguage);
            Assert.True(global.HasTks());
            Assert.True(global.HasTksOnly());
            Assert.Equal("TKS", global.GetDeviceBaseConfigDescription());

            // A missing file, invalid JSON, blank text and a JSON array must all give the same
            // defaults.
            foreach (string file in new[] { Path.Combine(_folder, "missing.json"), TestFiles.Write(_folder, "bad.json", "{ not json"),
                TestFiles.Write(_folder, "blank.json", " \n"), TestFiles.Write(_folder, "array.json", "[\"en\"]") })
            {
                var defaults = new XmlGlobalConfigProcessor(file);
                Assert.Equal("de", defaults.CurrentLanguage);
                Assert.True(defaults.HasTks() && defaults.HasWeatherStation());
                Assert.Equal(XmlGlobalConfigProcessor.DeviceBaseConfiguration.Default, defaults.GetDeviceBaseConfiguration());
                Assert.Null(defaults.GetDeviceBaseConfigDescription());
            }
        }

        [Fact]
        public void IndividualisationImporter_AnswersForTheSavedLayout()
        {
            // Container top lists channels 1 and 2, and channel 3 appears only in its topView
            // list.
            var importer = new IndividualisationImporter(TestFiles.Write(_folder, "userdata.json",
                "{\"containers\":[{\"index\":\"top\",\"topView\":[\"3\"],\"channels\":[{\"index\":\"1\"},{\"index\":\"2\"}]}]}"));

            Assert.True(importer.Exists("top", "2"));
            // Channel 3 is known only through topView, so Exists is false while IsTopView is true.
            // A container the file does not name answers false.
            Assert.False(importer.Exists("top", "3"));
            Assert.True(importer.IsTopView("top", "3"));
            Assert.False(importer.IsTopView("1", "3"));
            // A missing file, or no file at all, gives no data and no matches.
            Assert.False(new IndividualisationImporter(Path.Combine(_folder, "missing.json")).DataAvailable());
            Assert.False(new IndividualisationImporter().Exists("top", "1"));
        }

        [Fact]
        public void SortDocument_KeepsAWrittenStructureAndFollowsASwap()
        {
            var config = ExampleWithHome();
            string json = Path.Combine(_folder, "individualisation.json");
            // Writing the current structure and then sorting by it must leave every order
            // unchanged, with no errors.
            new IndividualizationProcessor(config).WriteFolderStructure(json);
            List<string> home = ChannelIndexes(config.GetContainer("top"));

            var sorter = new XmlSortDocument(config.ConfigDoc.Root);
            var importer = new IndividualisationImporter(json);
            sorter.Sort(importer.getElements("topView"), importer.getElements("containers"));
            Assert.Equal(0, sorter.numberOfErrors());
            Assert.Equal(home, ChannelIndexes(config.GetContainer("top")));
            Assert.Equal(new[] { "1", "2", "3" }, ChannelIndexes(config.GetContainer("1")));

            JObject saved = JObject.Parse(File.ReadAllText(json));
            // After the swap the home order is 1, rtr, tks, weather, 1-1, so the example's home
            // list before it is 1-1, rtr, tks, weather, 1.
            Swap((JArray) saved["topView"], 0, 4);
            // Swapping the first two channels of container 1 turns 1, 2, 3 into 2, 1, 3.
            Swap((JArray) saved["containers"][0]["channels"], 0, 1);
            File.WriteAllText(json, saved.ToString());
            importer = new IndividualisationImporter(json);
            sorter.Sort(importer.getElements("topView"), importer.getElements("containers"));
            Assert.Equal(new[] { "1", "rtr", "tks", "weather", "1-1" }, ChannelIndexes(config.GetContainer("top")));
            Assert.Equal(new[] { "2", "1", "3" }, ChannelIndexes(config.GetContainer("1")));
        }

        private static void Swap(JArray array, int first, int second)
        {
            JToken token = array[first];
            array[first] = array[second];
            array[second] = token;
        }

        [Fact]
        public void ConfigChangeResult_MergesFlagsPerChannel()
        {
            var result = new ConfigChangeResult();
            Assert.False(result.HasChanged());

            // Two adds for container 2, channel 7 merge into one item whose Type is TopView | Urn.
            result.Add(2, "7", ChannelChangeType.TopView);
            result.Add(2, "7", ChannelChangeType.Urn);
            // Deleted and Added on one channel together set neither IsChannelsBeenDeleted nor
            // IsChannelsBeenAdded. A lone Deleted later does set the first.
            result.Add(3, "7", ChannelChangeType.Deleted | ChannelChangeType.Added);

            Assert.True(result.HasChanged());
            Assert.False(result.IsChannelsBeenDeleted || result.IsChannelsBeenAdded);
            ChannelChangeItem item = Assert.Single(result.ChannelsWithChangedTopView);
            Assert.Equal(ChannelChangeType.TopView | ChannelChangeType.Urn, item.Type);
            Assert.Equal(57, item.TimerCount);
            // The home view index joins container and channel index with a hyphen.
            Assert.Equal("2-7", item.GetTopViewIndex());
            // Urn | Added matches both items: the merged 2-7 through Urn and 3-7 through Added.
            // None matches no item.
            Assert.Equal(2, result.GetChannels(ChannelChangeType.Urn | ChannelChangeType.Added).Count);
            Assert.Empty(result.GetChannels(ChannelChangeType.None));

            result.Add(4, "1", ChannelChangeType.Deleted);
            Assert.True(result.IsChannelsBeenDeleted);
        }

        [Fact]
        public void WorldConfigProcessor_FindsWorldsAndTheirMenus()
        {
            // Only a SelsatiaAppWorld.xml that parses counts, so the broken one and the
            // differently named file are skipped. The menu path resolves against the world's own
            // folder.
            TestFiles.Write(_folder, Path.Combine("weather", "SelsatiaAppWorld.xml"), "<World><SettingsFile>menu.xml</SettingsFile></World>");
            TestFiles.Write(_folder, Path.Combine("broken", "SelsatiaAppWorld.xml"), "<World>");
            TestFiles.Write(_folder, Path.Combine("other", "world.xml"), "<World/>");

            var worlds = new WorldConfigProcessor(_folder);

            Assert.Equal(Path.Combine(_folder, "weather", "menu.xml"), Assert.Single(worlds.WorldConfigs).GetMenuSettingsPath());
            // A folder that does not exist gives no worlds and no exception.
            Assert.Empty(new WorldConfigProcessor(Path.Combine(_folder, "missing")).WorldConfigs);
        }

        [Fact]
        public void TopView_FillsTheHomeViewInOrderAndClearsWhatDoesNotFit()
        {
            // Both containers and both channels of container 1 are marked for the home view.
            string[] containers = { Container("1", true, Channel("1", topView: true), Channel("2", topView: true)), Container("2", true) };
            var config = Config(null, containers);

            // With room for 6, channel 1-1 comes first, then rtr, tks and weather, then containers
            // 1 and 2. Channel 1-2 does not fit and loses its TopView flag.
            XElement top = new XmlTopViewProcessor(config, 6).GenerateTopview();

            Assert.Equal(new[] { "1-1", "rtr", "tks", "weather", "1", "2" }, ChannelIndexes(top));
            Assert.Equal(new[] { "true", "false" }, config.GetContainer("1").Descendants("Channel").Select(c => c.Attribute("TopView").Value));
            // The home view renames the RTC channel from rtc to rtr in the document itself.
            Assert.Equal("rtr", config.GetRtcConfiguration().Attribute("Index").Value);

            // A fresh document is needed because the first run cleared flags in place.
            config = Config(null, containers);
            // With room for 4, rtr, tks and weather take three places and container 1 the last.
            // Container 2 and both channels are then cleared.
            Assert.Equal(new[] { "rtr", "tks", "weather", "1" }, ChannelIndexes(new XmlTopViewProcessor(config, 4).GenerateTopview()));
            Assert.Equal(new[] { "true", "false" }, config.ConfigDoc.Root.Elements("Container").Select(c => c.Attribute("TopView").Value));
            Assert.Equal(new[] { "false", "false" }, config.GetContainer("1").Descendants("Channel").Select(c => c.Attribute("TopView").Value));
        }

        [Fact]
        public void ContainerProcessor_WritesThePagesAndRecordsTheImages()
        {
            // Thirteen Switch channels plus channel 14 of type Blind, which gets no tile page from
            // the test stylesheets.
            string[] channels = Enumerable.Range(1, 13).Select(i => Channel(i.ToString())).Concat(new[] { Channel("14", "Blind") }).ToArray();
            var config = Config(null, Container("5", true, channels));
            string templates = Path.Combine(_folder, "templates");

            new XmlContainerProcessor(config, _folder, TestFiles.SourcePath).ProcessContainers();

            XElement tileView = XDocument.Load(Path.Combine(templates, "tile_view_5.xhtml")).Descendants().First(e => (string) e.Attribute("class") == "Container");
            // Only the 13 Switch channels count. The last of 3 pages carries data-slide 2, so
            // slides count from 0.
            Assert.Equal("13", tileView.Attribute("data-elementcount").Value);
            Assert.Equal("3", tileView.Attribute("data-pagecount").Value);
            Assert.Equal("2", tileView.Elements().Last().Attribute("data-slide").Value);
            string listView = File.ReadAllText(Path.Combine(templates, "list_view_5.xhtml"));
            // List entries point at list_<container>_<index>.xhtml for every written channel.
            Assert.All(Enumerable.Range(1, 13), i => Assert.Contains("data-filename=\"list_5_" + i + ".xhtml\"", listView));
            Assert.Contains("Channel 13", File.ReadAllText(Path.Combine(templates, "detail_5_13.xhtml")));
            Assert.False(File.Exists(Path.Combine(templates, "tile_5_14.xhtml")));
            Assert.True(File.Exists(Path.Combine(templates, "container_detail_5.xhtml")) && File.Exists(Path.Combine(templates, "container_tile_5.xhtml")));

            var images = XDocument.Load(Path.Combine(templates, "images.xml")).Root.Elements("image").ToList();
            // Container 5, channel 13 in the tile view comes from gc4_grid_13.svg, with width
            // equal to height.
            XElement image = images.Single(i => i.Attribute("targetFilename").Value == "5-13-tile-functionsymbol.png");
            Assert.Equal("gc4_grid_13.svg", image.Attribute("sourceFilename").Value);
            Assert.Equal(image.Attribute("width").Value, image.Attribute("height").Value);
            Assert.Contains(images, i => i.Attribute("targetFilename").Value == "5-13-list-functionsymbol_down.png" && i.Attribute("sourceFilename").Value == "gc4_grid_13_down.svg");
            // The container's own symbol is recorded under the top- prefix.
            Assert.Contains(images, i => i.Attribute("targetFilename").Value == "top-5-detail-functionsymbol.png");
        }

        [Fact]
        public void WorldsProcessor_WritesOnlyTheWorldsTheDeviceHas()
        {
            // With weather and DCS off, rtc_modes.xhtml is the only world page written.
            var config = Config("{\"WEATHER\":\"false\", \"DCS\":\"false\"}", Container("1", false));

            new SelsatiaWorldsProcessor(config, _folder, TestFiles.SourcePath).ProcessSelsatiaWorlds();

            Assert.Equal(new[] { "rtc_modes.xhtml" }, Directory.GetFiles(Path.Combine(_folder, "templates")).Select(Path.GetFileName));
        }

        [Fact]
        public void KeyboardProcessor_WritesAPagePerLayoutAndNeedsOne()
        {
            new XmlKeyboardProcessor(_folder, TestFiles.SourcePath).GenerateKeyboard();

            Assert.Contains(">q</button>", File.ReadAllText(Path.Combine(_folder, "templates", "keyboard", "keyboard_de.xhtml")));
            Directory.CreateDirectory(Path.Combine(_folder, "xsl"));
            // A source folder holding only an empty xsl directory makes the constructor throw
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new XmlKeyboardProcessor(_folder, _folder));
        }

        [Fact]
        public void OverlayPopupAndStatusbar_ShowTheTemperatureConfiguration()
        {
            // Channels 1 and 2 enable PrimaryFunction, the second in upper case, and channel 3 has
            // none.
            var config = Config("{\"DeviceBaseConfiguration\":\"TastsensorX\"}", Container("1", false,
                Channel("1").Replace("</Channel>", "<PrimaryFunction Enable=\"true\"/></Channel>"),
                Channel("2").Replace("</Channel>", "<PrimaryFunction Enable=\"TRUE\"/></Channel>"), Channel("3")));
            var overlays = new XmlOverlayProcessor(_folder, TestFiles.SourcePath, config);

            overlays.generateBlackTransitionOverlay();
            overlays.generateOverlay();
            overlays.GeneratePfOverlays();
            new XmlPopupProcessor(_folder, TestFiles.SourcePath, config).GeneratePopupBar();
            new XmlStatusbarProcessor(_folder, TestFiles.SourcePath, config).GenerateStatusBar();

            string templates = Path.Combine(_folder, "templates");
            // One primary-function overlay per enabled channel, named by container and channel
            // index, so the upper-case flag counts as enabled.
            Assert.Equal(new[] { "black_transition.xhtml", "overlay.xhtml", "primary_function_1_1.xhtml", "primary_function_1_2.xhtml" },
                Directory.GetFiles(Path.Combine(templates, "overlays")).Select(Path.GetFileName).OrderBy(f => f));
            string primaryFunction = File.ReadAllText(Path.Combine(templates, "overlays", "primary_function_1_2.xhtml"));
            Assert.Contains("Channel 2", primaryFunction);
            // The TastsensorX base configuration is described as KNX in the page.
            Assert.Contains("<div class=\"DeviceBaseConfigDescription\">KNX</div>", primaryFunction);
            Assert.Contains("DeviceBaseConfigDescription", File.ReadAllText(Path.Combine(templates, "statusbar", "statusbar.xhtml")));
            Assert.Contains("CalibrateRoomTemperature", File.ReadAllText(Path.Combine(templates, "popup.xhtml")));
            // The description reaches the pages but is not written into the shared project
            // document.
            Assert.DoesNotContain("DeviceBaseConfigDescription", config.ConfigDoc.ToString());
        }

        [Fact]
        public void SettingsProcessor_FiltersByDevice()
        {
            // Each global config maps to the filterValue entries that must be gone after
            // filtering. An empty config leaves only dcsOnly, and DCS with weather off leaves
            // none.
            var expected = new Dictionary<string, string[]>
            {
                { "{}", new[] { "KNX", "CalibrateRoomTemperature" } },
                { "{\"DeviceBaseConfiguration\":\"TastsensorX\"}", new[] { "CalibrateRoomTemperature" } },
                { "{\"DeviceBaseConfiguration\":\"KNX_TPUART_30\"}", new[] { "CalibrateRoomTemperature" } },
                { "{\"DeviceBaseConfiguration\":\"DCS\", \"WEATHER\":\"false\"}", new[] { "KNX", "dcsOnly", "CalibrateRoomTemperature" } }
            };
            string[] all = { "KNX", "dcsOnly", "CalibrateRoomTemperature" };

            foreach (var device in expected)
            {
                var settings = new XmlSettingsProcessor(_folder, TestFiles.SourcePath, Path.Combine(TestFiles.SourcePath, "systemmenu.xml"), Config(device.Key, Container("1", false)));
                settings.ApplyMenuFilters();
                var left = settings.MenuConfig.Descendants().Select(e => (string) e.Attribute("filterValue")).Where(v => v != null);
                Assert.Equal(all.Except(device.Value), left);
            }
        }

        [Fact]
        public void SettingsProcessor_WritesThePagesWithExternalMenusAndTheFolderStructure()
        {
            var config = ExampleWithHome();
            var settings = new XmlSettingsProcessor(_folder, TestFiles.SourcePath, Path.Combine(TestFiles.SourcePath, "systemmenu.xml"), config);
            string external = TestFiles.Write(_folder, "external.xml", "<externalmenu onload=\"world.init()\"><menu title=\"World menu\"><menuItem title=\"World item\"/></menu></externalmenu>");
            // The test also passes a file with a plain menu root and a missing path. The onload
            // check below shows only the externalmenu file's handler is added.
            settings.AddExternalSettingsFiles(new List<string> { external, TestFiles.Write(_folder, "notamenu.xml", "<menu/>"), Path.Combine(_folder, "missing.xml") });
            string json = Path.Combine(_folder, "templates", "individualisation.json");

            settings.GenerateSettings(new IndividualizationProcessor(config), json);

            // The external menu's onload is appended to the system menu's with "; " between them.
            Assert.Equal("settings.init(); world.init()", settings.MenuConfig.Root.Attribute("onload").Value);
            string pages = Path.Combine(_folder, "templates", "settings");
            Assert.Contains("World item", File.ReadAllText(Path.Combine(pages, "menuPage_3.xhtml")));
            string primaryFunctions = File.ReadAllText(Path.Combine(pages, "menuPage_1.xhtml"));
            // Primary-function entries name the list symbol as a triple-brace placeholder and use
            // container_channel as the channel id.
            Assert.Contains("data-icon=\"{{{1-1-list-functionsymbol}}}\" data-channelid=\"1_1\">Ceiling light<", primaryFunctions);
            Assert.Contains("data-name=\"InternalTemperature\"", File.ReadAllText(Path.Combine(pages, "menuPage_2.xhtml")));
            Assert.Equal(4, XDocument.Load(Path.Combine(pages, "settings.xhtml")).Descendants().Count(e => (string) e.Attribute("class") == "menu"));
            // The folder structure written during settings generation can be read back by the
            // importer.
            Assert.True(new IndividualisationImporter(json).Exists("1", "3"));
        }
    }
}

/*
 * Runs the preprocessor's entry point end to end against the shipped example project and checks
 * the files it leaves in a fresh temporary folder. The first test checks the generated pages, a
 * single primary-function overlay, the individualisation JSON, the sprite sheet and its CSS rules.
 * The second test also passes a saved layout and a worlds folder, then checks the channel order
 * and that the world's menu text reaches a settings page. The last test checks that a short
 * argument list gives a nonzero exit code.
 */
using System.IO;
using System.Linq;
using de.selsatia.app.tastsensorX.preprocessors.svp;
using Xunit;

namespace Preprocessor.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own empty
        /// folder.
        /// </summary>
        private readonly string _folder = TestFiles.NewFolder();

        [Fact]
        public void Start_TurnsTheExampleIntoPagesAndSprites()
        {
            string output = Path.Combine(_folder, "out");

            // Arguments are the output folder, source folder, project file and global config, in
            // that order; 0 means success.
            Assert.Equal(0, Program.Main(new[] { output, TestFiles.SourcePath, TestFiles.ExampleProject, TestFiles.ExampleGlobalConfig }));

            string templates = Path.Combine(output, "templates");
            string[] pages =
            {
                "tile_view_top", "detail_view_top", "list_view_top", "tile_view_1", "detail_view_1", "list_view_1", "tile_view_2", "detail_view_2", "list_view_2",
                "container_detail_1", "container_tile_1", "tks_view", "weather_view", "rtc_modes", "keyboard/keyboard_de", "popup", "statusbar/statusbar",
                "overlays/black_transition", "overlays/overlay", "overlays/primary_function_1_1", "settings/menuPage_2", "settings/settings"
            };
            Assert.All(pages, page => Assert.True(File.Exists(Path.Combine(templates, page + ".xhtml")), page));
            // Exactly one file starts with primary_function, so only primary_function_1_1 is
            // produced.
            Assert.Single(Directory.GetFiles(Path.Combine(templates, "overlays"), "primary_function_*"));
            Assert.True(File.Exists(Path.Combine(templates, "individualisation.json")));
            Assert.True(File.Exists(Path.Combine(output, "img", "sprites.png")));
            string[] css = File.ReadAllLines(Path.Combine(output, "css", "sprites.css"));
            Assert.Contains(css, rule => rule.StartsWith(".sprite_top-1-1-tile-functionsymbol {"));
            Assert.Contains(css, rule => rule.StartsWith(".sprite_1-2-detail-statusring_50 {"));
            // Only the packed sheet stays in img; the individual sprite images are not left next
            // to it.
            Assert.Single(Directory.GetFiles(Path.Combine(output, "img")));
        }

        [Fact]
        public void Start_FollowsTheSavedLayoutAndTheWorldsMenus()
        {
            // The saved layout puts container 1 in the top view and lists only channel 3 for it.
            string userdata = TestFiles.Write(_folder, "userdata.json",
                "{\"topView\":[{\"containerId\":\"1\"}],\"containers\":[{\"index\":\"1\",\"channels\":[{\"index\":\"3\"}]}]}");
            string worlds = Path.Combine(_folder, "worlds");
            // The world descriptor names its settings file, which sits next to it in the same
            // world subfolder.
            TestFiles.Write(worlds, Path.Combine("garden", "SelsatiaAppWorld.xml"), "<World><SettingsFile>menu.xml</SettingsFile></World>");
            TestFiles.Write(worlds, Path.Combine("garden", "menu.xml"), "<externalmenu><menu title=\"Garden\"><menuItem title=\"Sprinkler\"/></menu></externalmenu>");
            string output = Path.Combine(_folder, "out");

            Assert.Equal(0, Program.Main(new[] { output, TestFiles.SourcePath, TestFiles.ExampleProject, TestFiles.ExampleGlobalConfig, userdata, worlds }));

            string tileView = File.ReadAllText(Path.Combine(output, "templates", "tile_view_1.xhtml"));
            // Channel 3 is listed in the saved layout, so its tile comes before tile 1 in the
            // generated view.
            Assert.True(tileView.IndexOf("tile_1_3.xhtml") < tileView.IndexOf("tile_1_1.xhtml"));
            Assert.Contains(Directory.GetFiles(Path.Combine(output, "templates", "settings")), page => File.ReadAllText(page).Contains("Sprinkler"));
        }

        [Fact]
        public void Start_WithTooFewArgumentsFails()
        {
            // Only two of the four required arguments are given.
            Assert.NotEqual(0, Program.Main(new[] { _folder, TestFiles.SourcePath }));
        }
    }
}

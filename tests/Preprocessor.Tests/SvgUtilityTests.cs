/*
 * Tests SvgUtility.SvgUtility, which renders SVG files to PNG through a converter adapter loaded
 * at run time, prepares conversion entries, and packs the results into a sprite sheet with a CSS
 * file. Each test writes tiny SVGs into its own temporary folder. NewUtility loads the adapter and
 * asserts that the load worked, so conversions always run with an adapter. Entries are string
 * dictionaries with sourceFilename, targetFilename, width and height, plus an optional repeating
 * key. Image sizes are read straight from the PNG header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Preprocessor.Tests
{
    public class SvgUtilityTests
    {
        private readonly string _folder = TestFiles.NewFolder();

        /// <summary>
        /// The adapter is expected next to the test assembly in the build output.
        /// </summary>
        private static readonly string AdapterAssembly = Path.Combine(AppContext.BaseDirectory, "RsvgConverterAdapter.dll");

        /// <summary>
        /// The optional second argument is a folder of ready-made PNGs; the sprite test uses it to
        /// supply a nine-slice image.
        /// </summary>
        private SvgUtility.SvgUtility NewUtility(string existingPngPath = null)
        {
            var utility = new SvgUtility.SvgUtility(_folder, existingPngPath);
            Assert.True(utility.InitWithAdapter(AdapterAssembly));
            return utility;
        }

        private string Svg(string name, string width, string height)
        {
            return TestFiles.Write(_folder, name,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + width + "\" height=\"" + height + "\"><rect width=\"10\" height=\"10\" fill=\"red\"/></svg>");
        }

        /// <summary>
        /// A PNG starts with an 8-byte signature followed by the IHDR length and type (4 bytes
        /// each), so the big-endian width sits at bytes 16 to 19 and the height at 20 to 23.
        /// </summary>
        private static int[] PngSize(string file)
        {
            byte[] header = File.ReadAllBytes(file);
            return new[] { (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19], (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23] };
        }

        private static IDictionary<string, string> Entry(string source, string target, string repeating = null)
        {
            // Every entry asks for 40×20 pixels unless a test changes it.
            var entry = new Dictionary<string, string> { { "sourceFilename", source }, { "targetFilename", target }, { "width", "40" }, { "height", "20" } };
            if (repeating != null)
            {
                entry.Add("repeating", repeating);
            }
            return entry;
        }

        [Fact]
        public void InitWithAdapter_LoadsTheAdapterAndRefusesAMissingFile()
        {
            var utility = new SvgUtility.SvgUtility(_folder);
            // Without a loaded adapter, Convert returns false instead of throwing.
            Assert.False(utility.Convert(Svg("a.svg", "10", "10"), 10, 10));
            // A missing adapter file gives false and does not stop a later valid load.
            Assert.False(utility.InitWithAdapter(Path.Combine(_folder, "missing.dll")));
            Assert.True(utility.InitWithAdapter(AdapterAssembly));
        }

        [Fact]
        public void Convert_TakesTheSizeFromTheSvgAndKeepsTheLimit()
        {
            var utility = NewUtility();
            string source = Svg("icon.svg", "200px", "100");
            string target = Path.Combine(_folder, "icon50.png");

            // Only the width is given; the SVG is 200px by 100, so the height keeps the ratio: 50
            // × 100 / 200 = 25. Both the px suffix and a bare number are accepted.
            Assert.True(utility.Convert(new Dictionary<string, string> { { "sourceFilename", source }, { "targetFilename", target }, { "width", "50" } }));
            Assert.Equal(new[] { 50, 25 }, PngSize(target));

            // Without a target name the PNG is written beside the source as width x height, an
            // underscore and the source name, here 32x16_icon.png.
            Assert.True(utility.Convert(source, 32, 16));
            Assert.Equal(new[] { 32, 16 }, PngSize(Path.Combine(_folder, "32x16_icon.png")));

            // A width of 4049 is over the size limit, so the call fails before any file is
            // written.
            Assert.False(utility.Convert(source, Path.Combine(_folder, "big.png"), 4049, 10));
            Assert.False(File.Exists(Path.Combine(_folder, "big.png")));
        }

        [Fact]
        public void Convert_FallsBackToThePlaceholderAndRefusesOtherUnits()
        {
            var utility = NewUtility();
            string target = Path.Combine(_folder, "missing.png");

            // A missing source still succeeds: a placeholder is rendered into the target, even
            // with zero size.
            Assert.True(utility.Convert(Path.Combine(_folder, "missing.svg"), target, 0, 0));
            Assert.True(File.Exists(target));

            // Millimetre units are refused.
            Assert.False(utility.Convert(Svg("mm.svg", "20mm", "10mm"), Path.Combine(_folder, "mm.png"), 10, 10));
        }

        [Fact]
        public void GetPreparedImageInfoList_JoinsFoldersFallsBackAndDropsDuplicates()
        {
            string sourceDirectory = Path.Combine(_folder, "svg");
            Svg(Path.Combine("svg", "a.svg"), "10", "10");
            var entries = new List<IDictionary<string, string>>
            {
                Entry("a.svg", "a.png"),
                Entry("a.svg", "a.png"),
                Entry("gone.svg", "gone.png"),
                Entry("gone_down.svg", "gone_down.png")
            };

            // Names are joined with the source and target folders, and the repeated a.svg entry is
            // dropped. Missing sources are replaced by gc4_grid_63.svg, or by gc4_grid_63_down.svg
            // when the name ends in _down, so 4 entries give 3.
            var prepared = NewUtility().GetPreparedImageInfoList(sourceDirectory, Path.Combine(_folder, "img"), entries).ToList();

            Assert.Equal(3, prepared.Count);
            Assert.Equal(Path.Combine(sourceDirectory, "a.svg"), prepared[0]["sourceFilename"]);
            Assert.Equal(Path.Combine(_folder, "img", "a.png"), prepared[0]["targetFilename"]);
            Assert.Equal(Path.Combine(sourceDirectory, "gc4_grid_63.svg"), prepared[1]["sourceFilename"]);
            Assert.Equal(Path.Combine(sourceDirectory, "gc4_grid_63_down.svg"), prepared[2]["sourceFilename"]);
        }

        [Fact]
        public void ConvertAll_PacksTheSpritesAndWritesTheirCss()
        {
            string pngFolder = Path.Combine(_folder, "png");
            // The content is plain text, not a real PNG; only the file's presence counts. Because
            // frame.9.png exists, the frame entry gets a border-image rule instead of a place in
            // the sheet.
            TestFiles.Write(pngFolder, "frame.9.png", "nine-sliced");
            string img = Path.Combine(_folder, "img");
            var entries = new List<IDictionary<string, string>>
            {
                Entry(Svg("one.svg", "10", "10"), Path.Combine(img, "one.png")),
                Entry(Svg("two.svg", "10", "10"), Path.Combine(img, "two.png")),
                Entry(Svg("line.svg", "10", "10"), Path.Combine(img, "line.png"), "x"),
                Entry(Svg("frame.svg", "10", "10"), Path.Combine(img, "frame.png"))
            };
            Directory.CreateDirectory(img);

            // The CSS goes to a css folder beside img, which is why its URLs start with ../img.
            Assert.True(NewUtility(pngFolder).ConvertAll(entries));

            string[] css = File.ReadAllLines(Path.Combine(_folder, "css", "sprites.css"));
            // Captures the class name, the x and y offsets (written negated in the CSS), and the
            // width and height.
            var rules = css.Select(line => Regex.Match(line, @"^\.sprite_(\w+) \{background: url\('\.\./img/sprites\.png'\) -(\d+)px -(\d+)px; width: (\d+)px; height: (\d+)px;\}$"))
                .Where(m => m.Success).ToDictionary(m => m.Groups[1].Value, m => m.Groups.Cast<Group>().Skip(2).Select(g => int.Parse(g.Value)).ToArray());
            Assert.Equal(new[] { "one", "two" }, rules.Keys.OrderBy(k => k));
            // The two 40-pixel sprites lie side by side, so their x offsets differ by at least 40.
            Assert.True(rules["one"][0] + 40 <= rules["two"][0] || rules["two"][0] + 40 <= rules["one"][0]);
            int[] sheet = PngSize(Path.Combine(img, "sprites.png"));
            Assert.True(sheet[0] >= 88 && sheet[1] >= 20);
            Assert.Contains(".sprite_line {background-image: url('../img/line.png'); background-repeat: repeat-x;}", css);
            Assert.Contains(".sprite_40x20_frame {border-image-source: url('../img/frame.9.png')}", css);
            // Two packed sprites, one repeat-x rule and one border-image rule.
            Assert.Equal(4, css.Length);
            // Packed and nine-slice sources are removed after packing, but the repeating image is
            // kept as a standalone file.
            Assert.False(File.Exists(Path.Combine(img, "one.png")) || File.Exists(Path.Combine(img, "two.png")) || File.Exists(Path.Combine(img, "frame.png")));
            Assert.True(File.Exists(Path.Combine(img, "line.png")));
        }

        [Fact]
        public void ConvertAll_LeavesOutFailedConversionsAndReportsThePackersFailCode()
        {
            string img = Path.Combine(_folder, "img");
            Directory.CreateDirectory(img);
            var entries = new List<IDictionary<string, string>> { Entry(Svg("good.svg", "10", "10"), Path.Combine(img, "good.png")), Entry(Svg("broken.svg", "10mm", "10mm"), Path.Combine(img, "broken.png")) };

            // The millimetre SVG fails to convert, so ConvertAll returns false, but the good image
            // is still packed and written to the CSS.
            Assert.False(NewUtility().ConvertAll(entries));
            string css = File.ReadAllText(Path.Combine(_folder, "css", "sprites.css"));
            Assert.StartsWith(".sprite_good {", css);
            Assert.DoesNotContain("broken", css);

            entries = new List<IDictionary<string, string>> { Entry(Svg("a.svg", "10", "10"), Path.Combine(img, "a.png")), Entry(Svg("b.svg", "10", "10"), Path.Combine(img, "b.png")) };
            foreach (var entry in entries)
            {
                // The chained assignment sets both sizes; two 2100×2100 images don't fit the
                // packer's sheet.
                entry["width"] = entry["height"] = "2100";
            }
            var exception = Assert.Throws<Exception>(() => NewUtility().ConvertAll(entries));
            // The message is the fixed text followed directly by the packer's fail code.
            Assert.Equal("Sprite image generation failed:FailedToPackImage", exception.Message);
        }
    }
}

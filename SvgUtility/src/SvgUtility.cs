using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using sspack;

namespace SvgUtility
{
    public class SvgUtility
    {
        private AbstractSvgAdapter _adapter;
        private readonly string _existingPngPath;
        private readonly string _workingDirectory;
        private readonly List<string> _existingPngs;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SvgUtility(string workingDirectory, string existingPngPath = null)
        {
            _existingPngPath = existingPngPath;
            _workingDirectory = workingDirectory;
            _existingPngs = new List<string>();

            if (existingPngPath != null)
            {
                // Only file names at the top level are recorded; subdirectories are not searched.
                // A missing directory throws here.
                string[] files = Directory.GetFiles(_existingPngPath);
                foreach (string file in files)
                {
                    _existingPngs.Add(Path.GetFileName(file));
                }
            }
        }

        public bool InitWithAdapter(string adapterAssemblyName)
        {
            Assembly adapterAssembly;

            try
            {
                adapterAssembly = Assembly.LoadFrom(adapterAssemblyName);
            }
            catch
            {
                Log.Error("Could not load assembly: " + adapterAssemblyName);
                // On a load failure, an adapter set by an earlier call stays in place.
                return false;
            }

            // Exceptions from GetTypes or CreateInstance are not caught and reach the caller.
            Type[] types = adapterAssembly.GetTypes();

            Type concreteType = null;
            foreach (Type type in types)
            {
                // The first assignable type found is used. It needs a public parameterless
                // constructor for CreateInstance.
                if (typeof(AbstractSvgAdapter).IsAssignableFrom(type))
                {
                    concreteType = type;
                    break;
                }
            }

            if (concreteType != null)
            {
                _adapter = (AbstractSvgAdapter) Activator.CreateInstance(concreteType);
                Log.Info("using " + concreteType.Name + " for conversion");
                return true;
            }

            _adapter = null;
            Log.Error("so suitable AbstractSvgAdapter found");
            return false;
        }

        /// <summary>
        /// The dictionary must hold "sourceFilename". Every overload returns false until an adapter
        /// is loaded.
        /// </summary>
        public bool Convert(IDictionary<string, string> imageInfo)
        {
            if (_adapter != null)
            {
                return _adapter.SvgToPng(imageInfo["sourceFilename"], imageInfo);
            }

            return false;
        }

        /// <summary>
        /// No target name is given, so the adapter writes a size-prefixed PNG next to the source.
        /// </summary>
        public bool Convert(string sourceFilename, int width, int height)
        {
            if (_adapter != null)
            {
                var imageInfo = new Dictionary<string, string>();
                imageInfo.Add("width", width.ToString());
                imageInfo.Add("height", height.ToString());

                return _adapter.SvgToPng(sourceFilename, imageInfo);
            }

            return false;
        }

        public bool Convert(string sourceFilename, string targetFilename, int width, int height)
        {
            if (_adapter != null)
            {
                var imageInfo = new Dictionary<string, string>();
                imageInfo.Add("targetFilename", targetFilename);
                imageInfo.Add("width", width.ToString());
                imageInfo.Add("height", height.ToString());

                return _adapter.SvgToPng(sourceFilename, imageInfo);
            }

            return false;
        }

        public ICollection<IDictionary<string, string>> GetPreparedImageInfoList(string sourceDirectory, string targetDirectory,
            ICollection<IDictionary<string, string>> imageInfoList)
        {
            Log.Debug("GetPreparedImageInfoList: got " + imageInfoList.Count);

            var preparedImageInfoList = new Dictionary<string, IDictionary<string, string>>();

            foreach (var imageInfo in imageInfoList)
            {
                string width = "0";
                string height = "0";
                string sourceFilename = "";
                string targetFilename = "";

                // A null entry skips all lookups and is keyed with empty names and 0x0. At most
                // one null entry survives.
                if (imageInfo != null)
                {
                    try
                    {
                        if (imageInfo.ContainsKey("width"))
                        {
                            width = imageInfo["width"];
                        }

                        if (imageInfo.ContainsKey("height"))
                        {
                            height = imageInfo["height"];
                        }

                        if (imageInfo.ContainsKey("sourceFilename"))
                        {
                            sourceFilename = Path.Combine(sourceDirectory, imageInfo["sourceFilename"]);

                            if (!File.Exists(sourceFilename))
                            {
                                // A missing source is replaced by one of two fallback files. The
                                // "_down" test runs on the whole combined path, directory
                                // included.
                                sourceFilename = Path.Combine(sourceDirectory,
                                    sourceFilename.Contains("_down") ? "gc4_grid_63_down.svg" : "gc4_grid_63.svg");
                            }

                            // Removing and re-adding rewrites the caller's dictionary in place, so
                            // it ends up holding the combined paths.
                            imageInfo.Remove("sourceFilename");
                            imageInfo.Add("sourceFilename", sourceFilename);
                        }

                        if (imageInfo.ContainsKey("targetFilename"))
                        {
                            targetFilename = Path.Combine(targetDirectory, imageInfo["targetFilename"]);
                            imageInfo.Remove("targetFilename");
                            imageInfo.Add("targetFilename", targetFilename);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        // An entry that throws here is dropped from the result entirely, not kept
                        // with defaults.
                        continue;
                    }
                }

                // Duplicates are found by source hash, target hash and the width and height
                // strings. Only the first entry with a given key is kept. The sizes compare as
                // text, so "64" and "064" count as different.
                var imageKey = sourceFilename.GetHashCode() + "#" + targetFilename.GetHashCode() + "#" + width + "#" + height;

                if (!preparedImageInfoList.ContainsKey(imageKey))
                {
                    preparedImageInfoList.Add(imageKey, imageInfo);
                }
            }

            Log.Debug("GetPreparedImageInfoList: returning " + preparedImageInfoList.Values.Count);
            return preparedImageInfoList.Values;
        }

        public bool ConvertAll(ICollection<IDictionary<string, string>> imageInfoList)
        {
            if (_adapter != null)
            {
                IList<string> nineSlicedPngCss = new List<string>();
                IList<string> spriteFiles = new List<string>();
                IList<string> repeatingBackgroundImagesCss = new List<string>();
                bool allConverted = true;
                foreach (var imageInfo in imageInfoList)
                {
                    // Every entry needs "sourceFilename". Entries that get converted also need
                    // "targetFilename", or the lookup throws.
                    var imageName = Path.GetFileNameWithoutExtension(imageInfo["sourceFilename"]);

                    if (imageName != null)
                    {
                        // A pre-made "<source>.9.png" in the existing PNG folder takes priority.
                        // The source is then not converted, and only a border-image rule naming
                        // that file is written, a missing width or height counting as 0. The match
                        // on the name is case-sensitive.
                        if (_existingPngs.Contains(imageName + ".9.png"))
                        {
                            nineSlicedPngCss.Add(string.Format(".sprite_{2}x{3}_{0} {{border-image-source: url('../img/{1}.9.png')}}", imageName, imageName,
                                imageInfo.ContainsKey("width") ? imageInfo["width"] : "0", imageInfo.ContainsKey("height") ? imageInfo["height"] : "0"));
                        }
                        else
                        {
                            // From here on, the CSS class name and file come from the target name,
                            // not the source name.
                            imageName = Path.GetFileNameWithoutExtension(imageInfo["targetFilename"]);

                            // A failed conversion leaves no target, so it gets no CSS rule and
                            // is not packed, and ConvertAll answers false.
                            if (!Convert(imageInfo))
                            {
                                allConverted = false;
                                continue;
                            }

                            // Only exact, case-sensitive "x", "y" or "no" gives the image its own
                            // CSS rule and keeps it out of the sprite sheet. Any other value, or
                            // none, sends it to the packer.
                            if (imageInfo.ContainsKey("repeating") && !string.IsNullOrEmpty(imageInfo["repeating"]) && imageInfo["repeating"].Equals("x"))
                            {
                                repeatingBackgroundImagesCss.Add(string.Format(".sprite_{0} {{background-image: url('../img/{0}.png'); background-repeat: repeat-x;}}", imageName));
                            }
                            else if (imageInfo.ContainsKey("repeating") && !string.IsNullOrEmpty(imageInfo["repeating"]) && imageInfo["repeating"].Equals("y"))
                            {
                                repeatingBackgroundImagesCss.Add(string.Format(".sprite_{0} {{background-image: url('../img/{0}.png'); background-repeat: repeat-y;}}", imageName));
                            }
                            else if (imageInfo.ContainsKey("repeating") && !string.IsNullOrEmpty(imageInfo["repeating"]) && imageInfo["repeating"].Equals("no"))
                            {
                                repeatingBackgroundImagesCss.Add(string.Format(".sprite_{0} {{background-image: url('../img/{0}.png');}}", imageName));
                            }
                            else
                            {
                                spriteFiles.Add(imageInfo["targetFilename"]);
                            }
                        }
                    }
                }

                GenerateSprites(spriteFiles, nineSlicedPngCss, repeatingBackgroundImagesCss);
                return allConverted;
            }

            return false;
        }

        internal void GenerateSprites(IList<string> spriteFiles, IEnumerable<string> nineSlicedPngCss, IEnumerable<string> repeatingBackgroundImagesCss)
        {
            // The file name given to the exporter must match the packed image name used below, or
            // the CSS points at the wrong file.
            IMapExporter mapExporter = new CssMapExporter("sprites.png", nineSlicedPngCss, repeatingBackgroundImagesCss);
            ImagePacker packer = new ImagePacker();

            var rectangles = new Dictionary<string, Rectangle>();

            // With nothing to pack, the rectangles stay empty. The CSS is still written, holding
            // just the nine-slice and repeating rules.
            if (spriteFiles.Any())
            {
                var imageDirectory = Path.Combine(_workingDirectory, "img");
                var imageFilename = Path.Combine(imageDirectory, "sprites.png");

                int packResult = packer.PackImage(spriteFiles, false, false, 4086, 4086, 8,
                    true, imageFilename, out rectangles);

                if (packResult != 0)
                {
                    // A non-zero result is reported by its FailCode name.
                    throw new Exception("Sprite image generation failed:" + Enum.GetName(typeof(FailCode), packResult));
                }
            }

            try
            {
                var targetFilename = Path.Combine(_workingDirectory, "css", "sprites.css");
                mapExporter.Save(targetFilename, rectangles);
            }
            catch (Exception e)
            {
                throw new Exception("Error saving css file: " + e.Message, e);
            }

            // Packed inputs are deleted only after the CSS is saved, so an earlier failure leaves
            // them on disk. Repeating images are never in this list and are kept.
            try
            {
                foreach (string file in spriteFiles)
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to delete image file: " + e.Message, e);
            }
        }
    }

    public struct TargetImageInfo
    {
        public string TargetFilename;

        public int Width;

        public int Height;

        public TargetImageInfo(string targetFilename, int width, int height)
        {
            TargetFilename = targetFilename;
            Width = width;
            Height = height;
        }
    }

    public struct ImageSize
    {
        public int Width;
        public int Height;

        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public abstract class AbstractSvgAdapter
    {
        internal static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected internal int MaxResolution = 4048;

        protected internal string DefaultMissingImage = Path.Combine("defaultImage", "no_gfx.svg");

        protected AbstractSvgAdapter()
        {
        }

        public bool SvgToPng(string sourceFilename, IDictionary<string, string> imageInfo)
        {
            // With null imageInfo, the target keeps its defaults: a null filename and 0x0, so the
            // source's own size is used.
            var targetImageInfo = new TargetImageInfo();

            if (imageInfo != null)
            {
                try
                {
                    targetImageInfo = ConvertImageInfo(sourceFilename, imageInfo);
                }
                catch (Exception e)
                {
                    Log.Error("SvgToPng - error in image info");
                    Log.Error(e.ToString());

                    return false;
                }
            }

            try
            {
                if (!File.Exists(sourceFilename))
                {
                    // Missing sources fall back to the bundled placeholder, resolved against the
                    // current directory. The target name was already derived from the original
                    // source, so output still lands where the missing file's PNG would have gone.
                    sourceFilename = DefaultMissingImage;
                }

                DetermineTargetDimensions(sourceFilename, ref targetImageInfo);

                // With no explicit target, the size is put in front of the file name. For example,
                // ".../icon.png" at 32x16 becomes ".../32x16_icon.png".
                if (imageInfo != null && !imageInfo.ContainsKey("targetFilename"))
                {
                    var dirname = Path.GetDirectoryName(targetImageInfo.TargetFilename);
                    var filename = Path.GetFileName(targetImageInfo.TargetFilename);
                    targetImageInfo.TargetFilename = Path.Combine(dirname, targetImageInfo.Width + "x" + targetImageInfo.Height + "_" + filename);
                }

                // The limit is inclusive and applies after scaling, so a derived height over 4048
                // also fails.
                if (targetImageInfo.Width <= MaxResolution && targetImageInfo.Height <= MaxResolution)
                {
                    return WritePng(sourceFilename, targetImageInfo);
                }

                Log.Error("SvgToPng - maximum resulution(" + MaxResolution + "x" + MaxResolution + ") exceeded: " +
                          targetImageInfo.Width + "x" + targetImageInfo.Height);
                return false;
            }
            catch (Exception e)
            {
                Log.Error("SvgToPng - error converting: " + sourceFilename + " " + e.Message);
                Log.Error(e.StackTrace);
                return false;
            }
        }

        protected internal abstract ImageSize GetImageSize(string sourceFilename);

        protected internal abstract bool WritePng(string sourceFilename, TargetImageInfo targetImageInfo);

        protected TargetImageInfo ConvertImageInfo(string sourceFilename, IDictionary<string, string> imageInfo)
        {
            string targetFilename;

            if (sourceFilename.EndsWith(".svg"))
            {
                // Replace changes every ".svg" in the path, not just the extension.
                // "a.svg.d/b.svg" becomes "a.png.d/b.png".
                targetFilename = sourceFilename.Replace(".svg", ".png");
            }
            else
            {
                throw new FormatException("Source file does not end with svg extension: " + sourceFilename);
            }

            var targetImageInfo = new TargetImageInfo(targetFilename, 0, 0);

            if (imageInfo.ContainsKey("width"))
            {
                // Non-numeric text throws FormatException, which SvgToPng turns into false. A null
                // value becomes 0, which means "derive from the source".
                targetImageInfo.Width = Convert.ToInt32(imageInfo["width"]);
            }
            if (imageInfo.ContainsKey("height"))
            {
                targetImageInfo.Height = Convert.ToInt32(imageInfo["height"]);
            }
            if (imageInfo.ContainsKey("targetFilename"))
            {
                targetImageInfo.TargetFilename = imageInfo["targetFilename"];
            }

            return targetImageInfo;
        }

        protected double GetScalingFactor(int originalValue, int targetValue)
        {
            Log.Debug("SvgToPng - getScalingFactor original " + originalValue + " target: " + targetValue);

            // A zero source dimension gives Infinity or NaN here. The following Convert.ToInt32
            // then throws, and SvgToPng catches it and returns false.
            var scalingFactor = Convert.ToDouble(targetValue) / Convert.ToDouble(originalValue);

            Log.Debug("SvgToPng - resulting scaling factor: " + scalingFactor);
            return scalingFactor;
        }

        protected void DetermineTargetDimensions(string sourceFilename, ref TargetImageInfo targetImageInfo)
        {
            var sourceImageSize = GetImageSize(sourceFilename);

            // A zero or negative value means "unset". With both unset, the source's own size is
            // used.
            if (targetImageInfo.Width > 0 && targetImageInfo.Height > 0)
            {
                Log.Debug("SvgToPng - converting: " + sourceFilename + " width: " + targetImageInfo.Width +
                                " height: " + targetImageInfo.Height);
            }
            else if (targetImageInfo.Width > 0 && targetImageInfo.Height <= 0)
            {
                // For example, a 200x100 source asked for width 50 gives a factor of 0.25 and
                // height 25. Math.Round rounds halves to even, so 12.5 becomes 12.
                double scalingFactor = GetScalingFactor(sourceImageSize.Width, targetImageInfo.Width);
                targetImageInfo.Height =
                    Convert.ToInt32(Math.Round(scalingFactor*Convert.ToDouble(sourceImageSize.Height)));

                Log.Debug("SvgToPng - converting (scaled by width): " + sourceFilename + " width: " +
                              targetImageInfo.Width + " height: " + targetImageInfo.Height);
            }
            else if (targetImageInfo.Width <= 0 && targetImageInfo.Height > 0)
            {
                double scalingFactor = GetScalingFactor(sourceImageSize.Height, targetImageInfo.Height);
                targetImageInfo.Width =
                    Convert.ToInt32(Math.Round(scalingFactor*Convert.ToDouble(sourceImageSize.Width)));

                Log.Debug("SvgToPng - converting (scaled by height): " + sourceFilename + " width: " +
                                targetImageInfo.Width + " height: " + targetImageInfo.Height);
            }
            else
            {
                Log.Debug("SvgToPng - converting: " + sourceFilename);
                targetImageInfo.Width = sourceImageSize.Width;
                targetImageInfo.Height = sourceImageSize.Height;
            }
        }
    }
}

/*
 * Entry point. It checks the arguments, sets up logging and runs the processors in a fixed order
 * over one shared project document. The home container is added to that document before the
 * optional individualisation sort and before any page is written, so later processors see the
 * final order. Images recorded in templates/images.xml are read back as attribute dictionaries and
 * handed to SvgUtility with the svg source folder and the img folder. The method returns 0 on
 * success, and 1 on too few arguments or when the converter adapter cannot be initialised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// The start: turns a project into the XHTML templates below workingPath/templates, then hands
    /// the recorded images to SvgUtility for img/sprites.png and css/sprites.css.
    /// </summary>
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            // Only the first three arguments are required. The optional ones are later found by
            // position through paths.Length.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: preprocessor <workingPath> <sourcePath> <project.xml> [globalconfig.json] [userdata.json] [worldsDirectory]");
                return 1;
            }

            // Logging goes to the console at Info and above, so the warnings for missing view
            // stylesheets are shown.
            var repository = (Hierarchy) LogManager.GetRepository(Assembly.GetExecutingAssembly());
            BasicConfigurator.Configure(repository);
            repository.Root.Level = Level.Info;

            // Every argument is made absolute before the current directory changes below, so
            // relative paths still refer to the caller's folder.
            string[] paths = args.Select(Path.GetFullPath).ToArray();
            string workingPath = paths[0];
            string sourcePath = paths[1];
            Directory.CreateDirectory(workingPath);
            // SvgUtility's placeholder for missing images lies beside the program.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            var globalConfigProcessor = new XmlGlobalConfigProcessor(paths.Length > 3 ? paths[3] : null);
            var configProcessor = new XmlConfigProcessor(paths[2], globalConfigProcessor);
            // GenerateTopview reads and changes TopView flags in the document. Its result is
            // appended as a new root child, which GetContainer("top") then finds.
            configProcessor.ConfigDoc.Root.Add(new XmlTopViewProcessor(configProcessor).GenerateTopview());

            var importer = new IndividualisationImporter();
            // The short-circuit calls Import only when a fifth argument exists, and the sort runs
            // only when Import returns non-null.
            if (paths.Length > 4 && importer.Import(paths[4]) != null)
            {
                new XmlSortDocument(configProcessor.ConfigDoc.Root).Sort(importer.getElements("topView"), importer.getElements("containers"));
            }

            new XmlContainerProcessor(configProcessor, workingPath, sourcePath).ProcessContainers();
            new SelsatiaWorldsProcessor(configProcessor, workingPath, sourcePath).ProcessSelsatiaWorlds();
            new XmlKeyboardProcessor(workingPath, sourcePath).GenerateKeyboard();
            var overlayProcessor = new XmlOverlayProcessor(workingPath, sourcePath, configProcessor);
            overlayProcessor.generateBlackTransitionOverlay();
            overlayProcessor.generateOverlay();
            overlayProcessor.GeneratePfOverlays();
            new XmlPopupProcessor(workingPath, sourcePath, configProcessor).GeneratePopupBar();
            new XmlStatusbarProcessor(workingPath, sourcePath, configProcessor).GenerateStatusBar();

            var settingsProcessor = new XmlSettingsProcessor(workingPath, sourcePath, Path.Combine(sourcePath, "systemmenu.xml"), configProcessor);
            if (paths.Length > 5)
            {
                // Each world found in the folder named by the sixth argument adds its menu
                // settings file.
                settingsProcessor.AddExternalSettingsFiles(new WorldConfigProcessor(paths[5]).WorldConfigs.Select(w => w.GetMenuSettingsPath()).ToList());
            }
            settingsProcessor.GenerateSettings(new IndividualizationProcessor(configProcessor), Path.Combine(workingPath, "templates", "individualisation.json"));

            // A project without symbols records no images.
            string imageXml = Path.Combine(workingPath, "templates", "images.xml");
            // Each image element becomes a map from attribute name to value, with the keys
            // ImageManager writes: sourceFilename, targetFilename, width and height.
            List<IDictionary<string, string>> images = (File.Exists(imageXml) ? XDocument.Load(imageXml).Root.Elements("image") : Enumerable.Empty<XElement>())
                .Select(image => (IDictionary<string, string>) image.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value))
                .ToList();
            string imageDirectory = Path.Combine(workingPath, "img");
            Directory.CreateDirectory(imageDirectory);

            var svgUtility = new SvgUtility.SvgUtility(workingPath);
            // If the adapter beside the program cannot be initialised, the run returns 1 before
            // any conversion, and the pages already written stay.
            if (!svgUtility.InitWithAdapter(Path.Combine(AppContext.BaseDirectory, "RsvgConverterAdapter.dll")))
            {
                return 1;
            }
            svgUtility.ConvertAll(svgUtility.GetPreparedImageInfoList(Path.Combine(sourcePath, "svg"), imageDirectory, images));
            return 0;
        }
    }
}

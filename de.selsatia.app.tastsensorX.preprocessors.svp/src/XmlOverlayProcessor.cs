/*
 * Renders overlay pages into templates/overlays from three fixed XSL templates. Each generator
 * takes the temperature configuration from the shared XmlConfigProcessor, appends the device base
 * description to it and transforms the result. GeneratePfOverlays also writes one page per primary
 * function channel, and each of those pages carries the merged configuration.
 */
using System;
using System.IO;
using System.Xml.Linq;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    internal class XmlOverlayProcessor
    {
        internal string XslPrimaryFunctionTemplate;
        internal string XslBlackTransitionTemplate;
        internal string XslOverlayTemplate;
        internal string OverlaysPath;
        internal XmlConfigProcessor ConfigProcessor;

        /// <summary>
        /// Only builds paths and creates the output folder. The template files are not checked
        /// here, so a missing one surfaces only when a generator runs its transform.
        /// </summary>
        public XmlOverlayProcessor(string workingPath, string sourcePath, XmlConfigProcessor configProcessor)
        {
            XslPrimaryFunctionTemplate = Path.Combine(sourcePath, "xsl", "overlays", "primary_function.xsl");
            XslBlackTransitionTemplate = Path.Combine(sourcePath, "xsl", "overlays", "black_transition.xsl");
            XslOverlayTemplate = Path.Combine(sourcePath, "xsl", "overlays", "overlay.xsl");
            OverlaysPath = Path.Combine(workingPath, "templates", "overlays");
            ConfigProcessor = configProcessor;

            // create directories
            Directory.CreateDirectory(OverlaysPath);
        }

        public void generateBlackTransitionOverlay()
        {
            XElement tempConfig = ConfigProcessor.GetTemperatureConfiguration();
            // The description goes in as a child element so the stylesheet can read it beside the
            // temperature data.
            tempConfig.Add(new XElement("DeviceBaseConfigDescription", ConfigProcessor.GlobalConfigProcessor.GetDeviceBaseConfigDescription()));
            XslTransform.TransformXElement(XslBlackTransitionTemplate, tempConfig, Path.Combine(OverlaysPath, "black_transition.xhtml"));
        }
        public void generateOverlay()
        {
            XElement tempConfig = ConfigProcessor.GetTemperatureConfiguration();
            tempConfig.Add(new XElement("DeviceBaseConfigDescription", ConfigProcessor.GlobalConfigProcessor.GetDeviceBaseConfigDescription()));
            XslTransform.TransformXElement(XslOverlayTemplate, tempConfig, Path.Combine(OverlaysPath, "overlay.xhtml"));
        }


        public void GeneratePfOverlays()
        {
            // get stuff
            XElement temperatureConfiguration = ConfigProcessor.GetTemperatureConfiguration();
            var      primaryFunctionChannels  = ConfigProcessor.GetPrimaryFunctionChannels();

            // merge temperature config
            temperatureConfiguration.Add(new XElement("DeviceBaseConfigDescription", ConfigProcessor.GlobalConfigProcessor.GetDeviceBaseConfigDescription()));

            // process channels
            foreach (XElement channel in primaryFunctionChannels)
            {
                // merge channel data with temperature data
                channel.Add(temperatureConfiguration);

                // Example: ContainerIndex 3 and Index 7 produce primary_function_3_7.xhtml; a
                // channel missing either attribute throws NullReferenceException.
                XslTransform.TransformXElement(XslPrimaryFunctionTemplate, channel, Path.Combine(OverlaysPath, string.Format("primary_function_{0}_{1}.xhtml", channel.Attribute("ContainerIndex").Value, channel.Attribute("Index").Value)));
            }
        }
    }
}

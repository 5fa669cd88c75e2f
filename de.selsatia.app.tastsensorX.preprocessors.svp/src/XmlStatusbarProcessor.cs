/*
 * Renders the status bar page to templates/statusbar/statusbar.xhtml from the temperature
 * configuration plus the device base description.
 */
using System;
using System.IO;
using System.Xml.Linq;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    internal class XmlStatusbarProcessor
    {
        private readonly XmlConfigProcessor _configProcessor;
        private readonly string _xslStatusbarTemplate;
        private readonly string _statusBarPath;

        /// <summary>
        /// Creates the output folder up front; the template path is only checked when the transform
        /// runs.
        /// </summary>
        public XmlStatusbarProcessor(string workingPath, string sourcePath, XmlConfigProcessor configProcessor)
        {
            _xslStatusbarTemplate = Path.Combine(sourcePath, "xsl", "statusbar.xsl");
            _statusBarPath = Path.Combine(workingPath, "templates", "statusbar");
            _configProcessor = configProcessor;

            // create directories
            Directory.CreateDirectory(_statusBarPath);
        }

        public void GenerateStatusBar()
        {
            // merge temperature config
            var tempConfig = _configProcessor.GetTemperatureConfiguration();
            tempConfig.Add(new XElement("DeviceBaseConfigDescription", _configProcessor.GlobalConfigProcessor.GetDeviceBaseConfigDescription()));

            // transform templates
            try
            {
                // Only transform failures are rewrapped with the page name, keeping the original
                // as the inner exception; errors while merging the configuration above propagate
                // unchanged.
                XslTransform.TransformXElement(_xslStatusbarTemplate, tempConfig, Path.Combine(_statusBarPath, "statusbar.xhtml"));
            }
            catch (Exception e)
            {
                throw new Exception("Could not generate statusbar page: " + e.Message, e);
            }
        }
    }
}

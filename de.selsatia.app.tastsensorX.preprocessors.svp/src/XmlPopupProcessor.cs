/*
 * Renders the popup bar page by running the popup.xsl stylesheet from the source tree over the
 * temperature configuration, which it gets from the config processor. It writes the result to
 * templates/popup.xhtml under the working path.
 */
using System;
using System.IO;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    class XmlPopupProcessor
    {
        private readonly XmlConfigProcessor _configProcessor;
        private readonly string _xslPopupTemplate;
        private readonly string _popupPath;

        public XmlPopupProcessor(string workingPath, string sourcePath, XmlConfigProcessor configProcessor)
        {
            _xslPopupTemplate = Path.Combine(sourcePath, "xsl", "popup.xsl");
            _popupPath = Path.Combine(workingPath, "templates");
            _configProcessor = configProcessor;
            // The output folder is created up front so the transform can write popup.xhtml into
            // it.
            Directory.CreateDirectory(_popupPath);
        }

        public void GeneratePopupBar()
        {
            // This call sits outside the try, so its exceptions propagate unwrapped.
            var xmlGlobalSettings = _configProcessor.GetTemperatureConfiguration();

            try
            {
                XslTransform.TransformXElement(_xslPopupTemplate, xmlGlobalSettings, Path.Combine(_popupPath, "popup.xhtml"));
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and its message is
                // appended.
                throw new Exception("Could not generate statusbar page: " + ex.Message, ex);
            }
        }
    }
}

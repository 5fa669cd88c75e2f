/*
 * Renders view templates for the optional worlds by running XSL stylesheets from the source path's
 * xsl folder. Each result is written as an xhtml file into the working path's templates folder. A
 * world is rendered only when the configuration reports it. TKS and weather are checked on the
 * global configuration, and RTC on the project configuration.
 */
namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    using global::selsatia.app.project2html.lib.util;
    using System.IO;
    using System.Xml.Linq;

    internal class SelsatiaWorldsProcessor : AbstractSvpProcessor
    {
        public enum SelsatiaWorlds
        {
            Tks,
            Weather,
            RTR
        }

        private readonly XmlGlobalConfigProcessor _globalConfigProcessor;
        private readonly XmlConfigProcessor _configProcessor;

        public SelsatiaWorldsProcessor(XmlConfigProcessor configProcessor, string workingPath, string sourcePath)
            : base(workingPath, sourcePath)
        {
            _configProcessor = configProcessor;
            // The global configuration is read once from the project configuration and reused for
            // the TKS and weather checks.
            _globalConfigProcessor = _configProcessor.GlobalConfigProcessor;
        }

        /// <summary>
        /// The three checks are independent, so any mix of worlds, including none, may be rendered.
        /// </summary>
        public void ProcessSelsatiaWorlds()
        {
            if (_globalConfigProcessor.HasTks())
            {
                ProcessTksWorld();
            }

            if (_globalConfigProcessor.HasWeatherStation())
            {
                ProcessWeatherWorld();
            }

            if (_configProcessor.HasRtc())
            {
                ProcessRtrWorld();
            }
        }

        private void ProcessRtrWorld()
        {
            var rtrConfig = _configProcessor.GetRtcConfiguration();
            // The RTC configuration element is the transform input for the modes template.
            XslTransform.TransformXElement(Path.Combine(SourcePath, "xsl", "rtc_modes.xsl"), rtrConfig, Path.Combine(WorkingPath, "templates", "rtc_modes.xhtml"));
        }

        private void ProcessWeatherWorld()
        {
            // The weather transform receives null as its input element.
            XslTransform.TransformXElement(Path.Combine(SourcePath, "xsl", "weather_view.xsl"), null, Path.Combine(WorkingPath, "templates", "weather_view.xhtml"));
        }

        private void ProcessTksWorld()
        {
            // The TKS view is transformed against a new empty Channel element.
            XslTransform.TransformXElement(Path.Combine(SourcePath, "xsl", "tks_view.xsl"), new XElement("Channel"), Path.Combine(WorkingPath, "templates", "tks_view.xhtml"));
        }
    }
}

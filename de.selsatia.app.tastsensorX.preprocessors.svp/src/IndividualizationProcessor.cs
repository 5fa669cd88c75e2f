using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// Writes the current folder structure in the JSON form IndividualisationImporter reads, so a
    /// reset to the user's individualisation can sort by it.
    /// </summary>
    internal class IndividualizationProcessor
    {
        private readonly XmlConfigProcessor _configProcessor;

        public IndividualizationProcessor(XmlConfigProcessor configProcessor)
        {
            _configProcessor = configProcessor;
        }

        public void WriteFolderStructure(string file)
        {
            // Home view entries name a folder by containerId and anything else by its index.
            var structure = new
            {
                topView = _configProcessor.GetAllChannelNodesInContainer("top").Elements("Channel")
                    .Select(c => c.Attribute("TypeURN").Value.EndsWith("Container")
                        ? (object) new { containerId = c.Attribute("Index").Value }
                        : new { index = c.Attribute("Index").Value }),
                containers = _configProcessor.GetAllContainerIDs().Where(id => id != "top")
                    .Select(id => new
                    {
                        index = id,
                        channels = _configProcessor.GetAllChannelNodesInContainer(id).Elements("Channel")
                            .Select(c => new { index = c.Attribute("Index").Value })
                    })
            };

            File.WriteAllText(file, JsonConvert.SerializeObject(structure, Formatting.Indented));
        }
    }
}

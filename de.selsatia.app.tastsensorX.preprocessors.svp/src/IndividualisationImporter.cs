/*
 * Reads a user's individualisation JSON file and converts it with Json.NET into an XDocument under
 * a "userdata" root, then keeps it for later lookups. Import clears the stored document before
 * reading, so DataAvailable reports false after a missing or unparsable file. Exists and IsTopView
 * look up containers by their index child and return false instead of throwing when the document
 * or an expected element is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using Newtonsoft.Json;


namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    public class IndividualisationImporter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Null until an Import succeeds; every query below reads it.
        /// </summary>
        internal XDocument ImportedXDocument = null;


        public IndividualisationImporter()
        {
        }

        public IndividualisationImporter(string file)
        {
            Import(file);
        }

        public Boolean DataAvailable()
        {
            return (ImportedXDocument != null);
        }

        public XDocument Import(string file)
        {
            // Cleared first so that a failed import cannot leave the previous file's data in
            // place.
            ImportedXDocument = null;
            Log.Info("looking for users individualisations in: " + file);
            if (File.Exists(file) == false)
            {
                Log.Info("No user individualisations found!");
                return null;
            }

            try
            {
                string userdata = File.ReadAllText(file);
                // JSON arrays become repeated elements named after their property, which is why
                // the queries below can match several containers and channels elements.
                ImportedXDocument = JsonConvert.DeserializeXNode(userdata, "userdata");
            }
            catch (Exception)
            {
                Log.Error("Error importing user individualisations from " + file);
            }
            return ImportedXDocument;
        }
        /// <summary>
        /// Check if channel-configuration of a channel exists
        /// </summary>
        public Boolean Exists(String containerIndex, String channelIndex)
        {
            Boolean check = false;
            try
            {
                // A NullReferenceException from a missing document, or from a containers or
                // channels element without an index child, is swallowed and gives false.
                check = (from containers in ImportedXDocument.Descendants("containers")
                         where containers.Element("index").Value.Equals(containerIndex)
                         select containers).Descendants("channels").Any(e => e.Element("index").Value.Equals(channelIndex));
            }
            catch (NullReferenceException)
            {
                //do nothing
            }
            return check;
        }

        /// <summary>
        /// Check if a channel is in a topview
        /// </summary>
        public Boolean IsTopView(String containerIndex, String channelIndex)
        {
            Boolean check = false;
            try
            {
                // A channel counts as being in the top view when any topView descendant of the
                // matching containers has exactly its index as text.
                check = (from containers in ImportedXDocument.Descendants("containers")
                         where containers.Element("index").Value.Equals(containerIndex)
                         select containers).Descendants("topView").Any(e => e.Value.Equals(channelIndex));
            }
            catch (NullReferenceException)
            {
                //do nothing
            }
            return check;
        }


        public IEnumerable<XElement> getElements(string tagName)
        {
            // Unlike the two checks above, this throws when no document has been imported.
            return from element in ImportedXDocument.Descendants(tagName) select element;
        }
    }
}

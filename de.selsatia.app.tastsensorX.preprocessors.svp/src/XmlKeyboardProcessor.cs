/*
 * Collects every keyboard_*.xsl template from the source xsl folder. Each one is then rendered,
 * without input data, to an .xhtml page under templates/keyboard in the working path.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    internal class XmlKeyboardProcessor
    {
        internal ArrayList XslKeyboardTemplates;
        internal string    KeyboardPath;

        public XmlKeyboardProcessor(string workingPath, string sourcePath)
        {
            // get templates
            XslKeyboardTemplates = new ArrayList();

            var xslDir    = new DirectoryInfo(Path.Combine(sourcePath, "xsl"));
            var templates = xslDir.EnumerateFiles("keyboard_*.xsl");

            // Construction fails unless at least one template exists; a missing xsl folder already
            // makes EnumerateFiles throw DirectoryNotFoundException.
            if (templates.Count() == 0)
            {
                throw new FileNotFoundException("No keyboard layout xsl template found!");
            }
            
            KeyboardPath = Path.Combine(workingPath, "templates", "keyboard");

            // create directories
            Directory.CreateDirectory(KeyboardPath);

            // add templates
            foreach (var template in templates)
            {
                XslKeyboardTemplates.Add(template.FullName);
            }

        }

        public void GenerateKeyboard()
        {
            foreach (string template in XslKeyboardTemplates)
            {
                var    keyboardFile = new FileInfo(template);
                string currentName  = keyboardFile.Name;
                string fileExt      = keyboardFile.Extension;
                // Example: keyboard_de.xsl becomes keyboard_de.xhtml.
                string htmlName     = currentName.Replace(fileExt, ".xhtml");
                // The stylesheet gets null as its input element, so it is rendered from the
                // template alone.
                XslTransform.TransformXElement(template, null, Path.Combine(KeyboardPath, htmlName));
            }
        }
    }
}

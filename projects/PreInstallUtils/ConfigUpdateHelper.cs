/*
 * Merges settings from a new XML config file into an existing one and saves the result over the
 * existing file, or moves the appSettings entries of an options file into prefixed root elements.
 * UpdateConfig first adds to the existing document each element of the new one that it lacks,
 * walking both trees level by level. It then removes existing elements that have no counterpart in
 * the new document, so elements present in both keep their existing values. Elements are paired by
 * GetElementIdentifier, which reads the new document, so UpdateConfig needs the two-path
 * constructor. Neither public method writes anything when the existing file is absent.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PreInstallUtils
{
    public class ConfigUpdateHelper
    {
        /// <summary>
        /// Source of the new settings; stays null when built with the options-path constructor.
        /// </summary>
        private readonly XDocument newDocument;
        private readonly XDocument existingDocument;
        /// <summary>
        /// Path the merged or rewritten document is saved to; set only when that file exists.
        /// </summary>
        private readonly string existingConfigPath;

        /// <summary>
        /// Used for UpdateOptions: the file is loaded only if it exists, otherwise the existing
        /// document stays null and UpdateOptions does nothing.
        /// </summary>
        public ConfigUpdateHelper(string optionsPath)
        {
            if (File.Exists(optionsPath))
            {
                existingConfigPath = optionsPath;
                existingDocument = XDocument.Load(optionsPath);
            }
        }

        public ConfigUpdateHelper(string newConfigPath, string existingConfigPath)
        {
            // The new file is required, but a missing existing file is tolerated: neither document
            // is loaded and UpdateConfig returns without writing.
            if (!File.Exists(newConfigPath))
                throw new FileNotFoundException("File from wich settings should be copied was not found!", newConfigPath);

            if (File.Exists(existingConfigPath))
            {
                this.existingConfigPath = existingConfigPath;
                newDocument = XDocument.Load(newConfigPath);
                existingDocument = XDocument.Load(existingConfigPath);
            }
        }

        private string GetElementIdentifier(XElement element)
        {
            if (newDocument.Root == null || !newDocument.Root.Descendants(element.Name).Any() || !element.HasAttributes)
                return element.Name.LocalName;

            if (element.FirstAttribute.Name.LocalName.Equals("address", StringComparison.OrdinalIgnoreCase))
                return element.FirstAttribute.Value.Substring(element.FirstAttribute.Value.LastIndexOf('/') + 1);

            var nameAttr = element.Attributes().SingleOrDefault(a => a.Name.LocalName.Equals("name", StringComparison.OrdinalIgnoreCase));
            return nameAttr != null ? nameAttr.Value : element.FirstAttribute.Value;
        }

        /// <summary>
        /// Adds newElement under rootElement when no child there shares its identifier; otherwise
        /// it descends into the matching same-named child and repeats for each child of newElement.
        /// Example: new &lt;appSettings&gt; holding keys A and B, existing holding only A:
        /// appSettings and A match and are descended into, B is added, and A keeps its existing
        /// value.
        /// </summary>
        private void ProcessElements(XElement rootElement, XElement newElement)
        {
            var newElementIdentifier = GetElementIdentifier(newElement);

            if (rootElement.Elements().Count(e => GetElementIdentifier(e).Equals(newElementIdentifier, StringComparison.OrdinalIgnoreCase))
                == 0)
                rootElement.Add(newElement);
            else
                foreach (var child in newElement.Elements())
                    ProcessElements(rootElement.Elements(newElement.Name)
                                              .SingleOrDefault(e => GetElementIdentifier(e).Equals(newElementIdentifier,
                                              StringComparison.OrdinalIgnoreCase)),
                                              child);
        }

        /// <summary>
        /// ProcessElements with the roles swapped: rootElement belongs to the new document and
        /// newElement to the existing one, and newElement is removed when the new side has no child
        /// with its identifier.
        /// </summary>
        private void ClearElements(XElement rootElement, XElement newElement)
        {

            var newElementIdentifier = GetElementIdentifier(newElement);

            // Children are copied to a list first because the recursive calls may remove them
            // while they are being enumerated.
            if (rootElement.Elements().Count(e => GetElementIdentifier(e).Equals(newElementIdentifier, StringComparison.OrdinalIgnoreCase))
                == 0)
                newElement.Remove();
            else
                foreach (var child in newElement.Elements().ToList())
                    ClearElements(rootElement.Elements(newElement.Name)
                                              .SingleOrDefault(e => GetElementIdentifier(e).Equals(newElementIdentifier,
                                              StringComparison.OrdinalIgnoreCase)),
                                              child);
        }

        public void UpdateConfig()
        {
            if (existingDocument == null)
                return;

            // Adding runs before pruning, so elements just added are compared against their own
            // source and kept.
            if (newDocument.Root != null)
                foreach (var element in newDocument.Root.Elements())
                    ProcessElements(existingDocument.Root, element);

            // ToList snapshots the root's children because ClearElements may remove them.
            if (existingDocument.Root != null)
                foreach (var element in existingDocument.Root.Elements().ToList())
                    ClearElements(newDocument.Root, element);

            // Binding adjustments run only when the existing file has an endpoint; the first one's
            // identifier decides whether its bindingConfiguration is repointed.
            var endpointElement = existingDocument.Root.Descendants("endpoint").FirstOrDefault();
            if (endpointElement == null)
            {
                existingDocument.Save(existingConfigPath);
            }
            else
            {
                var endpointIdentifier = GetElementIdentifier(endpointElement);

                // For these two endpoints, bindingConfiguration becomes the name of the first
                // binding in the new document whose transferMode is exactly Streamed, compared
                // case-sensitively.
                if (endpointIdentifier.Equals("FtpBusinessService", StringComparison.OrdinalIgnoreCase) ||
                endpointIdentifier.Equals("MailBusinessService", StringComparison.OrdinalIgnoreCase))
                {
                    var streamedBindingName = newDocument.Root
                        .Descendants("binding")
                            .FirstOrDefault(e =>
                            {
                                var attr = e.Attribute("transferMode");
                                return attr != null && attr.Value.Equals("Streamed");
                            }).Attribute("name").Value;
                    existingDocument.Root.Descendants("endpoint").FirstOrDefault().Attribute("bindingConfiguration").Value = streamedBindingName;
                }

                // Each existing binding then takes attribute values from the same-named binding of
                // the new document.
                foreach (var element in existingDocument.Root.Descendants("binding"))
                    UpdateElementAttributes(element, newDocument.Root);

                existingDocument.Save(existingConfigPath);
            }
        }

        /// <summary>
        /// Overwrites only attributes the existing binding already has; attributes found only in
        /// the new binding are not added. The match is by exact name and is looked up in the new
        /// document.
        /// </summary>
        private void UpdateElementAttributes(XElement existingElement, XElement newRoot)
        {
            var src = newDocument.Root
                .Descendants("binding")
                    .FirstOrDefault(e =>
                    {
                        var attr = e.Attribute("name");
                        return attr != null && attr.Value.Equals(existingElement.Attribute("name").Value);
                    });

            foreach (var att in existingElement.Attributes())
            {
                var attFromNewConfig = src.Attribute(att.Name);
                if (attFromNewConfig != null)
                    att.Value = src.Attribute(att.Name).Value;
            }
        }

        /// <summary>
        /// Turns each appSettings entry into a root element named by the prefix, a dot and the
        /// key's last dot-separated segment, with the same value, then drops appSettings and saves.
        /// Example: prefix Opt and key Svc.Timeout give &lt;Opt.Timeout value="..."/&gt;.
        /// </summary>
        public void UpdateOptions(string optionsPrefix)
        {
            if (existingDocument != null && existingDocument.Root.Element("appSettings") != null)
            {
                foreach (var element in existingDocument.Root.Element("appSettings").Elements())
                {
                    var optionsName = element.Attribute("key").Value;
                    existingDocument.Root.Add(new XElement(optionsPrefix + "." + optionsName.Substring(optionsName.LastIndexOf('.') + 1),
                        new XAttribute("value", element.Attribute("value").Value)));
                }
                existingDocument.Root.Element("appSettings").Remove();
                existingDocument.Save(existingConfigPath);
            }
        }
    }
}

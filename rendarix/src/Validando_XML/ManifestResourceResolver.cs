using System;
using System.IO;

namespace Validando_XML
{
    // This derived resolver type resolves relative references to XSD and XSL
    // entities, which must be named relative to a base namespace (e.g.,
    // MyNamespace.MyXsd.xsd). The assumption is that this code is part of an
    // assembly that has these entities linked as resources in the assembly's
    // Manifest. For example, if these entities are in a control library, they
    // would be linked in the resource Manifest of the assembly that contains
    // the control library. This approach to deploying XSD and XSL with
    // applications provides a simple mechanism to get these references using
    // XmlUrlResolver resolution logic, rather than having to write a custom
    // XmlResolver from scratch.
    public class ManifestResourceResolver : System.Xml.XmlUrlResolver
    {
        // Store the assembly whose Manifest will be queried from GetEntity.
        private readonly System.Reflection.Assembly _resourceAssembly;

        // Store the base namespace used for XSD and XSL references.
        private readonly string _baseNamespaceForReferences;

        // ResourceAssembly - the assembly containing the linked XSD and XSL.
        // BaseNamespaceForReferences - base namespace (relative to the assembly)
        // used when resolving references.
        public ManifestResourceResolver(System.Reflection.Assembly resourceAssembly,
          string baseNamespaceForReferences)
        {
            // Store the assembly that contains the linked XSD and XSL.
            _resourceAssembly = resourceAssembly;

            // Ensure the BaseNamespace ends in "." and store it.
            _baseNamespaceForReferences =
               baseNamespaceForReferences.EndsWith(".") ? baseNamespaceForReferences :
                  baseNamespaceForReferences + ".";
        }

        // This method overrides the base resolver's GetEntity method to implement
        // custom resolution logic for XSD and XSL references.
        //
        // absoluteUri - the resolved path to the referenced entity.
        // role - role of the entity being resolved.
        // ofObjectToReturn - type of object to be returned.
        public override object GetEntity(Uri absoluteUri, string role,
          Type ofObjectToReturn)
        {
            // absoluteUri = "file://C:/XML/scenario.xsl"
            if (absoluteUri.IsFile)
            {
                // Parse out the file name.
                // fileName == 'scenario.xsd'
                string fileName = Path.GetFileName(absoluteUri.AbsolutePath);

                // Concatenate the base namespace and file name to get the fully
                // qualified name of the linked resource in the assembly Manifest.
                // resourceString == 'MyNamespace.MyXsd.xsd'
                Stream requestedResourceStream;
                // Only the file name is kept, so folders in the reference are ignored. Two schemas
                // with the same file name in different folders resolve to the same resource.
                // Manifest resource names are case-sensitive, so the file name must match the
                // embedded name exactly.
                string resourceString = _baseNamespaceForReferences + fileName;
                // Returns null when no embedded resource has this name, the same result as for a
                // non-file URI. The XML reader then gets no entity for that reference.
                requestedResourceStream =
                  _resourceAssembly.GetManifestResourceStream(resourceString);

                // If the referenced resource is found, return the Stream for it.
                return requestedResourceStream;
            }

            // In all other cases, nothing is resolved.
            return null;
        }
    }
}

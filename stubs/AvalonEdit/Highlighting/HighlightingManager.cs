// Stands in for ICSharpCode.AvalonEdit's highlighting registry: it names the definition for a
// file extension; the TextBox-based editor keeps it but draws no colours.
using System;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        private static readonly HighlightingManager instance = new HighlightingManager();

        public static HighlightingManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The definition for an extension such as ".xml", or null when none is known.
        /// </summary>
        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".xml":
                case ".xsd":
                case ".xbrl":
                    return new Definition("XML");
                default:
                    return null;
            }
        }

        private class Definition : IHighlightingDefinition
        {
            public Definition(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}

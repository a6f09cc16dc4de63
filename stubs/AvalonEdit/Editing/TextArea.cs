// Stands in for ICSharpCode.AvalonEdit's text area: here it only hands on the editor's document.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea(TextDocument document)
        {
            Document = document;
        }

        public TextDocument Document { get; private set; }
    }
}
